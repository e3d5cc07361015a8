/*
 * Packs named byte arrays into in-memory zip or tar archives, and unpacks such archives back into
 * name-to-bytes dictionaries, using SharpZipLib. BreakIntoChunks splits a byte array into numbered
 * pieces named Data1.zip, Data2.zip and so on, or into a single Data.zip when it fits.
 * RecombineChunks reverses that split, given the original total size and the same maximum chunk
 * size. Zip entry names use the UTF-8 code page.
 */
using System.Collections.Generic;
using System.IO;
using System;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using System.Text;

/// <summary>
/// Provides utility methods for zipping and archiving.
/// </summary>
public static class ZipUtils
{
    /// <summary>
    /// Zips the provided files into a single zipped byte array.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="compressionLevel"></param>
    /// <returns></returns>
    public static byte[] ZipFiles(Dictionary<string, byte[]> data, int compressionLevel = 6)
    {
        MemoryStream ms = new MemoryStream();
        using (ZipOutputStream zs = new ZipOutputStream(ms))
        {
            // This sets a static library-wide code page for entry names, so it also applies to
            // other zip operations.
            ZipStrings.CodePage = Encoding.UTF8.CodePage;
            // Leaves ms open after the zip stream is disposed, so ToArray can still read the
            // finished archive.
            zs.IsStreamOwner = false;
            zs.SetLevel(compressionLevel);

            foreach (KeyValuePair<string, byte[]> entry in data)
            {
                ZipEntry zipEntry = new ZipEntry(entry.Key);
                zipEntry.DateTime = DateTime.Now;
                zs.PutNextEntry(zipEntry);
                zs.Write(entry.Value, 0, entry.Value.Length);
                zs.CloseEntry();
            }
        }
        // Read only after the using block, once disposing the zip stream has written the archive's
        // closing data.
        return ms.ToArray();
    }

    /// <summary>
    /// Unzips the provided zip file, returning a byte array for each contained file.
    /// </summary>
    /// <param name="zippedData"></param>
    /// <returns></returns>
    public static Dictionary<string, byte[]> UnzipFiles(byte[] zippedData)
    {
        Dictionary<string, byte[]> messages = new Dictionary<string, byte[]>();

        MemoryStream ms = new MemoryStream(zippedData);
        using (ZipInputStream zipStream = new ZipInputStream(ms))
        {
            ZipStrings.CodePage = Encoding.UTF8.CodePage;
            ZipEntry file;
            while ((file = zipStream.GetNextEntry()) != null)
            {
                // Duplicate entry names make Dictionary.Add throw.
                messages.Add(file.Name, DecompressZipEntry(zipStream));
            }
        }
        return messages;
    }

    /// <summary>
    /// Creates a tar file from the provided files.
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static byte[] TarFiles(Dictionary<string, byte[]> data)
    {
        MemoryStream ms = new MemoryStream();
        using (TarOutputStream tos = new TarOutputStream(ms))
        {
            tos.IsStreamOwner = false;
            foreach (KeyValuePair<string, byte[]> entry in data)
            {
                TarEntry tarEntry = TarEntry.CreateTarEntry(entry.Key);
                // The tar header carries the entry size, so it is set before the data is written.
                tarEntry.Size = entry.Value.Length;
                tarEntry.ModTime = DateTime.Now;
                tos.PutNextEntry(tarEntry);
                tos.Write(entry.Value, 0, entry.Value.Length);
                tos.CloseEntry();
            }
        }
        return ms.ToArray();
    }

    /// <summary>
    /// Unpacks a tarred file.
    /// </summary>
    /// <param name="tarredData"></param>
    /// <returns></returns>
    public static Dictionary<string, byte[]> UntarFiles(byte[] tarredData)
    {
        Dictionary<string, byte[]> messages = new Dictionary<string, byte[]>();
        MemoryStream ms = new MemoryStream(tarredData);
        using (TarInputStream tis = new TarInputStream(ms))
        {
            TarEntry tarEntry;
            while ((tarEntry = tis.GetNextEntry()) != null)
            {
                byte[] bytes = new byte[tarEntry.Size];
                tis.Read(bytes, 0, bytes.Length);
                messages.Add(tarEntry.Name, bytes);
            }
            return messages;
        }
    }

    /// <summary>
    /// Breaks a zipped byte array into chunks of the maximum size supplied.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="maxChunkSize"></param>
    /// <returns></returns>
    public static Dictionary<string, byte[]> BreakIntoChunks(byte[] data, int maxChunkSize) {

        Dictionary<string, byte[]> chunks = new Dictionary<string, byte[]>();

        if (data.Length <= maxChunkSize) {
            chunks.Add("Data.zip", data);
        }
        else {

            int chunkstart = 0;
            byte[] chunk;
            // For example, 2500 bytes with a maximum of 1000 gives chunktotal 3: the loop fills
            // Data1 and Data2 with 1000 bytes each, and Data3 takes the remaining 500. An exact
            // multiple such as 2000 also gives 3 chunks, and Data3 is empty.
            int chunktotal = (data.Length / maxChunkSize) + 1;

            for (int curchunk = 1; curchunk < chunktotal; curchunk++) {
                chunk = new byte[maxChunkSize];
                Array.Copy(data, chunkstart, chunk, 0, Math.Min(maxChunkSize, data.Length - chunkstart));
                chunks.Add("Data" + curchunk + ".zip", chunk);
                chunkstart += maxChunkSize;
            }

            chunk = new byte[data.Length - chunkstart];
            Array.Copy(data, chunkstart, chunk, 0, chunk.Length);
            chunks.Add("Data" + chunktotal + ".zip", chunk);

        }

        return chunks;
    }

    /// <summary>
    /// Recombines a set of fragmented chunks into a single zipped byte array.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="zipSize"></param>
    /// <param name="maxChunkSize"></param>
    /// <returns></returns>
    public static byte[] RecombineChunks(Dictionary<string, byte[]> data, int zipSize, int maxChunkSize) {

        // zipSize must be the original length and maxChunkSize the same value used for splitting,
        // so that chunktotal and the chunk names match BreakIntoChunks.
        if (zipSize <= maxChunkSize) {
            return data["Data.zip"];
        }

        int chunkstart = 0;
        byte[] zippedData = new byte[zipSize];
        int chunktotal = (zipSize / maxChunkSize) + 1;

        // Chunks are copied back in number order, each one starting right after the previous one.
        for (int curchunk = 1; curchunk <= chunktotal; curchunk++) {
            byte[] chunk = data["Data" + curchunk + ".zip"];
            Array.Copy(chunk, 0, zippedData, chunkstart, chunk.Length);
            chunkstart += chunk.Length;
        }

        return zippedData;
    }

    private static byte[] DecompressZipEntry(ZipInputStream zipStream) {
        MemoryStream destination = new MemoryStream();
        byte[] buffer = new byte[4096];
        int nRead;
        // Reads in 4 KB blocks until Read returns 0, which marks the end of the current entry.
        do {
            nRead = zipStream.Read(buffer, 0, buffer.Length);
            destination.Write(buffer, 0, nRead);
        }
        while (nRead > 0);
        return destination.ToArray();
    }
}
