/*
 * These tests run BradevexFlacTester against data/tone.flac through the flac tool at a fixed path.
 * An intact file passes. A damaged copy fails with specific error and state codes, and the same
 * instance clears those codes on its next successful test.
 */
using System.IO;
using BelsaRel;
using Xunit;

namespace Tests
{
    public class FlacTesterTests
    {
        private const string FLAC_TOOL = "/usr/bin/flac";

        [Fact]
        public void TestFLACFile_GoodFile_IsTrue()
        {
            IBradevexFlacTester tester = new BradevexFlacTester();

            Assert.True(tester.TestFLACFile(FLAC_TOOL, Path.Combine("data", "tone.flac")));
        }

        [Fact]
        public void TestFLACFile_DamagedFile_GivesCodesUntilTheNextTest()
        {
            byte[] data = File.ReadAllBytes(Path.Combine("data", "tone.flac"));
            // Flipping 40 bytes from the middle damages the stream but leaves the first half
            // intact; for a 10000-byte file, bytes 5000 to 5039 change.
            for (int i = data.Length / 2; i < data.Length / 2 + 40; i++)
                data[i] ^= 0x5a;
            string damaged = Path.Combine(Path.GetTempPath(), "damaged tone.flac");
            File.WriteAllBytes(damaged, data);
            IBradevexFlacTester tester = new BradevexFlacTester();

            Assert.False(tester.TestFLACFile(FLAC_TOOL, damaged));
            Assert.Equal("FLAC__STREAM_DECODER_ERROR_STATUS_LOST_SYNC", tester.ErrorCode());
            Assert.Equal("flac__stream_decoder_end_of_stream", tester.StateCode());

            // Reusing the same tester checks that its codes describe only the latest call, not an
            // earlier failure.
            Assert.True(tester.TestFLACFile(FLAC_TOOL, Path.Combine("data", "tone.flac")));
            Assert.Equal(string.Empty, tester.ErrorCode());
            Assert.Equal(string.Empty, tester.StateCode());
            File.Delete(damaged);
        }
    }
}
