/*
 * Writes and reads a tagged byte stream. Every value is a one-byte type tag plus its payload, and
 * each Get checks the tag and reads from a shared offset, so Gets must be called in the same order
 * as the Puts. Arrays carry an element-type tag and an INT length record before their data. A
 * wrong tag is only logged and reading goes on, so a misordered Get misreads the bytes that
 * follow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DataSerializer
{
	/// <summary>
	/// The Put methods write these tag values: INT 1, FLOAT 2, STRING 3, BYTE 4, ARRAY 5. None (0)
	/// is not written as a tag.
	/// </summary>
	public enum DataType
	{
		None,
		INT,
		FLOAT,
		STRING,
		BYTE,
		ARRAY
	}

	/// <summary>
	/// Only the parameterless constructor sets this, so Put calls need a writer instance;
	/// inputBuffer and offset are set only by the byte[] constructor, for reading.
	/// </summary>
	private List<byte> outputBuffer;

	private byte[] inputBuffer;

	private int offset;

	public DataSerializer()
	{
		outputBuffer = new List<byte>();
	}

	public DataSerializer(byte[] input)
	{
		inputBuffer = input;
		offset = 0;
	}

	public void Put(byte b)
	{
		outputBuffer.Add(4);
		outputBuffer.Add(b);
	}

	public void Get(out byte b)
	{
		if (inputBuffer[offset++] != 4)
		{
			Debug.LogError("Expected BYTE at " + (offset - 1) + " got '" + inputBuffer[offset - 1] + "'");
		}
		b = inputBuffer[offset++];
	}

	/// <summary>
	/// Example: {7, 9} becomes 5, 4, then 1, 2, 0, 0, 0, then 7, 9; the elements are raw bytes with
	/// no tag of their own.
	/// </summary>
	public void Put(byte[] bArray)
	{
		outputBuffer.Add(5);
		outputBuffer.Add(4);
		Put(bArray.Length);
		outputBuffer.AddRange(bArray);
	}

	public void Get(out byte[] bArray)
	{
		if (inputBuffer[offset++] != 5)
		{
			Debug.LogError("Expected ARRAY at " + (offset - 1) + " got '" + inputBuffer[offset - 1] + "'");
		}
		if (inputBuffer[offset++] != 4)
		{
			Debug.LogError("Expected INT at " + (offset - 1) + " got '" + inputBuffer[offset - 1] + "'");
		}
		int i = GetArrayLength();
		bArray = new byte[i];
		for (int j = 0; j < i; j++)
		{
			bArray[j] = inputBuffer[offset++];
		}
	}

	/// <summary>
	/// Example: 258 is written as 1, 2, 1, 0, 0; bytes are reversed on big-endian hosts so the
	/// stream is always little-endian.
	/// </summary>
	public void Put(int i)
	{
		outputBuffer.Add(1);
		byte[] bytes = BitConverter.GetBytes(i);
		if (!BitConverter.IsLittleEndian)
		{
			Array.Reverse(bytes);
		}
		outputBuffer.AddRange(bytes);
	}

	public void Get(out int i)
	{
		if (inputBuffer[offset++] != 1)
		{
			Debug.LogError("Expected INT at " + (offset - 1) + " got '" + inputBuffer[offset - 1] + "'");
		}
		int num = 4;
		byte[] array = new byte[num];
		Buffer.BlockCopy(inputBuffer, offset, array, 0, num);
		offset += num;
		if (!BitConverter.IsLittleEndian)
		{
			Array.Reverse(array);
		}
		i = BitConverter.ToInt32(array, 0);
	}

	public int GetInt()
	{
		Get(out int i);
		return i;
	}

	/// <summary>
	/// Reads an INT record and throws if it is negative or larger than the bytes still unread,
	/// before any array is allocated from it.
	/// </summary>
	private int GetArrayLength()
	{
		Get(out int length);
		if (length < 0 || length > inputBuffer.Length - offset)
		{
			throw new IndexOutOfRangeException("Array length " + length + " at " + offset + " exceeds remaining input");
		}
		return length;
	}

	public void Put(float f)
	{
		outputBuffer.Add(2);
		byte[] bytes = BitConverter.GetBytes(f);
		if (!BitConverter.IsLittleEndian)
		{
			Array.Reverse(bytes);
		}
		outputBuffer.AddRange(bytes);
	}

	public void Get(out float f)
	{
		if (inputBuffer[offset++] != 2)
		{
			Debug.LogError("Expected FLOAT at " + (offset - 1) + " got '" + inputBuffer[offset - 1] + "'");
		}
		int num = 4;
		byte[] array = new byte[num];
		Buffer.BlockCopy(inputBuffer, offset, array, 0, num);
		offset += num;
		if (!BitConverter.IsLittleEndian)
		{
			Array.Reverse(array);
		}
		f = BitConverter.ToSingle(array, 0);
	}

	public float GetFloat()
	{
		Get(out float f);
		return f;
	}

	/// <summary>
	/// Unlike byte arrays, each int element is a full tagged INT record of five bytes.
	/// </summary>
	public void Put(int[] iArray)
	{
		outputBuffer.Add(5);
		outputBuffer.Add(1);
		Put(iArray.Length);
		for (int i = 0; i < iArray.Length; i++)
		{
			Put(iArray[i]);
		}
	}

	public void Get(out int[] iArray)
	{
		if (inputBuffer[offset++] != 5)
		{
			Debug.LogError("Expected ARRAY at " + (offset - 1) + " got '" + inputBuffer[offset - 1] + "'");
		}
		if (inputBuffer[offset++] != 1)
		{
			Debug.LogError("Expected INT at " + (offset - 1) + " got '" + inputBuffer[offset - 1] + "'");
		}
		int i = GetArrayLength();
		iArray = new int[i];
		for (int j = 0; j < i; j++)
		{
			iArray[j] = GetInt();
		}
	}

	public void Put(float[] fArray)
	{
		outputBuffer.Add(5);
		outputBuffer.Add(2);
		Put(fArray.Length);
		for (int i = 0; i < fArray.Length; i++)
		{
			Put(fArray[i]);
		}
	}

	public void Get(out float[] fArray)
	{
		if (inputBuffer[offset++] != 5)
		{
			Debug.LogError("Expected ARRAY at " + (offset - 1) + " got '" + inputBuffer[offset - 1] + "'");
		}
		if (inputBuffer[offset++] != 2)
		{
			Debug.LogError("Expected INT at " + (offset - 1) + " got '" + inputBuffer[offset - 1] + "'");
		}
		int i = GetArrayLength();
		fArray = new float[i];
		for (int j = 0; j < i; j++)
		{
			fArray[j] = GetFloat();
		}
	}

	/// <summary>
	/// Example: "hi" becomes 3, 5, 4, 1, 2, 0, 0, 0, 104, 105.
	/// </summary>
	public void Put(string str)
	{
		outputBuffer.Add(3);
		Put(System.Text.Encoding.UTF8.GetBytes(str));
	}

	public void Get(out string str)
	{
		if (inputBuffer[offset++] != 3)
		{
			Debug.LogError("Expected STRING at " + (offset - 1) + " got '" + inputBuffer[offset - 1] + "'");
		}
		Get(out byte[] bArray);
		str = System.Text.Encoding.UTF8.GetString(bArray);
	}

	public void Put(string[] sArray)
	{
		outputBuffer.Add(5);
		outputBuffer.Add(3);
		Put(sArray.Length);
		for (int i = 0; i < sArray.Length; i++)
		{
			Put(sArray[i]);
		}
	}

	/// <summary>
	/// Each element is read as a complete STRING record, matching Put(string[]).
	/// </summary>
	public void Get(out string[] sArray)
	{
		if (inputBuffer[offset++] != 5)
		{
			Debug.LogError("Expected ARRAY at " + (offset - 1) + " got '" + inputBuffer[offset - 1] + "'");
		}
		if (inputBuffer[offset++] != 3)
		{
			Debug.LogError("Expected INT at " + (offset - 1) + " got '" + inputBuffer[offset - 1] + "'");
		}
		int i = GetArrayLength();
		sArray = new string[i];
		for (int j = 0; j < i; j++)
		{
			Get(out sArray[j]);
		}
	}

	/// <summary>
	/// Returns a copy of everything written so far; the writer can keep appending afterwards.
	/// </summary>
	public byte[] GetBytes()
	{
		return outputBuffer.ToArray();
	}
}
