/*
 * Base for MonoBehaviour singletons that hands instance bookkeeping to Singleton<T> for the
 * derived type T. Awake registers the waking component unless Singleton<T> is already
 * initializing. OnDestroy and OnApplicationQuit report back to Singleton<T>, and Init gives
 * subclasses a setup hook.
 */
using UnityEngine;

namespace Platform.Utility
{
	public enum SingletonBehavior
	{
		Default,
		NoSaveOrEdit
	}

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

		protected virtual bool DestroyGameObjectOnQuit{ get { return false; } }

		/// <summary>
		/// The hide flags the singleton's object gets when it wakes.
		/// </summary>
		protected virtual SingletonBehavior Behavior { get { return SingletonBehavior.Default; } }

		/// <summary>
		/// Runs once the component has verified itself as the instance.
		/// </summary>
		protected virtual void Init()
		{
		}

		protected virtual void Awake()
		{
			if (!Singleton<T>.Initializing) 
			{
				if (!HasInstance)
				{
					Singleton<T>.Instance();
				}
				VerifyCreate();
			}
			// Only NoSaveOrEdit changes the flags; Default leaves them as they are.
			if (Behavior == SingletonBehavior.NoSaveOrEdit)
			{
				gameObject.hideFlags = HideFlags.DontSave | HideFlags.NotEditable;
			}
			// Init runs on every Awake, including when Singleton<T> is already initializing.
			Init();
		}

		protected virtual void OnApplicationQuit()
		{
			Singleton<T>.OnApplicationQuit();
			// This is off by default, so the object stays until something else destroys it.
			if (DestroyGameObjectOnQuit) 
			{
				GameObject.DestroyImmediate(gameObject);
			}
		}

		protected virtual void OnDestroy()
		{
			Singleton<T>.DestroyInstance(this as T);
		}
	}
}
