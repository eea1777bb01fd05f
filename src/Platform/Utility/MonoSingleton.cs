using UnityEngine;

namespace Platform.Utility
{
	/// <summary>
	/// The self-referencing constraint gives each concrete type its own Singleton&lt;T&gt; state.
	/// </summary>
	public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
	{
		public static bool HasInstance
		{
			get { return Singleton<T>.HasInstance; }
		}

		public static bool ShuttingDown
		{
			get { return Singleton<T>.ShuttingDown; }
		}

		public static T Instance
		{
			get { return Singleton<T>.Instance(); }
		}
		
		public void VerifyCreate()
		{
			Singleton<T>.VerifyCreate(this as T);
		}

		protected abstract bool DestroyGameObjectOnQuit{ get; }

		protected virtual void Awake()
		{
			// Skipped while Singleton<T>.Initializing is set. Otherwise a component placed in a
			// scene first ensures an instance exists, then verifies itself against it.
			if (!Singleton<T>.Initializing) 
			{
				if (!HasInstance)
				{
					Singleton<T>.Instance();
				}
				VerifyCreate();
			}
		}

		protected virtual void OnApplicationQuit()
		{
			Singleton<T>.OnApplicationQuit();
			if (DestroyGameObjectOnQuit) 
			{
				GameObject.DestroyImmediate(gameObject);
			}
		}

		protected virtual void OnDestroy()
		{
			// Runs for every destroyed component, including the one destroyed on quit when
			// DestroyGameObjectOnQuit is true.
			Singleton<T>.DestroyInstance(this as T);
		}
	}
}
