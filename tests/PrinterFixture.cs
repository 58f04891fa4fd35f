using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using sprncore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace sprn.Tests
{
    /// <summary>
    /// Runs the printer stand-in (stubs/printer) on a pseudo-terminal linked as ttyACM0 in a
    /// temporary folder that the serial replacement lists, with a Mifare 1K tag.
    /// </summary>
    public sealed class PrinterFixture : IDisposable
    {
        public const string PORT = "ttyACM0";
        public static readonly byte[] TRANSPORT_KEY = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
        public const string TAG_TEXT = "Поезд 001А";

        public readonly string dir = Path.Combine(Path.GetTempPath(), "sprn-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Process _printer;
        private readonly StringBuilder _output = new StringBuilder();

        public PrinterFixture()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("SERIAL_DEV_DIR", dir);
            string tag = Path.Combine(dir, "tag1k.bin");
            File.WriteAllBytes(tag, MakeTag1K());
            _printer = Start(PORT, tag, _output);
        }

        public string output { get { lock (_output) return _output.ToString(); } }

        /// <summary>
        /// The stand-in's output arrives apart from its replies: waits until text shows up in it.
        /// </summary>
        public string WaitForOutput(string text)
        {
            for (int i = 0; i < 100 && !output.Contains(text); i++)
                Thread.Sleep(50);
            return output;
        }

        /// <summary>
        /// Starts a stand-in on dir/port and waits until it listens.
        /// </summary>
        public Process Start(string port, string tag, StringBuilder output)
        {
            var psi = new ProcessStartInfo("mono", string.Format("sprnprinter.exe {0} {1}", Path.Combine(dir, port), tag ?? ""))
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            var ready = new ManualResetEventSlim();
            var p = new Process { StartInfo = psi };
            p.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                if (e.Data.StartsWith("READY")) ready.Set();
                lock (output) output.AppendLine(e.Data);
            };
            p.ErrorDataReceived += (s, e) => { };
            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            Assert.True(ready.Wait(20000), "the printer stand-in did not start");
            return p;
        }

        /// <summary>
        /// 16 sectors of 4 blocks: UID 11 22 33 44 in block 0, transport keys in the trailers,
        /// and the travel document text (CP866, between STX and ETX) in sector 4.
        /// </summary>
        private static byte[] MakeTag1K()
        {
            byte[] tag = new byte[1024];
            new byte[] { 0x11, 0x22, 0x33, 0x44 }.CopyTo(tag, 0);
            for (int sector = 0; sector < 16; sector++)
            {
                int trailer = sector * 64 + 48;
                TRANSPORT_KEY.CopyTo(tag, trailer);
                new byte[] { 0xFF, 0x07, 0x80, 0x69 }.CopyTo(tag, trailer + 6);
                TRANSPORT_KEY.CopyTo(tag, trailer + 10);
            }
            byte[] text = Encoding.GetEncoding(866).GetBytes(TAG_TEXT);
            tag[4 * 64] = MifareMetrics.RFID_USER_DATA_STX;
            text.CopyTo(tag, 4 * 64 + 1);
            tag[4 * 64 + 1 + text.Length] = MifareMetrics.RFID_USER_DATA_ETX;
            return tag;
        }

        public static void Stop(Process p)
        {
            if (!p.HasExited)
            {
                Process.Start("kill", "-CONT " + p.Id).WaitForExit();
                Process.Start("kill", "-TERM " + p.Id).WaitForExit();
                p.WaitForExit(5000);
            }
        }

        public void Dispose()
        {
            Stop(_printer);
            try { Directory.Delete(dir, true); } catch { }
        }
    }

    [CollectionDefinition("printer")]
    public class PrinterCollection : ICollectionFixture<PrinterFixture>
    {
    }

    /// <summary>
    /// Runs one SPrn operation the way frmMain does and waits for its EndOpNotify.
    /// </summary>
    public static class Op
    {
        public static Tuple<byte, object> Run(Action<SPrn.EndOpNotify> begin)
        {
            var done = new ManualResetEventSlim();
            byte status = 0;
            object param = null;
            begin((st, p) => { status = st; param = p; done.Set(); });
            Assert.True(done.Wait(30000), "the operation did not end");
            return Tuple.Create(status, param);
        }
    }
}
