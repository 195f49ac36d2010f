// Stand-in for UnityEngine.PlayerPrefs: int, float and string values kept in a file in Application.persistentDataPath,
// written on each Set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Caches every pair in one dictionary, which is read lazily from the file and read again
	/// whenever Application.persistentDataPath changes. Each line of the file is a kind letter, a
	/// tab, the escaped key, a tab and the escaped value, and each Set rewrites the whole file,
	/// unlike Unity, which writes its preferences to disk only on Save or at quit.
	/// </summary>
	public class PlayerPrefs
	{
		const string FileName = "PlayerPrefs.txt";

		// key -> (kind 'i', 'f' or 's', value text)
		static Dictionary<string, KeyValuePair<char, string>> s_values;
		static string s_loadedFrom;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, FileName); }
		}

		static Dictionary<string, KeyValuePair<char, string>> Values
		{
			get
			{
				string path = FilePath;
				if (s_values == null || s_loadedFrom != path)
					Load(path);
				return s_values;
			}
		}

		static void Load(string path)
		{
			s_values = new Dictionary<string, KeyValuePair<char, string>>();
			s_loadedFrom = path;
			if (!File.Exists(path))
				return;
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				if (line.Length < 3 || line[1] != '\t')
					continue;
				int tab = line.IndexOf('\t', 2);
				if (tab < 0)
					continue;
				string key = Unescape(line.Substring(2, tab - 2));
				string value = Unescape(line.Substring(tab + 1));
				s_values[key] = new KeyValuePair<char, string>(line[0], value);
			}
		}

		static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, KeyValuePair<char, string>> kv in s_values)
				sb.Append(kv.Value.Key).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value.Value)).Append('\n');
			File.WriteAllText(s_loadedFrom, sb.ToString(), new UTF8Encoding(false));
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			if (s.IndexOf('\\') < 0)
				return s;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		static void Set(string key, char kind, string value)
		{
			Values[key ?? ""] = new KeyValuePair<char, string>(kind, value ?? "");
			Save();
		}

		static bool TryGet(string key, char kind, out string value)
		{
			KeyValuePair<char, string> kv;
			if (key != null && Values.TryGetValue(key, out kv) && kv.Key == kind)
			{
				value = kv.Value;
				return true;
			}
			value = null;
			return false;
		}

		public static int GetInt(string key, int defaultValue)
		{
			string v;
			int result;
			if (TryGet(key, 'i', out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
				return result;
			return defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			string v;
			float result;
			if (TryGet(key, 'f', out v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
				return result;
			return defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			string v;
			if (TryGet(key, 's', out v))
				return v;
			return defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture));
		}

		public static void SetString(string key, string value)
		{
			Set(key, 's', value);
		}

		internal static void ResetInternal()
		{
			s_values = null;
			s_loadedFrom = null;
		}
	}
}
