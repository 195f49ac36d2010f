// Stand-in for UnityEngine.Resources and TextAsset: files under EngineHost.ResourcesFolder (.txt/.bytes as TextAsset,
// .png as Texture2D or Sprite) and the prefabs the host registers by path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] m_bytes;

		internal TextAsset(byte[] bytes, string name)
		{
			m_bytes = bytes;
			this.name = name;
		}

		public byte[] bytes
		{
			get { return m_bytes; }
		}

		public string text
		{
			get
			{
				int start = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_bytes, start, m_bytes.Length - start);
			}
		}

		public override string ToString()
		{
			return text;
		}
	}

	public sealed class Resources
	{
		static readonly string[] s_textExtensions = { ".txt", ".bytes", ".json", ".csv", ".xml" };
		static Dictionary<string, Object> s_cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null)
				return null;
			Type type = systemTypeInstance ?? typeof(Object);
			path = path.Replace('\\', '/').Trim('/');

			GameObject prefab = EngineHost.FindPrefab(path);
			if (prefab != null)
			{
				if (type.IsAssignableFrom(typeof(GameObject)))
					return prefab;
				if (typeof(Component).IsAssignableFrom(type))
					return prefab.GetComponent(type);
			}

			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				foreach (string ext in s_textExtensions)
				{
					string file = FindFile(path + ext);
					if (file != null)
						return Cached("text:" + file, () => new TextAsset(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file)));
				}
			}

			bool wantSprite = type == typeof(Sprite);
			if (wantSprite || type.IsAssignableFrom(typeof(Texture2D)))
			{
				string file = FindFile(path + ".png");
				if (file != null)
				{
					Texture2D tex = (Texture2D)Cached("png:" + file, () =>
					{
						// The texture takes only the file's size, so reading its pixels gives the
						// blank white fill, while a texture that Unity loads from Resources holds
						// the image.
						Texture2D t = Texture2D.FromPngFile(file);
						t.name = Path.GetFileNameWithoutExtension(file);
						return t;
					});
					if (!wantSprite)
						return tex;
					return Cached("sprite:" + file, () =>
					{
						Sprite s = Sprite.FromTexture(tex);
						s.name = tex.name;
						return s;
					});
				}
			}
			return null;
		}

		static Object Cached(string key, Func<Object> load)
		{
			Object o;
			if (s_cache.TryGetValue(key, out o) && o != null)
				return o;
			o = load();
			s_cache[key] = o;
			return o;
		}

		// The file for a resource path; Unity's resource paths do not depend on letter case.
		static string FindFile(string relative)
		{
			string root = EngineHost.ResourcesFolder;
			string exact = Path.Combine(root, relative);
			if (File.Exists(exact))
				return exact;
			if (!Directory.Exists(root))
				return null;
			string dir = root;
			string[] parts = relative.Split('/');
			for (int i = 0; i < parts.Length; i++)
			{
				string found = null;
				bool last = i == parts.Length - 1;
				IEnumerable<string> entries = last ? Directory.EnumerateFiles(dir) : Directory.EnumerateDirectories(dir);
				foreach (string e in entries)
				{
					if (string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase))
					{
						found = e;
						break;
					}
				}
				if (found == null)
					return null;
				dir = found;
			}
			return dir;
		}

		// Scene objects of the type, inactive ones included (assets built by the host are not listed).
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> list = new List<Object>(EngineHost.FindSceneObjects(type, true));
			Array result = Array.CreateInstance(type, list.Count);
			for (int i = 0; i < list.Count; i++)
				result.SetValue(list[i], i);
			return (Object[])result;
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in EngineHost.FindSceneObjects(typeof(T), true))
				list.Add((T)o);
			return list.ToArray();
		}

		internal static void ResetInternal()
		{
			s_cache.Clear();
		}
	}
}
