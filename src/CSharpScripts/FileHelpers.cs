/*
 * Static helpers for binary files and text. They cover length-prefixed strings, raw literals,
 * vectors and quaternions stored as float sequences, a CSV row splitter that keeps commas inside
 * quotes, and moving files between folders.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

public class FileHelpers
{
	/// <summary>
	/// Copies the raw UTF-16 code units, two bytes per char in machine byte order, so "ab" gives 4
	/// bytes. GetString reverses this.
	/// </summary>
	public static byte[] GetBytes(string str)
	{
		byte[] bytes = new byte[str.Length * sizeof(char)];
		System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
		return bytes;
	}

	public static string GetString(byte[] bytes)
	{
		char[] chars = new char[bytes.Length / sizeof(char)];
		System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
		return new string(chars);
	}

	/// <summary>
	/// The prefix is the char count, not the byte count, so a reader must read twice that many
	/// bytes.
	/// </summary>
	public static void WriteString(BinaryWriter b, string s)
	{
		b.Write(s.Length);
		b.Write(GetBytes(s));
	}

	/// <summary>
	/// Encoding.ASCII turns chars above 127 into '?'. The prefix is the byte count that
	/// ReadASCIIString expects.
	/// </summary>
	public static void WriteASCIIString(BinaryWriter b, string s)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(s);
		b.Write(bytes.Length);
		b.Write(bytes);
	}
	public static string ReadASCIIString(BinaryReader r)
	{
		int length = r.ReadInt32();
		byte[] bytes = r.ReadBytes(length);
		return Encoding.ASCII.GetString(bytes);
	}
	public static Vector3 ReadVector(BinaryReader r)
	{
		float x = r.ReadSingle();
		float y = r.ReadSingle();
		float z = r.ReadSingle();
		return new Vector3(x, y, z);
	}
	public static Quaternion ReadQuaternion(BinaryReader r)
	{
		float x = r.ReadSingle();
		float y = r.ReadSingle();
		float z = r.ReadSingle();
		float w = r.ReadSingle();
		return new Quaternion(x, y, z, w);
	}
	/// <summary>
	/// Writes no length prefix, so the reader must already know the count, as ReadLiteral and
	/// CheckLiteral require.
	/// </summary>
	public static void WriteLiteral(BinaryWriter br, string s)
	{
		br.Write(Encoding.ASCII.GetBytes(s));
	}
	public static string ReadLiteral(BinaryReader br,int count)
	{
		char[] chars = br.ReadChars(count);
		return new string(chars);
	}

	public static bool CheckLiteral(BinaryReader br, string s)
	{
		string check = new string(br.ReadChars(s.Length));
		return check == s;
	}

	public static void Write(BinaryWriter w, Vector3 p)
	{
		w.Write(p.x);
		w.Write(p.y);
		w.Write(p.z);
	}
	public static void Write(BinaryWriter w, Quaternion p)
	{
		w.Write(p.x);
		w.Write(p.y);
		w.Write(p.z);
		w.Write(p.w);
	}

	/// <summary>
	/// Splits on every comma, then rejoins the pieces between an opening and a closing quote. For
	/// a,"b,c",d the pieces a, "b and c" give [a, b,c, d], and a piece of just two quotes gives an
	/// empty field. Doubled quotes inside a field are not undone.
	/// </summary>
	public static string[] ParseCSVRow(string r)
	{
		List<string> outStrings = new List<string>();
		string[] values;
		var withinStringToken = false;
		var currentLongString = String.Empty;

		values = r.Split(',');

		foreach (var value in values)
		{
			if (withinStringToken)
			{
				if (value.EndsWith("\""))
				{
					currentLongString += "," + value.Substring(0, value.Length - 1);
					outStrings.Add(currentLongString);
					currentLongString = String.Empty;
					withinStringToken = false;
				}
				else
				{
					currentLongString += "," + value;
				}
			}
			else if (value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\""))
			{
				if (value.EndsWith("\"\"") && !value.EndsWith("\"\"\"") && value != "\"\"")
				{
					withinStringToken = true;
					currentLongString = value;
				}
				else
				{
					outStrings.Add(value.Substring(1, value.Length - 2));
				}
			}
			else if (value.StartsWith("\"") && (value.Length == 1 || !value.EndsWith("\"")))
			{
				withinStringToken = true;
				currentLongString += value.Substring(1);
			}
			else
			{
				outStrings.Add(value);
			}
		}
		return outStrings.ToArray();
	}

	/// <summary>
	/// Recreates the folder tree under DestinationPath, then moves each file. Any file already at
	/// the target is deleted first, since File.Move will not overwrite. Target paths come from
	/// replacing every occurrence of SourcePath in the full path, and the emptied source folders
	/// remain.
	/// </summary>
	public static void MoveFilesAndFolders(string SourcePath, string DestinationPath)
	{
		foreach (string dirPath in Directory.GetDirectories(SourcePath, "*", SearchOption.AllDirectories))
			Directory.CreateDirectory(dirPath.Replace(SourcePath, DestinationPath));

		foreach (string newPath in Directory.GetFiles(SourcePath, "*.*", SearchOption.AllDirectories))
		{
			var newPath2 = newPath.Replace(SourcePath, DestinationPath);
			Debug.Log("Deleting file " + newPath2);
			File.Delete(newPath2);
			Debug.Log("Moving file " + newPath + " to " + newPath2);
			File.Move(newPath, newPath2);
		}
	}

	public static void Move(string src,string dst)
	{
		Debug.Log("Moving file " + src + " to " + dst);
		File.Move(src, dst);
	}
}
