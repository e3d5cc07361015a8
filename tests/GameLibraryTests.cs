/*
 * Round-trip checks for the archive and resource helpers. A two-file folder, one file holding a
 * name with an accented letter and one holding 5000 patterned bytes, is either zipped, cut into
 * chunks and recombined, or tarred and untarred, and must come back byte for byte. Encoded
 * resources are then looked up by path, and a fixed-capacity float buffer is checked after it has
 * been serialised and read back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GameLibraryTests
    {
        /// <summary>
        /// Builds a new dictionary on each call, so every comparison uses an untouched copy. The
        /// pattern i*7 wraps modulo 256, so the data is not one repeated byte.
        /// </summary>
        static Dictionary<string, byte[]> Folder() => new Dictionary<string, byte[]>
        {
            ["scenario/info.txt"] = Encoding.UTF8.GetBytes("name=Éclosion"),
            ["scenario/data.bin"] = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray(),
        };

        [Fact]
        public void A_folder_zipped_split_into_chunks_and_recombined_unzips_to_the_same_files()
        {
            byte[] zip = ZipUtils.ZipFiles(Folder());
            var chunks = ZipUtils.BreakIntoChunks(zip, 100);
            // With chunks of 100 the expected count is length/100 + 1; for example, a 250-byte zip
            // gives 2 + 1 = 3 chunks.
            Assert.Equal(zip.Length / 100 + 1, chunks.Count);

            // RecombineChunks is given the original length and the chunk size as well as the
            // chunks themselves.
            var files = ZipUtils.UnzipFiles(ZipUtils.RecombineChunks(chunks, zip.Length, 100));

            Assert.Equal(Folder().Keys.OrderBy(k => k), files.Keys.OrderBy(k => k));
            foreach (var kv in Folder()) Assert.Equal(kv.Value, files[kv.Key]);
        }

        [Fact]
        public void A_tarred_folder_untars_to_the_same_files()
        {
            var files = ZipUtils.UntarFiles(ZipUtils.TarFiles(Folder()));
            foreach (var kv in Folder()) Assert.Equal(kv.Value, files[kv.Key]);
        }

        [Fact]
        public void Encoded_resources_are_found_by_path_with_or_without_txt_and_list_their_subfolders()
        {
            var go = new GameObject("EncodedResources");
            var res = go.AddComponent<EncodedResources>();
            TextAsset names = new TextAsset("a\nb"), map = new TextAsset("m");
            res.resources = new[]
            {
                new EncodedResources.Resource { name = "names", path = "Data/Game/randomnames.txt", asset = names },
                new EncodedResources.Resource { name = "map", path = "Data/Maps/World/map", asset = map },
                new EncodedResources.Resource { name = "x", path = "Database/x.txt", asset = map },
            };

            // The lookup leaves out ".txt" yet still finds the resource stored as
            // "randomnames.txt", while "map" is found by its exact path.
            Assert.Same(names, EncodedResources.Load("Data/Game/randomnames"));
            Assert.Same(map, EncodedResources.Load("Data/Maps/World/map"));
            Assert.Null(EncodedResources.Load("Data/Game/none"));
            // "Database/x.txt" does not add "base" or anything else under "Data", so directories
            // are matched on whole path segments.
            Assert.Equal(new[] { "Game", "Maps" }, res.GetDirectories("Data").OrderBy(s => s));
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void Circular_buffer_keeps_the_newest_values_and_survives_serialisation()
        {
            var buffer = new CircularBuffer(3);
            // Four pushes into a capacity of 3 drop the 1 and keep 2, 3 and 4, which Count, Newest
            // and Oldest confirm on the copy.
            foreach (float v in new[] { 1f, 2f, 3f, 4f }) buffer.Push(v);

            CircularBuffer copy = CircularBuffer.Deserialize(buffer.Serialize());

            Assert.Equal(3, copy.Count());
            Assert.Equal(4f, copy.Newest());
            Assert.Equal(2f, copy.Oldest());
            Assert.Equal(3f, copy.Get(1));
            Assert.Equal(2f, copy.Difference());
        }
    }
}
