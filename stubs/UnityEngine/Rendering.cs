// Stand-in for Unity's rendering types (Material, Shader, Renderer, MeshRenderer, MeshFilter, Mesh, Texture, Texture2D,
// Sprite, RenderTexture, RenderSettings, Projector, ReflectionProbe, LightProbeGroup, ParticleSystem, TextMesh, Gizmos,
// GUI, GUIStyle, Event, Screen, SystemInfo and the UnityEngine.Rendering enums). Nothing is drawn: these keep the
// values the game sets. Texture2D keeps its pixels and writes them as a valid PNG; a PNG file gives its size.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2,
		ShadowsOnly = 3,
	}

	public enum ReflectionProbeUsage
	{
		Off = 0,
		BlendProbes = 1,
		BlendProbesAndSkybox = 2,
		Simple = 3,
	}
}

namespace UnityEngine
{
	using UnityEngine.Rendering;

	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Default = 7,
	}

	public enum RenderTextureReadWrite
	{
		Default = 0,
		Linear = 1,
		sRGB = 2,
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8,
	}

	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
	}

	// ------------------------------------------------------------------ shaders and materials

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
		static readonly List<string> s_names = new List<string>();
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

		Shader(string name)
		{
			this.name = name;
		}

		// The same name always gives the same id (for the whole run).
		public static int PropertyToID(string name)
		{
			lock (s_ids)
			{
				int id;
				if (!s_ids.TryGetValue(name, out id))
				{
					id = s_names.Count + 1;
					s_ids[name] = id;
					s_names.Add(name);
				}
				return id;
			}
		}

		internal static string IDToName(int id)
		{
			lock (s_ids)
			{
				if (id < 1 || id > s_names.Count)
					return "#" + id;
				return s_names[id - 1];
			}
		}

		// Any name gives a shader of that name (one object per name).
		public static Shader Find(string name)
		{
			// Any name gives a shader here, even one that no shader has, while Unity's Shader.Find
			// returns null when it finds no shader of that name.
			lock (s_shaders)
			{
				Shader s;
				if (!s_shaders.TryGetValue(name, out s) || s == null)
				{
					s = new Shader(name);
					s_shaders[name] = s;
				}
				return s;
			}
		}
	}

	// Property values kept by name; ids are mapped back to names through Shader.PropertyToID.
	public class Material : Object
	{
		Shader m_shader;
		int m_renderQueue = -1;
		Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		Dictionary<string, float> m_floats = new Dictionary<string, float>();
		Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> m_offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> m_scales = new Dictionary<string, Vector2>();

		public Material(Shader shader)
		{
			m_shader = shader;
		}

		public Material(Material source)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			CopyFrom(source);
			name = source.name;
		}

		void CopyFrom(Material source)
		{
			m_shader = source.m_shader;
			m_renderQueue = source.m_renderQueue;
			m_colors = new Dictionary<string, Color>(source.m_colors);
			m_floats = new Dictionary<string, float>(source.m_floats);
			m_textures = new Dictionary<string, Texture>(source.m_textures);
			m_offsets = new Dictionary<string, Vector2>(source.m_offsets);
			m_scales = new Dictionary<string, Vector2>(source.m_scales);
		}

		internal static Material CreateDefaultUI()
		{
			Material m = new Material(Shader.Find("UI/Default"));
			m.name = "Default UI Material";
			return m;
		}

		internal override Object CloneObject()
		{
			return new Material(this);
		}

		// -1 means the shader's queue (Geometry, 2000).
		public int renderQueue
		{
			// An unset queue gives 2000 whatever the shader is, while Unity gives the render queue
			// of the material's shader.
			get { return m_renderQueue < 0 ? 2000 : m_renderQueue; }
			set { m_renderQueue = value; }
		}

		public Color color
		{
			get { Color c; return m_colors.TryGetValue("_Color", out c) ? c : Color.white; }
			set { m_colors["_Color"] = value; }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureOffset
		{
			get { return GetTextureOffset("_MainTex"); }
			set { SetTextureOffset("_MainTex", value); }
		}

		public Vector2 mainTextureScale
		{
			get { return GetTextureScale("_MainTex"); }
			set { SetTextureScale("_MainTex", value); }
		}

		public bool HasProperty(string name)
		{
			// Only properties that were given a value on this material count here, while Unity's
			// HasProperty asks the shader, so a property the shader declares counts even before it
			// is set.
			return m_colors.ContainsKey(name) || m_floats.ContainsKey(name) || m_textures.ContainsKey(name);
		}

		public void SetColor(string name, Color value) { m_colors[name] = value; }
		public void SetColor(int nameID, Color value) { SetColor(Shader.IDToName(nameID), value); }

		public Color GetColor(string name)
		{
			if (name == "_Color")
				return color;
			Color c;
			return m_colors.TryGetValue(name, out c) ? c : new Color(0f, 0f, 0f, 0f);
		}

		public Color GetColor(int nameID) { return GetColor(Shader.IDToName(nameID)); }

		public void SetFloat(string name, float value) { m_floats[name] = value; }
		public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToName(nameID), value); }

		public float GetFloat(string name)
		{
			float f;
			return m_floats.TryGetValue(name, out f) ? f : 0f;
		}

		public void SetTexture(string name, Texture value) { m_textures[name] = value; }

		public Texture GetTexture(string name)
		{
			Texture t;
			return m_textures.TryGetValue(name, out t) ? t : null;
		}

		public void SetTextureOffset(string name, Vector2 value) { m_offsets[name] = value; }

		public Vector2 GetTextureOffset(string name)
		{
			Vector2 v;
			return m_offsets.TryGetValue(name, out v) ? v : Vector2.zero;
		}

		public void SetTextureScale(string name, Vector2 value) { m_scales[name] = value; }

		public Vector2 GetTextureScale(string name)
		{
			Vector2 v;
			return m_scales.TryGetValue(name, out v) ? v : Vector2.one;
		}
	}

	// ------------------------------------------------------------------ renderers and meshes

	public class Renderer : Component
	{
		Material[] m_materials = new Material[0];
		[System.NonSerialized] bool[] m_owned = new bool[0];
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
		public bool useLightProbes { get; set; } = true;

		// The first material, copied for this renderer the first time it is read (as the engine does), so changes
		// through it touch this renderer only. A material assigned here may be shared, so it is copied when next read.
		public Material material
		{
			get
			{
				if (m_materials.Length == 0 || m_materials[0] == null)
					return null;
				if (m_owned.Length != m_materials.Length)
					System.Array.Resize(ref m_owned, m_materials.Length);
				if (!m_owned[0])
				{
					m_materials[0] = Instance(m_materials[0]);
					m_owned[0] = true;
				}
				return m_materials[0];
			}
			set
			{
				SetSlot0(value, false);
			}
		}

		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set { SetSlot0(value, false); }
		}

		// Copies of the materials made for this renderer (once each), as the engine does.
		public Material[] materials
		{
			get
			{
				if (m_owned.Length != m_materials.Length)
					System.Array.Resize(ref m_owned, m_materials.Length);
				for (int i = 0; i < m_materials.Length; i++)
				{
					if (!m_owned[i] && m_materials[i] != null)
					{
						m_materials[i] = Instance(m_materials[i]);
						m_owned[i] = true;
					}
				}
				return (Material[])m_materials.Clone();
			}
			set
			{
				m_materials = value != null ? (Material[])value.Clone() : new Material[0];
				m_owned = new bool[m_materials.Length];
				for (int i = 0; i < m_owned.Length; i++)
					m_owned[i] = true;
			}
		}

		void SetSlot0(Material m, bool owned)
		{
			if (m_materials.Length == 0)
			{
				m_materials = new Material[1];
				m_owned = new bool[1];
			}
			m_materials[0] = m;
			m_owned[0] = owned;
		}

		static Material Instance(Material m)
		{
			Material copy = new Material(m);
			copy.name = m.name + " (Instance)";
			return copy;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_mesh;
		bool m_owned;

		public Mesh sharedMesh
		{
			get { return m_mesh; }
			set { m_mesh = value; m_owned = false; }
		}

		// A copy of the shared mesh made for this filter the first time it is read.
		public Mesh mesh
		{
			get
			{
				if (m_mesh == null)
				{
					m_mesh = new Mesh();
					m_owned = true;
				}
				else if (!m_owned)
				{
					Mesh copy = (Mesh)m_mesh.CloneObject();
					copy.name = m_mesh.name + " Instance";
					m_mesh = copy;
					m_owned = true;
				}
				return m_mesh;
			}
			set { m_mesh = value; m_owned = true; }
		}
	}

	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector3[] m_normals = new Vector3[0];
		int[] m_triangles = new int[0];
		Vector2[] m_uv = new Vector2[0];
		Color[] m_colors = new Color[0];
		Bounds m_bounds;

		public Mesh()
		{
		}

		internal override Object CloneObject()
		{
			Mesh m = new Mesh();
			m.name = name;
			m.m_vertices = (Vector3[])m_vertices.Clone();
			m.m_normals = (Vector3[])m_normals.Clone();
			m.m_triangles = (int[])m_triangles.Clone();
			m.m_uv = (Vector2[])m_uv.Clone();
			m.m_colors = (Color[])m_colors.Clone();
			m.m_bounds = m_bounds;
			return m;
		}

		// Setting the vertices recomputes the bounds, as the engine does.
		public Vector3[] vertices
		{
			get { return (Vector3[])m_vertices.Clone(); }
			set
			{
				m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
				RecalculateBounds();
			}
		}

		public int[] triangles
		{
			get { return (int[])m_triangles.Clone(); }
			// Indices are kept with no range check, while Unity refuses triangles that refer to
			// vertices past the end of the vertex array and logs an error.
			set { m_triangles = value != null ? (int[])value.Clone() : new int[0]; }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_uv.Clone(); }
			set { m_uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
		}

		public Color[] colors
		{
			get { return (Color[])m_colors.Clone(); }
			set { m_colors = value != null ? (Color[])value.Clone() : new Color[0]; }
		}

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0)
			{
				m_bounds = new Bounds();
				return;
			}
			Vector3 lo = m_vertices[0], hi = m_vertices[0];
			for (int i = 1; i < m_vertices.Length; i++)
			{
				lo = Vector3.Min(lo, m_vertices[i]);
				hi = Vector3.Max(hi, m_vertices[i]);
			}
			Bounds b = new Bounds();
			b.SetMinMax(lo, hi);
			m_bounds = b;
		}

		// Area-weighted face normals summed at each vertex (left-handed winding: clockwise faces the viewer).
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_vertices.Length];
			for (int i = 0; i + 2 < m_triangles.Length; i += 3)
			{
				int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
				if (a >= n.Length || b >= n.Length || c >= n.Length)
					continue;
				Vector3 f = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
				n[a] += f;
				n[b] += f;
				n[c] += f;
			}
			for (int i = 0; i < n.Length; i++)
				n[i] = n[i].normalized;
			m_normals = n;
		}
	}

	// ------------------------------------------------------------------ textures and sprites

	public class Texture : Object
	{
		protected int m_width;
		protected int m_height;

		public virtual int width { get { return m_width; } set { m_width = value; } }
		public virtual int height { get { return m_height; } set { m_height = value; } }
	}

	public sealed class Texture2D : Texture
	{
		static readonly Color32 s_blank = new Color32(255, 255, 255, 255);
		static Texture2D s_white;

		TextureFormat m_format;
		bool m_mipChain;
		Color32[] m_pixels; // made when first needed; row 0 is the bottom row

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			if (width < 0 || height < 0)
				throw new ArgumentException("Texture2D size must not be negative");
			m_width = width;
			m_height = height;
			m_format = format;
			m_mipChain = mipChain;
		}

		public static Texture2D whiteTexture
		{
			get
			{
				if (s_white == null)
				{
					s_white = new Texture2D(4, 4, TextureFormat.RGBA32, false);
					s_white.name = "UnityWhite";
				}
				return s_white;
			}
		}

		public override int width { get { return m_width; } set { throw new NotSupportedException("Texture2D width is fixed"); } }
		public override int height { get { return m_height; } set { throw new NotSupportedException("Texture2D height is fixed"); } }

		internal override Object CloneObject()
		{
			Texture2D t = new Texture2D(m_width, m_height, m_format, m_mipChain);
			t.name = name;
			if (m_pixels != null)
				t.m_pixels = (Color32[])m_pixels.Clone();
			return t;
		}

		Color32[] Pixels
		{
			get
			{
				if (m_pixels == null)
				{
					m_pixels = new Color32[m_width * m_height];
					for (int i = 0; i < m_pixels.Length; i++)
						m_pixels[i] = s_blank;
				}
				return m_pixels;
			}
		}

		// Copies the source rectangle of the active render target (here always a blank, opaque black frame) into
		// this texture at (destX, destY).
		public void ReadPixels(Rect source, int destX, int destY)
		{
			// Only the width and height of source are used and its x and y are ignored, while
			// Unity reads from that position of the render target.
			int w = (int)source.width;
			int h = (int)source.height;
			Color32 black = new Color32(0, 0, 0, 255);
			Color32[] p = Pixels;
			for (int y = 0; y < h; y++)
			{
				int ty = destY + y;
				if (ty < 0 || ty >= m_height)
					continue;
				for (int x = 0; x < w; x++)
				{
					int tx = destX + x;
					if (tx < 0 || tx >= m_width)
						continue;
					p[ty * m_width + tx] = black;
				}
			}
		}

		// 8-bit PNG of the pixels (RGB for RGB24, else RGBA), top row first.
		public byte[] EncodeToPNG()
		{
			bool alpha = m_format != TextureFormat.RGB24;
			int bpp = alpha ? 4 : 3;
			Color32[] p = Pixels;
			byte[] raw = new byte[(m_width * bpp + 1) * m_height];
			int o = 0;
			for (int row = 0; row < m_height; row++)
			{
				int y = m_height - 1 - row;
				raw[o++] = 0; // filter: none
				for (int x = 0; x < m_width; x++)
				{
					Color32 c = p[y * m_width + x];
					raw[o++] = c.r;
					raw[o++] = c.g;
					raw[o++] = c.b;
					if (alpha)
						raw[o++] = c.a;
				}
			}

			byte[] idat;
			using (MemoryStream z = new MemoryStream())
			{
				using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
					zs.Write(raw, 0, raw.Length);
				idat = z.ToArray();
			}

			using (MemoryStream png = new MemoryStream())
			{
				png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
				byte[] ihdr = new byte[13];
				WriteBE(ihdr, 0, (uint)m_width);
				WriteBE(ihdr, 4, (uint)m_height);
				ihdr[8] = 8;                      // bit depth
				ihdr[9] = (byte)(alpha ? 6 : 2);  // colour type: RGBA or RGB
				ihdr[10] = 0;                     // deflate
				ihdr[11] = 0;                     // adaptive filtering
				ihdr[12] = 0;                     // no interlace
				WriteChunk(png, "IHDR", ihdr);
				WriteChunk(png, "IDAT", idat);
				WriteChunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		// A texture the size a PNG file's header gives, named after the file; its pixels are not read.
		internal static Texture2D FromPngFile(string path)
		{
			byte[] head = new byte[24];
			int n;
			using (FileStream f = File.OpenRead(path))
			{
				n = 0;
				while (n < head.Length)
				{
					int r = f.Read(head, n, head.Length - n);
					if (r <= 0)
						break;
					n += r;
				}
			}
			if (n < 24 || head[0] != 0x89 || head[1] != 0x50 || head[2] != 0x4E || head[3] != 0x47
				|| head[12] != (byte)'I' || head[13] != (byte)'H' || head[14] != (byte)'D' || head[15] != (byte)'R')
				throw new InvalidDataException("Not a PNG file: " + path);
			int w = (int)ReadBE(head, 16);
			int h = (int)ReadBE(head, 20);
			Texture2D t = new Texture2D(w, h, TextureFormat.RGBA32, false);
			t.name = Path.GetFileNameWithoutExtension(path);
			return t;
		}

		static void WriteBE(byte[] b, int o, uint v)
		{
			b[o] = (byte)(v >> 24);
			b[o + 1] = (byte)(v >> 16);
			b[o + 2] = (byte)(v >> 8);
			b[o + 3] = (byte)v;
		}

		static uint ReadBE(byte[] b, int o)
		{
			return ((uint)b[o] << 24) | ((uint)b[o + 1] << 16) | ((uint)b[o + 2] << 8) | b[o + 3];
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] len = new byte[4];
			WriteBE(len, 0, (uint)data.Length);
			s.Write(len, 0, 4);
			byte[] t = new byte[] { (byte)type[0], (byte)type[1], (byte)type[2], (byte)type[3] };
			s.Write(t, 0, 4);
			s.Write(data, 0, data.Length);
			uint crc = Crc32(0xFFFFFFFFu, t);
			crc = Crc32(crc, data) ^ 0xFFFFFFFFu;
			byte[] c = new byte[4];
			WriteBE(c, 0, crc);
			s.Write(c, 0, 4);
		}

		static uint[] s_crcTable;

		static uint Crc32(uint crc, byte[] data)
		{
			if (s_crcTable == null)
			{
				uint[] table = new uint[256];
				for (uint i = 0; i < 256; i++)
				{
					uint c = i;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[i] = c;
				}
				s_crcTable = table;
			}
			for (int i = 0; i < data.Length; i++)
				crc = s_crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			return crc;
		}
	}

	public sealed class Sprite : Object
	{
		Texture2D m_texture;
		Rect m_rect;
		Vector2 m_pivot;
		float m_pixelsPerUnit = 100f;

		Sprite()
		{
		}

		public Texture2D texture { get { return m_texture; } }
		public Rect textureRect { get { return m_rect; } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return Create(texture, rect, pivot, 100f);
		}

		// pivot is given 0..1 of the rect, kept in pixels.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite s = new Sprite();
			s.m_texture = texture;
			s.m_rect = rect;
			s.m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			s.m_pixelsPerUnit = pixelsPerUnit;
			s.name = texture != null ? texture.name : "";
			return s;
		}

		// The whole texture as one sprite, named as the texture.
		internal static Sprite FromTexture(Texture2D t)
		{
			return Create(t, new Rect(0f, 0f, t.width, t.height), new Vector2(0.5f, 0.5f), 100f);
		}

		internal override Object CloneObject()
		{
			Sprite s = new Sprite();
			s.m_texture = m_texture;
			s.m_rect = m_rect;
			s.m_pivot = m_pivot;
			s.m_pixelsPerUnit = m_pixelsPerUnit;
			s.name = name;
			return s;
		}
	}

	public class RenderTexture : Texture
	{
		static RenderTexture s_active;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			m_width = width;
			m_height = height;
			this.depth = depth;
			this.format = format;
			this.readWrite = readWrite;
		}

		// The target ReadPixels reads from (null: the screen).
		public static RenderTexture active { get { return s_active; } set { s_active = value; } }

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		internal RenderTextureReadWrite readWrite { get; set; }

		internal static void ResetState() { s_active = null; }
	}

	public sealed class RenderSettings : Object
	{
		RenderSettings()
		{
		}

		public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
		public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
		public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);

		internal static void ResetState()
		{
			ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
			ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
			ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
		}
	}

	// ------------------------------------------------------------------ scene effects kept as plain behaviours

	public sealed class Projector : Behaviour
	{
	}

	public sealed class ReflectionProbe : Behaviour
	{
	}

	public sealed class LightProbeGroup : Behaviour
	{
	}

	// Play state only: alive while playing and, unless looping, until its duration has passed since Play.
	public sealed class ParticleSystem : Component
	{
		bool m_playing;
		float m_startTime;

		public float duration { get; internal set; } = 5f;
		public bool loop { get; set; }
		public float startSpeed { get; set; } = 5f;

		public void Play()
		{
			if (!m_playing || !IsAlive())
				m_startTime = Time.time;
			m_playing = true;
		}

		public void Stop() { m_playing = false; }

		public bool IsAlive()
		{
			if (!m_playing)
				return false;
			return loop || Time.time - m_startTime < duration;
		}
	}

	public sealed class TextMesh : Component
	{
	}

	// ------------------------------------------------------------------ immediate-mode drawing (no output)

	public sealed class Gizmos
	{
		Gizmos()
		{
		}

		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		/// <summary>
		/// These draw nothing, while Unity draws the line or wire box in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }

		internal static void ResetState()
		{
			color = Color.white;
			matrix = Matrix4x4.identity;
		}
	}

	public class GUI
	{
		/// <summary>
		/// Labels are not drawn here, while Unity draws the text during OnGUI.
		/// </summary>
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
	}

	public sealed class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
	}

	public sealed class GUIStyle
	{
		public GUIStyle()
		{
		}

		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public TextAnchor alignment { get; set; }
	}

	// The event being handled by OnGUI; outside any input handling it is a repaint.
	public sealed class Event
	{
		static Event s_current;

		public Event()
		{
		}

		public static Event current
		{
			get
			{
				// Outside OnGUI this stub gives one shared Repaint event, while Unity's
				// Event.current is null there.
				if (s_current == null)
					s_current = new Event { type = EventType.Repaint };
				return s_current;
			}
			set { s_current = value; }
		}

		public EventType type { get; set; }

		internal static void ResetState() { s_current = null; }
	}

	// ------------------------------------------------------------------ device

	public sealed class Screen
	{
		Screen()
		{
		}

		/// <summary>
		/// Screen size and dpi are fixed here, while Unity reports the real display.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static float dpi { get { return 320f; } }
	}

	public sealed class SystemInfo
	{
		SystemInfo()
		{
		}

		/// <summary>
		/// Every property of this class gives a fixed value, while Unity reports the device the
		/// game runs on.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return "0a1b2c3d4e5f60718293a4b5c6d7e8f9"; } }
		public static string graphicsDeviceName { get { return "Stand-in GPU"; } }
		public static string graphicsDeviceVendor { get { return "Stand-in"; } }
		public static int graphicsMemorySize { get { return 2048; } }
		public static int graphicsShaderLevel { get { return 50; } }
		public static int processorFrequency { get { return 2400; } }
		public static int supportedRenderTargetCount { get { return 8; } }
		public static bool supportsGyroscope { get { return false; } }
		public static bool supportsImageEffects { get { return true; } }
		public static bool supportsRenderTextures { get { return true; } }
		public static int systemMemorySize { get { return 4096; } }
	}

	// Puts the engine-wide values of the math and rendering stand-ins back to their start (for EngineHost.Reset):
	// render target, ambient colours, gizmo state, GUI event, current camera, and Random's sequence.
	internal static class RenderingState
	{
		internal static void Reset()
		{
			Random.InitState(1);
			RenderTexture.ResetState();
			RenderSettings.ResetState();
			Gizmos.ResetState();
			Event.ResetState();
			Camera.ResetState();
		}
	}
}
