/*
 * Checks two parts of CommLib. In the first test, a Sender routes a message to a port with nothing
 * listening into the static DeadletterQ. In the second, FileEncoder writes back the exact bytes it
 * read and reports missing files, missing folders and bad bodies.
 */
using System;
using System.IO;
using System.Threading;
using CommLib;
using Xunit;

// The Sender's queue and thread are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class CommLibTests
    {
        [Fact]
        public void MessageToAPortWithNoListenerGoesToTheDeadletterQueue()
        {
            string xml = new Process.Process_Messenger().Xmlencoder("lost", "localhost", "9499");
            Sender sender = new Sender();
            // Enqueued before the thread starts, so the message is already waiting when sending
            // begins.
            sender.EnqSendQ(xml);
            sender.StartSendingThread();
            try
            {
                // Polls every 100 ms for at most 200 rounds, about 20 s, stopping as soon as the
                // dead letter shows up.
                for (int i = 0; i < 200 && DeadletterQ.size() == 0; i++) Thread.Sleep(100);
                Assert.Equal(xml, DeadletterQ.deQ());
            }
            finally { Sender.AbortThread(); }
        }

        [Fact]
        public void FileEncoderRoundTripsBytesAndReportsFailures()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // Includes 0, 255, CR and LF, which any text conversion would alter.
            byte[] data = { 0, 255, 10, 13, 1, 2, 3 };
            File.WriteAllBytes(Path.Combine(dir, "in.bin"), data);
            FileEncoder fe = new FileEncoder();

            string encoded = fe.ReadFile(Path.Combine(dir, "in.bin"));
            Assert.True(fe.WriteFile(Path.Combine(dir, "out.bin"), encoded));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "out.bin")));

            // A missing file reads as an empty string rather than throwing.
            Assert.Equal("", fe.ReadFile(Path.Combine(dir, "missing.bin")));
            Assert.False(fe.WriteFile(Path.Combine(dir, "no", "out.bin"), encoded));
            // A missing or undecodable body leaves the file that is there as it was.
            Assert.False(fe.WriteFile(Path.Combine(dir, "out.bin"), null));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "out.bin")));
            // Unlike a null body, text that is not Base64 throws instead of returning false.
            Assert.Throws<FormatException>(() => fe.WriteFile(Path.Combine(dir, "out.bin"), "not base64!"));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "out.bin")));
        }
    }
}
