// Stand-in for the Unity engine: renderers, materials, shaders, meshes, textures, lights, projectors,
// line/trail renderers and particle systems. Plain: they keep what is set on them and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7 }
	public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> sm_shaders = new Dictionary<string, Shader>();

		internal Shader(string a_name) { name = a_name; }

		/// <summary>
		/// Always true here, while in Unity it depends on the graphics hardware.
		/// </summary>
		public bool isSupported { get { return true; } }

		/// <summary>Every shader name is known: the same name gives the same Shader.</summary>
		public static Shader Find(string name)
		{
			// Any name yields a Shader here, even an unknown or null one (null is stored under the
			// empty name). Unity's Shader.Find instead returns null for a shader it cannot find.
			Shader shader;
			if (!sm_shaders.TryGetValue(name ?? "", out shader))
			{
				shader = new Shader(name ?? "");
				sm_shaders[name ?? ""] = shader;
			}
			return shader;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

		internal Material() { }
		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			foreach (KeyValuePair<string, object> p in source.m_properties)
			{
				m_properties[p.Key] = p.Value;
			}
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; }
		public Color color { get { object v; return m_properties.TryGetValue("_Color", out v) ? (Color)v : Color.white; } set { m_properties["_Color"] = value; } }
		public Texture mainTexture { get { object v; return m_properties.TryGetValue("_MainTex", out v) ? v as Texture : null; } set { m_properties["_MainTex"] = value; } }

		public bool HasProperty(string propertyName) { return m_properties.ContainsKey(propertyName); }
		public void SetFloat(string propertyName, float value) { m_properties[propertyName] = value; }
		public float GetFloat(string propertyName) { object v; return m_properties.TryGetValue(propertyName, out v) && v is float f ? f : 0f; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { m_properties[propertyName + "_Offset"] = offset; }
		public void SetTextureScale(string propertyName, Vector2 scale) { m_properties[propertyName + "_Scale"] = scale; }
		public Vector2 GetTextureScale(string propertyName) { object v; return m_properties.TryGetValue(propertyName + "_Scale", out v) ? (Vector2)v : Vector2.one; }
	}

	public class Renderer : Component
	{
		Material[] m_materials = new Material[0];

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		/// <summary>
		/// Always a zero-size box at the transform position here; Unity gives the world bounds of
		/// the rendered mesh.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_materials.Clone(); }
			set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		// As in Unity, this renderer keeps its own materials; here the set ones are used as they are.
		public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
		public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_positions = new Vector3[0];

		public bool useWorldSpace { get; set; } = true;
		public float startWidth { get; private set; } = 1f;
		public float endWidth { get; private set; } = 1f;

		public void SetVertexCount(int count) { System.Array.Resize(ref m_positions, count < 0 ? 0 : count); }
		public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
		public Vector3 GetPosition(int index) { return m_positions[index]; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
	}

	public class ParticleSystem : Component
	{
		bool m_playing = true;

		public bool loop { get; set; } = true;
		public bool enableEmission { get; set; } = true;
		public float duration { get; set; } = 5f;
		public float time { get; set; }
		public bool isPlaying { get { return m_playing; } }
		// Nothing is simulated, so there are never live particles.
		public int particleCount { get { return 0; } }

		public void Play() { m_playing = true; }
		/// <summary>
		/// withChildren is ignored, so child systems keep their state, whereas Unity's Play(true)
		/// plays them as well; Stop(bool) behaves the same way.
		/// </summary>
		public void Play(bool withChildren) { Play(); }
		public void Stop() { m_playing = false; }
		public void Stop(bool withChildren) { Stop(); }
		public void Clear() { }
		public void Clear(bool withChildren) { }
	}

	public class Mesh : Object
	{
		public Mesh() { }

		/// <summary>
		/// The getter returns the stored array itself, so writing into it changes the mesh. Unity's
		/// getter returns a copy.
		/// </summary>
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Color[] colors { get; set; } = new Color[0];
	}

	public class MeshFilter : Component
	{
		Mesh m_mesh;

		public Mesh mesh
		{
			get { if (m_mesh == null) m_mesh = new Mesh(); return m_mesh; }
			set { m_mesh = value; }
		}
	}

	public class Texture : Object
	{
		internal int m_width, m_height;

		internal Texture() { }

		public virtual int width { get { return m_width; } set { m_width = value; } }
		public virtual int height { get { return m_height; } set { m_height = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
	}

	public class Texture2D : Texture
	{
		internal Texture2D() { }
		public Texture2D(int width, int height) { m_width = width; m_height = height; }

		/// <summary>The encoded image bytes last loaded, kept as they are.</summary>
		internal byte[] m_encoded;

		/// <summary>Keeps the bytes; reads the size from a PNG header, other data leaves the size as it was.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0) return false;
			m_encoded = data;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				m_width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				m_height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			}
			return true;
		}
	}

	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> sm_free = new List<RenderTexture>();

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_width = width;
			m_height = height;
			this.depth = depth;
			this.format = format;
		}

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
			RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
		{
			// Pooled textures are matched on size, depth and format only. readWrite and
			// antiAliasing are ignored, though Unity matches on them as well.
			for (int i = 0; i < sm_free.Count; i++)
			{
				RenderTexture t = sm_free[i];
				if (t.m_width == width && t.m_height == height && t.depth == depthBuffer && t.format == format)
				{
					sm_free.RemoveAt(i);
					return t;
				}
			}
			return new RenderTexture(width, height, depthBuffer, format);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !sm_free.Contains(temp)) sm_free.Add(temp);
		}
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public Color color { get; set; } = Color.white;
	}

	public class Projector : Behaviour
	{
		public float nearClipPlane { get; set; } = 0.1f;
		public float farClipPlane { get; set; } = 100f;
		public float fieldOfView { get; set; } = 60f;
		public Material material { get; set; }
	}

	public class Font : Object
	{
		internal Font() { }
		public Font(string name) { this.name = name; }
	}

	public class TerrainData : Object
	{
		public TerrainData() { }
	}
}
