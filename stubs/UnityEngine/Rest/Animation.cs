// Stand-in for the Unity engine: Animator (with AnimatorStateInfo, AnimationInfo), the animator
// controllers, the legacy Animation component, AnimationClip and AnimationCurve. Nothing is played:
// the Animator keeps its parameters, layer weights and each layer's current state as set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

	public class AnimationClip : Object
	{
		public AnimationClip() { }

		/// <summary>
		/// Settable and 1 by default here; in Unity length is read-only and comes from the clip's
		/// data.
		/// </summary>
		public float length { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
	}

	public class RuntimeAnimatorController : Object
	{
		internal RuntimeAnimatorController() { }

	}

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, AnimationClip> m_overrides = new Dictionary<string, AnimationClip>();

		public AnimatorOverrideController() { }

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public AnimationClip this[string name]
		{
			get { AnimationClip c; return m_overrides.TryGetValue(name, out c) ? c : null; }
			set { m_overrides[name] = value; }
		}

		public AnimationClip this[AnimationClip clip]
		{
			get { return clip != null ? this[clip.name] : null; }
			set { if (clip != null) this[clip.name] = value; }
		}
	}

	public struct AnimatorStateInfo
	{
		internal int m_nameHash;
		internal float m_normalizedTime;
		internal float m_length;

		public int nameHash { get { return m_nameHash; } }
		public float normalizedTime { get { return m_normalizedTime; } }
		public float length { get { return m_length; } }
		public bool IsName(string name) { return Animator.StringToHash(name) == m_nameHash || Animator.StringToHash("Base Layer." + name) == m_nameHash; }
	}

	public struct AnimationInfo
	{
		internal AnimationClip m_clip;

		public AnimationClip clip { get { return m_clip; } }
	}

	public class Animator : Behaviour
	{
		class LayerState
		{
			public string m_stateName = "";
			public float m_normalizedTime;
			public float m_weight;
		}

		// Layer names as the controller would define them; a prefab can set more by name.
		[SerializeField] List<string> m_layerNames = new List<string> { "Base Layer" };
		readonly Dictionary<int, object> m_parameters = new Dictionary<int, object>();
		readonly Dictionary<int, string> m_parameterNames = new Dictionary<int, string>();
		readonly List<LayerState> m_layers = new List<LayerState>();

		public float speed { get; set; } = 1f;
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		/// <summary>Unity's hash of a name: the CRC-32 of its UTF-8 bytes.</summary>
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
			}
			return (int)~crc;
		}

		/// <summary>
		/// A parameter that is missing or has another type yields the default silently here; Unity
		/// returns the default but logs a warning.
		/// </summary>
		T Get<T>(int id) { object v; return m_parameters.TryGetValue(id, out v) && v is T t ? t : default(T); }
		/// <summary>
		/// Any name is stored here; Unity keeps only the parameters its controller defines.
		/// </summary>
		void Set(string name, object value) { int id = StringToHash(name); m_parameterNames[id] = name; m_parameters[id] = value; }

		public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
		public bool GetBool(int id) { return Get<bool>(id); }
		public void SetBool(string name, bool value) { Set(name, value); }
		public void SetBool(int id, bool value) { m_parameters[id] = value; }
		public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
		public float GetFloat(int id) { return Get<float>(id); }
		public void SetFloat(string name, float value) { Set(name, value); }
		public void SetFloat(int id, float value) { m_parameters[id] = value; }
		public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
		public int GetInteger(int id) { return Get<int>(id); }
		public void SetInteger(string name, int value) { Set(name, value); }
		public void SetInteger(int id, int value) { m_parameters[id] = value; }
		// A trigger stays set until reset (nothing consumes it here).
		public void SetTrigger(string name) { Set(name, true); }
		public void SetTrigger(int id) { m_parameters[id] = true; }
		public bool IsParameterControlledByCurve(string name) { return false; }
		public bool IsParameterControlledByCurve(int id) { return false; }

		public int layerCount { get { return m_layerNames.Count; } }
		public string GetLayerName(int layerIndex) { return layerIndex >= 0 && layerIndex < m_layerNames.Count ? m_layerNames[layerIndex] : null; }

		LayerState Layer(int index)
		{
			// A negative index means layer 0 here and missing layers are created on demand; Unity
			// reports an invalid layer index instead.
			if (index < 0) index = 0;
			while (m_layers.Count <= index)
			{
				m_layers.Add(new LayerState { m_weight = m_layers.Count == 0 ? 1f : 0f });
			}
			return m_layers[index];
		}

		public float GetLayerWeight(int layerIndex) { return Layer(layerIndex).m_weight; }
		public void SetLayerWeight(int layerIndex, float weight) { Layer(layerIndex).m_weight = weight; }

		/// <summary>Makes the state current on the layer (layer -1 is the base layer), at the given normalized time or 0.</summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			// Layer -1 means layer 0 here; Unity plays the first state of that name on any layer.
			LayerState s = Layer(layer);
			s.m_stateName = stateName ?? "";
			s.m_normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
		}

		public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			// Switches at once here; Unity blends over transitionDuration.
			Play(stateName, layer, normalizedTime);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			LayerState s = Layer(layerIndex);
			// Normalized time never advances and length is always 1, since nothing plays here.
			return new AnimatorStateInfo { m_nameHash = StringToHash(s.m_stateName), m_normalizedTime = s.m_normalizedTime, m_length = 1f };
		}

		/// <summary>
		/// Always false here; Unity reports true during a cross-fade.
		/// </summary>
		public bool IsInTransition(int layerIndex) { return false; }

		public AnimationInfo[] GetCurrentAnimationClipState(int layerIndex)
		{
			LayerState s = Layer(layerIndex);
			if (s.m_stateName.Length == 0) return new AnimationInfo[0];
			AnimationClip clip = new AnimationClip();
			clip.name = s.m_stateName;
			return new AnimationInfo[] { new AnimationInfo { m_clip = clip } };
		}
	}

	public class AnimationState
	{
		internal AnimationState(string a_name) { name = a_name; clip = new AnimationClip(); clip.name = a_name; }

		public string name { get; private set; }
		public AnimationClip clip { get; internal set; }
		public WrapMode wrapMode { get; set; }
		public bool enabled { get; set; }
	}

	/// <summary>The legacy Animation component: states by name (created on first use); Play/CrossFade mark one playing.</summary>
	public class Animation : Behaviour, IEnumerable
	{
		readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();
		AnimationState m_playing;

		public AnimationClip clip { get; set; }
		public WrapMode wrapMode { get; set; }

		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				if (!m_states.TryGetValue(name, out s))
				{
					s = new AnimationState(name);
					m_states[name] = s;
				}
				return s;
			}
		}

		public bool isPlaying { get { return m_playing != null; } }

		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(string animation)
		{
			if (m_playing != null) m_playing.enabled = false;
			m_playing = this[animation];
			m_playing.enabled = true;
			// Always true here, since the indexer creates unknown states; Unity's indexer gives
			// null for an unknown name and Play returns false.
			return true;
		}
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void Stop() { if (m_playing != null) m_playing.enabled = false; m_playing = null; }
		public IEnumerator GetEnumerator() { return new List<AnimationState>(m_states.Values).GetEnumerator(); }
	}

	[Serializable]
	public struct Keyframe
	{
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }

		public float time;
		public float value;
		public float inTangent;
		public float outTangent;
	}

	/// <summary>Keys with Hermite interpolation by their tangents, clamped at both ends.</summary>
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

		public int length { get { return keys.Length; } }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
			int i = 0;
			while (time > keys[i + 1].time) i++;
			Keyframe a = keys[i], b = keys[i + 1];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
		}
	}
}
