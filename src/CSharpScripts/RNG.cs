/*
 * XORs values with a byte stream drawn from two 32-bit state words, and writes or reads them
 * through binary streams. Each Scramble or UnScramble call consumes the next bytes of that stream.
 * Data therefore reads back only with an RNG built from the same seeds, using the same sequence of
 * calls and value sizes.
 */
using UnityEngine;
using System.IO;
using System;

public class RNG {
	
	private const uint m_startW = 625203298;
	private const uint m_startZ = 2946000704;
		
	private uint m_w;
	private uint m_z;
	private int count;
	private uint curr;
	
	public RNG()
	{
		Init(m_startW, m_startZ);
	}
	
	/// <summary>
	/// A zero seed is replaced by both defaults because GetUint keeps a zero half at zero forever:
	/// 36969 * 0 + (0 &gt;&gt; 16) is 0.
	/// </summary>
	public RNG(uint u, uint v)
	{
		if (u == 0 || v == 0)
		{
			Init(m_startW,m_startZ);
		}
		else
		{
			Init(u, v);
		}
	}
	
	public void Scramble(UInt32 src, BinaryWriter br)
	{
		byte [] bytes  = System.BitConverter.GetBytes(src);
		for (int i = 0; i < bytes.Length; i ++)
		{
			bytes[i] ^= GetNextByte();
		}
		br.Write(System.BitConverter.ToUInt32(bytes, 0));
	}
	
	public void Scramble(Int32 src, BinaryWriter br)
	{
		byte [] bytes  = System.BitConverter.GetBytes(src);
		for (int i = 0; i < bytes.Length; i ++)
		{
			bytes[i] ^= GetNextByte();
		}
		br.Write(System.BitConverter.ToUInt32(bytes, 0));
	}
	
	public void Scramble(float src, BinaryWriter br)
	{
		byte [] bytes  = System.BitConverter.GetBytes(src);
		for (int i = 0; i < bytes.Length; i ++)
		{
			bytes[i] ^= GetNextByte();
		}
		br.Write(System.BitConverter.ToUInt32(bytes, 0));
	}
	public void Scramble(Int64 src, BinaryWriter br)
	{
		byte [] bytes  = System.BitConverter.GetBytes(src);
		for (int i = 0; i < bytes.Length; i ++)
		{
			bytes[i] ^= GetNextByte();
		}
		br.Write(System.BitConverter.ToInt64(bytes, 0));
	}
	
	/// <summary>
	/// The length is written first as a scrambled int and takes four stream bytes. Each char then
	/// keeps only its low 8 bits after the XOR.
	/// </summary>
	public void Scramble(string srcStr, BinaryWriter br)
	{
		byte [] bytes  = new byte[srcStr.Length];
		char [] chars = srcStr.ToCharArray();

		Scramble(srcStr.Length, br);

		for (int i = 0; i < chars.Length; i ++)
		{
			bytes[i] = (byte)(chars[i] ^ GetNextByte());
		}

		br.Write(bytes);
	}
	
	/// <summary>
	/// XOR with the same stream byte undoes Scramble, since x ^ k ^ k is x.
	/// </summary>
	public UInt32 UnScrambleUInt(BinaryReader br)
	{
		byte [] bytes = new byte [4];
		Int32 sizeRead = br.Read(bytes, 0,bytes.Length);
		for (int i = 0; i < bytes.Length; i ++)
		{
			bytes[i] ^= GetNextByte();
		}
		return System.BitConverter.ToUInt32(bytes, 0);	
	}
	
	public Int32 UnScrambleInt(BinaryReader br)
	{
		byte [] bytes = new byte [4];
		Int32 sizeRead = br.Read(bytes, 0,bytes.Length);
		for (int i = 0; i < bytes.Length; i ++)
		{
			bytes[i] ^= GetNextByte();
		}
		return System.BitConverter.ToInt32(bytes, 0);	
	}
	
	public float UnScrambleFloat(BinaryReader br)
	{
		byte [] bytes = new byte [4];
		Int32 sizeRead = br.Read(bytes, 0,bytes.Length);
		for (int i = 0; i < bytes.Length; i ++)
		{
			bytes[i] ^= GetNextByte();
		}
		return System.BitConverter.ToSingle(bytes, 0);	
	}
	public Int64 UnScrambleLong(BinaryReader br)
	{
		byte [] bytes = new byte [8];
		Int32 sizeRead = br.Read(bytes, 0,bytes.Length);
		for (int i = 0; i < bytes.Length; i ++)
		{
			bytes[i] ^= GetNextByte();
		}
		return System.BitConverter.ToInt64(bytes, 0);	
	}
	public String UnScrambleString(BinaryReader br)
	{
		// Length
		Int32 length = UnScrambleInt(br);

		if (length > 32767)
		{
				Debug.LogError("String is suspiciously large at " + length);
				return String.Empty;
		}

		byte [] bytes = new byte[length];
		
		Int32 sizeRead = br.Read(bytes, 0,bytes.Length);
		for (int i = 0; i < bytes.Length; i ++)
		{
			bytes[i] ^= GetNextByte();
		}

		String ret = System.Text.Encoding.ASCII.GetString(bytes, 0, length);
		Debug.Log("RNG unscrambled [" + ret + "]");
		return ret;
	}
	
	/// <summary>
	/// Bytes come from the current word from low to high, but count is raised first. After Init,
	/// the calls return bytes 1, 2 and 3 of the first word, then bytes 0 to 3 of each new word.
	/// </summary>
	private byte GetNextByte()
	{
		count ++;
		if (count > 3)
		{
			curr = GetUint ();
			count = 0;
		}
		int s = count * 8;
		return (byte)((curr >> s) & 0xff);
	}
	
	private void Init(uint u, uint v)
	{
		m_w = u;
		m_z = v;

		curr = GetUint();
		count = 0;
	}
	
	/// <summary>
	/// Each half becomes its multiplier times its low 16 bits plus its old high 16 bits. The result
	/// joins z's low half, shifted up, with w, wrapping in uint arithmetic.
	/// </summary>
	private uint GetUint()
	{
		m_z = 36969*(m_z&65535) + (m_z>>16);
    	m_w = 18000*(m_w&65535) + (m_w>>16);
		return (m_z << 16) + m_w;
	}
	
}
