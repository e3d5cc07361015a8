// Stand-in for CLZF2 (the LZF byte compressor the game zips save text with): Compress and Decompress.
using System;
using System.IO;

/// <summary>
/// LZF-style compression. The stream is a series of chunks, each starting with a control byte c:
/// c &lt; 32 means c + 1 literal bytes follow; otherwise it is a back reference of length (c &gt;&gt; 5) + 2
/// (when c &gt;&gt; 5 is 7 the next byte adds to the length) to the bytes ((c &amp; 31) &lt;&lt; 8 | next byte) + 1
/// positions back in the output. There is no header: an empty input gives an empty output.
/// </summary>
public class CLZF2
{
    const int HashBits = 14;
    const int MaxLiteral = 32;
    const int MaxOffset = 1 << 13;          // 13 bits of offset, stored as distance - 1
    const int MaxMatch = 7 + 255 + 2;       // longest back reference

    public static byte[] Compress(byte[] input)
    {
        if (input == null) throw new ArgumentNullException(nameof(input));
        int n = input.Length;
        var output = new MemoryStream(n + n / MaxLiteral + 16);
        var table = new int[1 << HashBits];
        for (int k = 0; k < table.Length; k++) table[k] = -1;

        int litStart = 0;
        int i = 0;
        while (i < n)
        {
            if (i + 2 < n)
            {
                int h = Hash(input, i);
                int cand = table[h];
                table[h] = i;
                int dist = i - cand;
                if (cand >= 0 && dist <= MaxOffset &&
                    input[cand] == input[i] && input[cand + 1] == input[i + 1] && input[cand + 2] == input[i + 2])
                {
                    int len = 3;
                    int max = Math.Min(MaxMatch, n - i);
                    while (len < max && input[cand + len] == input[i + len]) len++;

                    FlushLiterals(output, input, litStart, i);

                    int code = len - 2;
                    int off = dist - 1;
                    if (code < 7)
                    {
                        output.WriteByte((byte)((code << 5) | (off >> 8)));
                    }
                    else
                    {
                        output.WriteByte((byte)((7 << 5) | (off >> 8)));
                        output.WriteByte((byte)(code - 7));
                    }
                    output.WriteByte((byte)off);

                    // Remember the positions inside the match so later data can refer to them.
                    int end = i + len;
                    for (int j = i + 1; j < end && j + 2 < n; j++) table[Hash(input, j)] = j;
                    i = end;
                    litStart = i;
                    continue;
                }
            }
            i++;
        }
        FlushLiterals(output, input, litStart, n);
        return output.ToArray();
    }

    public static byte[] Decompress(byte[] input)
    {
        if (input == null) throw new ArgumentNullException(nameof(input));
        byte[] output = new byte[Math.Max(16, input.Length * 2)];
        int o = 0;
        int i = 0;
        while (i < input.Length)
        {
            int ctrl = input[i++];
            if (ctrl < MaxLiteral)
            {
                int count = ctrl + 1;
                if (i + count > input.Length) throw new InvalidDataException("LZF data ends inside a literal run.");
                Ensure(ref output, o + count);
                Buffer.BlockCopy(input, i, output, o, count);
                i += count;
                o += count;
            }
            else
            {
                int len = ctrl >> 5;
                if (len == 7)
                {
                    if (i >= input.Length) throw new InvalidDataException("LZF data ends inside a back reference.");
                    len += input[i++];
                }
                len += 2;
                if (i >= input.Length) throw new InvalidDataException("LZF data ends inside a back reference.");
                int src = o - (((ctrl & 31) << 8) | input[i++]) - 1;
                if (src < 0) throw new InvalidDataException("LZF back reference points before the start.");
                Ensure(ref output, o + len);
                // Byte by byte: a reference may overlap the bytes it produces (runs).
                for (int k = 0; k < len; k++) output[o++] = output[src++];
            }
        }
        Array.Resize(ref output, o);
        return output;
    }

    static int Hash(byte[] b, int i)
    {
        int v = (b[i] << 16) | (b[i + 1] << 8) | b[i + 2];
        return (int)(((uint)v * 2654435761u) >> (32 - HashBits));
    }

    static void FlushLiterals(Stream output, byte[] input, int start, int end)
    {
        while (start < end)
        {
            int count = Math.Min(MaxLiteral, end - start);
            output.WriteByte((byte)(count - 1));
            output.Write(input, start, count);
            start += count;
        }
    }

    static void Ensure(ref byte[] buffer, int size)
    {
        if (size <= buffer.Length) return;
        Array.Resize(ref buffer, Math.Max(size, buffer.Length * 2));
    }
}
