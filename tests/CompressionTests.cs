/*
 * Checks that SYSPROCompression round-trips files and refuses bad input. xUnit builds a new
 * instance of this class for each test, so the constructor gives every test its own temporary
 * folder with an "in" subfolder, and Dispose removes that folder. The first test compresses two
 * files into an archive file and into a byte array, unpacks each into a separate folder, and
 * compares names and bytes. The second test checks that a missing input file is refused, and that
 * an archive whose last byte is damaged is rejected with a CRC message and leaves no output.
 */
using System;
using System.IO;
using System.Linq;
using MelraVio;
using Xunit;

namespace MelraVio.Tests
{
    public class CompressionTests : IDisposable
    {
        /// <summary>
        /// The GUID makes each instance's folder unique, so tests that run at the same time or
        /// leftovers from an aborted run cannot collide.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "MelraVio.Tests." + Guid.NewGuid().ToString("N"));

        public CompressionTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "in"));
        }

        public void Dispose()
        {
            // The recursive delete also removes the "in" files, the archive and every
            // decompression folder the test created.
            Directory.Delete(folder, true);
        }

        private string WriteFile(string name, byte[] content)
        {
            string path = Path.Combine(folder, "in", name);
            File.WriteAllBytes(path, content);
            return path;
        }

        [Fact]
        public void CompressedFilesDecompressIntoTheFolderWithTheirNamesAndContent()
        {
            byte[] text = System.Text.Encoding.ASCII.GetBytes("<Order><Customer>0000001</Customer></Order>");
            byte[] large = new byte[200000];
            // The fixed seed 7 gives the same 200000 bytes on every run, so a failure can be
            // repeated.
            new Random(7).NextBytes(large);
            SYSPROCompression compression = new SYSPROCompression();
            // The e-acute in the name checks that a non-ASCII file name survives the archive
            // unchanged.
            compression.AddFile(WriteFile("order-\u00E9.xml", text));
            compression.AddFile(WriteFile("large.bin", large));

            string archive = Path.Combine(folder, "files.arc");
            compression.Compress(archive);
            compression.Decompress(archive, Path.Combine(folder, "fromfile"));
            // The overload without a path returns the archive as bytes, which the byte-array
            // Decompress overload unpacks.
            compression.Decompress(compression.Compress(), Path.Combine(folder, "frombytes"));

            foreach (string output in new[] { "fromfile", "frombytes" })
            {
                // Directory.GetFiles gives no fixed order, so the names are sorted before
                // comparing. Comparing the full list also proves that no extra file was written.
                Assert.Equal(new[] { "large.bin", "order-\u00E9.xml" }, Directory.GetFiles(Path.Combine(folder, output)).Select(Path.GetFileName).OrderBy(name => name));
                Assert.Equal(text, File.ReadAllBytes(Path.Combine(folder, output, "order-\u00E9.xml")));
                Assert.Equal(large, File.ReadAllBytes(Path.Combine(folder, output, "large.bin")));
            }
        }

        [Fact]
        public void MissingFilesAndDamagedArchivesAreRefused()
        {
            SYSPROCompression compression = new SYSPROCompression();
            Assert.Throws<FileNotFoundException>(() => compression.AddFile(Path.Combine(folder, "in", "missing.xml")));

            compression.AddFile(WriteFile("order.xml", System.Text.Encoding.ASCII.GetBytes("<Order><Customer>0000001</Customer></Order>")));
            byte[] archive = compression.Compress();
            // XOR with 0xFF flips all eight bits of the last byte, and the test expects the CRC
            // check to catch this.
            archive[archive.Length - 1] ^= 0xFF;

            Exception refused = Assert.ThrowsAny<Exception>(() => compression.Decompress(archive, Path.Combine(folder, "out")));
            Assert.Contains("CRC", refused.Message);
            // The damaged entry must not be left behind as a partly written file.
            Assert.False(File.Exists(Path.Combine(folder, "out", "order.xml")));
        }
    }
}
