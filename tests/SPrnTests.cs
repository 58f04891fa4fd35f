using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using sprncore;
using Xunit;

namespace sprn.Tests
{
    /// <summary>
    /// Every printer job through SPrn, over the serial replacement, against the printer stand-in.
    /// </summary>
    [Collection("printer")]
    public class SPrnTests
    {
        private readonly PrinterFixture _fx;

        public SPrnTests(PrinterFixture fx)
        {
            _fx = fx;
        }

        private static SPrn Printer()
        {
            return new SPrn(null) { dev_name = PrinterFixture.PORT };
        }

        /// <summary>
        /// The generated Resources class exposes its resources as non-public static properties,
        /// hence the binding flags; a wrong name fails on the null PropertyInfo.
        /// </summary>
        private static byte[] ProgramResource(string name)
        {
            Type resources = typeof(sprntool.frmMain).Assembly.GetType("sprntool.Properties.Resources");
            return (byte[])resources.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        [Fact]
        public void FindSPrn_SearchesThePortsForThePrinter()
        {
            var sprn = new SPrn(null);
            // With no port given, the result parameter is the DeviceInfo of the device found, and
            // its version must match what SPrn stores.
            var r = Op.Run(n => sprn.BeginFindSPrn(null, n));
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, r.Item1);
            var info = Assert.IsType<DeviceInfo>(r.Item2);
            Assert.Equal(DeviceType.XPrn, info.type);
            Assert.Equal(PrinterFixture.PORT, info.vcom_name);
            Assert.Equal(info.bcd_version, sprn.sprn_version_bcd);
            Assert.NotEqual(0u, sprn.sprn_version_bcd);
            Assert.False(sprn.busy);
        }

        [Fact]
        public void Init_GivesTheFactoryNumber()
        {
            var sprn = Printer();
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(sprn.BeginInit).Item1);
            byte[] number = Encoding.ASCII.GetBytes(sprn.sprn_number);
            Assert.True(SPrnCmd.IsValidSPrnNumber(number, 0));
        }

        [Fact]
        public void GetStatus_GivesThePrinterStatus()
        {
            var sprn = Printer();
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(sprn.BeginGetStatus).Item1);
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, sprn.status);
        }

        [Fact]
        public void BlankNumber_ReadsNTimesAndKeepsTheLast()
        {
            var sprn = Printer();
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginBlankNumber(1, n)).Item1);
            long first = long.Parse(sprn.blank_number);
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginBlankNumber(3, n)).Item1);
            Assert.Equal(SPrnCmd.BLANK_NUMBER_LEN, sprn.blank_number.Length);
            // Each read advances the counter by one and only the last is kept: a first value of
            // 100 becomes 103 after three more reads.
            Assert.Equal(first + 3, long.Parse(sprn.blank_number));
        }

        [Fact]
        public void PrintTicket_PrintsTheTestTicketAndReceipt()
        {
            var sprn = Printer();
            // The ticket is printed in two copies and the receipt in one.
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginPrintTicket(ProgramResource("ticket"), 2, n)).Item1);
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginPrintTicket(ProgramResource("ticket_ipt"), 1, n)).Item1);
            // The receipt is printed last, so waiting for its text should leave both ticket copies
            // in the output too.
            string output = _fx.WaitForOutput("ТЕСТОВЫЙ ЧЕК ИПТ");
            // Split gives one more piece than there are matches, so subtracting one counts the
            // ticket title in the whole shared output.
            Assert.Equal(2, output.Split(new[] { "ТЕСТОВЫЙ БИЛЕТ" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("ТЕСТОВЫЙ ЧЕК ИПТ", output);
        }

        [Fact]
        public void PrintLog_PrintsLogTapeData()
        {
            var sprn = Printer();
            // Zero, ESC, 'l' is a prefix that IsLogData in frmMain accepts as log data.
            var data = new List<byte> { 0, SPrnCmd.SPRN_ESC, (byte)'l' };
            data.AddRange(Encoding.ASCII.GetBytes("LOG RECORD 42\n"));
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginPrintLog(data.ToArray(), 1, n)).Item1);
            Assert.Contains("LOG RECORD 42", _fx.WaitForOutput("LOG RECORD 42"));
        }

        [Fact]
        public void FindRfid_GivesTypeAndUid()
        {
            var sprn = Printer();
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(sprn.BeginFindRfid).Item1);
            Assert.Equal(RfidType.MIFARE_1K, sprn.rfid_type);
            // The UID is the four bytes MakeTag1K places in block 0, written as hex digits.
            Assert.Equal("11223344", sprn.rfid_uid);
        }

        [Fact]
        public void RfidRead_GivesTheSectorsBackToBack()
        {
            var sprn = Printer();
            // Sectors 0 through 4 inclusive, so five sectors come back in one array.
            var r = Op.Run(n => sprn.BeginRfidRead(RfidType.MIFARE_1K, 0, 4, n));
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, r.Item1);
            var data = Assert.IsType<byte[]>(r.Item2);
            Assert.Equal(5 * MifareMetrics.RFID_SECTOR_SIZE, data.Length);
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, data.Take(4));
            // Sector 4 starts with STX, where MakeTag1K put the text.
            Assert.Equal(MifareMetrics.RFID_USER_DATA_STX, data[4 * MifareMetrics.RFID_SECTOR_SIZE]);
        }

        [Fact]
        public void RfidReadData_GivesTheRecodedText()
        {
            var sprn = Printer();
            // The text comes back decoded from the CP866 bytes that MakeTag1K wrote between STX
            // and ETX.
            var r = Op.Run(sprn.BeginRfidReadData);
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, r.Item1);
            Assert.Equal(PrinterFixture.TAG_TEXT, r.Item2);
        }

        /// <summary>
        /// Returns only the status, as a probe of whether the key currently loaded opens the tag.
        /// </summary>
        private static byte ReadSector0(SPrn sprn)
        {
            return Op.Run(n => sprn.BeginRfidRead(RfidType.MIFARE_1K, 0, 0, n)).Item1;
        }

        [Fact]
        public void LoadRfidKey_AWrongKeyGivesTheAccessError()
        {
            var sprn = Printer();
            byte[] wrong = { 1, 2, 3, 4, 5, 6 };
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginLoadRfidKey(RfidKeyType.A, RfidKeyLocation.Transport, wrong, n)).Item1);
            // A wrong transport key A makes the read fail with ACCESS_ERROR.
            Assert.Equal(SPrnCmd.RFID_ST_ACCESS_ERROR, ReadSector0(sprn));
            // Loading the real transport key again restores access for later tests.
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginLoadRfidKey(RfidKeyType.A, RfidKeyLocation.Transport, PrinterFixture.TRANSPORT_KEY, n)).Item1);
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, ReadSector0(sprn));
        }

        [Fact]
        public void SetRfidKey_ChangesTheTagKey()
        {
            var sprn = Printer();
            byte[] special = { 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F };
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginSetRfidKey(RfidKeyType.A, RfidKeyLocation.Special, special, n)).Item1);
            // After the special key is set on the tag, the still-loaded transport key no longer
            // opens sector 0.
            Assert.Equal(SPrnCmd.RFID_ST_ACCESS_ERROR, ReadSector0(sprn));
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginLoadRfidKey(RfidKeyType.A, RfidKeyLocation.User, special, n)).Item1);
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, ReadSector0(sprn));

            // Passing null with Transport puts the transport key back on the tag, as the following
            // load and read show. Later tests on the same tag depend on this.
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginSetRfidKey(RfidKeyType.A, RfidKeyLocation.Transport, null, n)).Item1);
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginLoadRfidKey(RfidKeyType.A, RfidKeyLocation.Transport, PrinterFixture.TRANSPORT_KEY, n)).Item1);
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, ReadSector0(sprn));
        }

        [Fact]
        public void Settings_WrittenValuesAreReadBack()
        {
            var sprn = Printer();
            var written = new SPrnSettings();
            for (int i = 0; i < SPrnCmd.SPRN_NR_PARAMS; i++)
                written[i] = 50 + i;
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginWriteSettings(written, n)).Item1);
            var read = new SPrnSettings();
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginReadSettings(read, n)).Item1);
            for (int i = 0; i < SPrnCmd.SPRN_NR_PARAMS; i++)
                Assert.Equal(written[i], read[i]);
        }

        private static byte[] Picture(byte id, int w, int h, bool icon)
        {
            // A 24-byte header plus w / 8 * h pixel bytes; 16x8 gives 24 + 16 = 40 bytes.
            byte[] data = new byte[24 + w / 8 * h];
            if (icon)
                SPrn.WriteIconHeader(data, 0, w, h, id, "Z0123001.bmp");
            else
                SPrn.WriteGridHeader(data, 0, w, h, id, "HU" + id + ".bmp");
            for (int i = 24; i < data.Length; i++)
                data[i] = (byte)(i * 7 + id);
            return data;
        }

        [Fact]
        public void Grids_LoadListAndUpload()
        {
            var sprn = Printer();
            var grids = new SortedList<byte, byte[]> { { (byte)'1', Picture((byte)'1', 16, 8, false) }, { (byte)'A', Picture((byte)'A', 32, 16, false) } };
            var progress = new List<int>();
            var r = Op.Run(n => sprn.BeginLoadGrids(grids, (nr, total) => progress.Add(nr), n));
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, r.Item1);
            // The progress callback receives the index of each grid in key order: 0 for '1', then
            // 1 for 'A'.
            Assert.Equal(new[] { 0, 1 }, progress);

            r = Op.Run(sprn.BeginGridLst);
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, r.Item1);
            var lst = Assert.IsType<SortedList<byte, GridHeader>>(r.Item2);
            GridHeader gh = lst[(byte)'A'];
            // A 32x16 grid is listed with w 4 (32 / 8) and h 2, and with len 4 * 16 = 64 pixel
            // bytes.
            Assert.Equal(4, gh.w);
            Assert.Equal(2, gh.h);
            Assert.Equal("HU65.bmp", gh.name);
            Assert.Equal(4 * 16, gh.len);

            r = Op.Run(n => sprn.BeginGridUpload((byte)'A', n));
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, r.Item1);
            // The upload returns the same bytes that were loaded, header included.
            Assert.Equal(grids[(byte)'A'], r.Item2);
        }

        [Fact]
        public void Grids_EraseOneThenAll()
        {
            var sprn = Printer();
            var grids = new SortedList<byte, byte[]> { { (byte)'2', Picture((byte)'2', 16, 8, false) }, { (byte)'3', Picture((byte)'3', 16, 8, false) } };
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginLoadGrids(grids, null, n)).Item1);

            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginGridErase((byte)'2', n)).Item1);
            var lst = (SortedList<byte, GridHeader>)Op.Run(sprn.BeginGridLst).Item2;
            Assert.False(lst.ContainsKey((byte)'2'));
            Assert.True(lst.ContainsKey((byte)'3'));
            // An erased id is refused with GRID_ILLEGAL_ID.
            Assert.Equal(SPrnCmd.SPRN_STATUS_GRID_ILLEGAL_ID, Op.Run(n => sprn.BeginGridUpload((byte)'2', n)).Item1);

            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(sprn.BeginGridEraseAll).Item1);
            Assert.Empty((SortedList<byte, GridHeader>)Op.Run(sprn.BeginGridLst).Item2);
        }

        [Fact]
        public void Icons_LoadListUploadAndEraseAll()
        {
            var sprn = Printer();
            byte[] first = Picture((byte)'0', 16, 16, true);
            byte[] second = Picture((byte)'B', 8, 8, true);
            // The icons sit back to back in a larger zeroed buffer. The length passed is 56 + 32 =
            // 88 bytes: 24 + 2 * 16 for the first and 24 + 1 * 8 for the second.
            byte[] buf = new byte[4096];
            first.CopyTo(buf, 0);
            second.CopyTo(buf, first.Length);
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginLoadIcons(buf, (uint)(first.Length + second.Length), n)).Item1);

            var r = Op.Run(sprn.BeginIconLst);
            var lst = Assert.IsType<SortedList<byte, IconHeader>>(r.Item2);
            // Keys come back in sorted order, '0' before 'B'.
            Assert.Equal(new byte[] { (byte)'0', (byte)'B' }, lst.Keys);
            Assert.Equal(2, lst[(byte)'0'].w);
            Assert.Equal(2, lst[(byte)'0'].h);

            r = Op.Run(n => sprn.BeginIconUpload((byte)'B', n));
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, r.Item1);
            Assert.Equal(second, r.Item2);

            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(sprn.BeginIconEraseAll).Item1);
            Assert.Empty((SortedList<byte, IconHeader>)Op.Run(sprn.BeginIconLst).Item2);
        }

        [Fact]
        public void FlashUpdate_CodeUpdateReportsItsVersion()
        {
            string path = Path.Combine(_fx.dir, "code.bin");
            byte[] code = new byte[1000];
            // A 1000-byte image with a four-byte field at 428 and its CRC stored at 432. The bytes
            // 05 23 01 come back as version 0x012305.
            new byte[] { 0x05, 0x23, 0x01, (byte)'U' }.CopyTo(code, 428);
            code[500] = 0x5A;
            // Crc32ForFlash is private static and runs over the image while the CRC bytes are
            // still zero.
            uint crc = (uint)typeof(STM32Bootloader).GetMethod("Crc32ForFlash", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { code });
            BitConverter.GetBytes(crc).CopyTo(code, 432);
            uint version;
            // A body that no longer matches its stored checksum is refused.
            code[500] ^= 1;
            File.WriteAllBytes(path, code);
            Assert.False(STM32Bootloader.IsValidCodeUpdate(path, out version));
            code[500] ^= 1;
            File.WriteAllBytes(path, code);
            Assert.True(STM32Bootloader.IsValidCodeUpdate(path, out version));

            var sprn = Printer();
            var blocks = new List<int>();
            int total = 0;
            // The callback receives the block number and the total; this 1000-byte file is sent as
            // 4 blocks, ending with block 3.
            var r = Op.Run(n => sprn.BeginFlashUpdate(path, true, 0, (nr, t, msg) => { blocks.Add(nr); total = t; }, n));
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, r.Item1);
            Assert.Equal(4, total);
            Assert.Contains(3, blocks);

            // A fresh FindSPrn on the named port reads the new version. It must equal both the
            // value in the image and the version that IsValidCodeUpdate reported.
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginFindSPrn(PrinterFixture.PORT, n)).Item1);
            Assert.Equal(0x012305u, sprn.sprn_version_bcd);
            Assert.Equal(version, sprn.sprn_version_bcd);
        }

        [Fact]
        public void FlashUpdate_SendsAFontFile()
        {
            string path = Path.Combine(_fx.dir, "font.bin");
            byte[] font = new byte[600];
            // The number prefix at offset 0 and "0001" at offset 10 are enough for
            // IsValidFontUpdate to accept the file.
            SPrnCmd.SPRN_NUMBER_PREFIX.CopyTo(font, 0);
            Encoding.ASCII.GetBytes("0001").CopyTo(font, 10);
            File.WriteAllBytes(path, font);
            Assert.True(STM32Bootloader.IsValidFontUpdate(path));

            var sprn = Printer();
            Assert.Equal(SPrnCmd.SPRN_STATUS_OK, Op.Run(n => sprn.BeginFlashUpdate(path, false, 0, null, n)).Item1);
            Assert.Contains("UPDATE FONT 600", _fx.WaitForOutput("UPDATE FONT 600"));
        }

        [Fact]
        public void Begin_ThrowsWhileBusyOrWithoutPort()
        {
            // An SPrn without a port refuses to begin an operation.
            Assert.Throws<InvalidOperationException>(() => new SPrn(null).BeginGetStatus(null));

            // On a stand-in that does not answer the operation lasts the reply timeout.
            Process silent = _fx.Start("ttyUSB9", null, new StringBuilder());
            try
            {
                // SIGSTOP freezes the process with the port still open, so requests get no reply.
                Process.Start("kill", "-STOP " + silent.Id).WaitForExit();
                var sprn = new SPrn(null) { dev_name = "ttyUSB9" };
                var done = new System.Threading.ManualResetEventSlim();
                // All 16 sectors are requested, and SPrn stays busy until the reply timeout ends
                // the read.
                sprn.BeginRfidRead(RfidType.MIFARE_1K, 0, 15, (st, p) => done.Set());
                Assert.True(sprn.busy);
                Assert.Throws<InvalidOperationException>(() => sprn.BeginGetStatus(null));
                Assert.True(done.Wait(30000));
                Assert.False(sprn.busy);
            }
            finally
            {
                // Stop sends SIGCONT before SIGTERM, since a stopped process does not act on
                // SIGTERM until it is continued.
                PrinterFixture.Stop(silent);
            }
        }

        [Fact]
        public void Exchange_APortWhereNothingAnswersTimesOut()
        {
            var output = new StringBuilder();
            Process silent = _fx.Start("ttyUSB9", null, output);
            try
            {
                Process.Start("kill", "-STOP " + silent.Id).WaitForExit();
                var sprn = new SPrn(null) { dev_name = "ttyUSB9" };
                Assert.Equal(SPrnCmd.SPRN_STATUS_TIMEOUT, Op.Run(sprn.BeginGetStatus).Item1);
                Assert.Equal(SPrnCmd.SPRN_STATUS_IO_ERROR, Op.Run(n => new SPrn("ttyUSB8").BeginGetStatus(n)).Item1);
            }
            finally
            {
                PrinterFixture.Stop(silent);
            }
        }
    }
}
