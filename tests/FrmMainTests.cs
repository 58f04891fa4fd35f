/*
 * Calls frmMain's private picture and data methods by reflection on a real form. The grid test
 * writes a 1-bit BMP and loads it with ReadGridBmp, which fills the private _grid_bmp buffer. It
 * then packs that buffer with CompressGrid and checks that DecompressGrid gives back every pixel.
 * The other test checks which byte arrays IsLogData treats as log data.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using sprntool;
using Xunit;

namespace sprn.Tests
{
    /// <summary>
    /// frmMain's own picture and data-file rules, on a real frmMain (needs a display: Xvfb).
    /// </summary>
    public class FrmMainTests
    {
        /// <summary>
        /// A missing name gives a null MethodInfo and a NullReferenceException; exceptions thrown
        /// inside the method arrive wrapped in TargetInvocationException.
        /// </summary>
        private static object Call(frmMain form, string name, params object[] args)
        {
            return typeof(frmMain).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        [Fact]
        public void GridPicture_PackedAndUnpacked_GivesThePixelsBack()
        {
            string path = Path.Combine(Path.GetTempPath(), "HU1-" + Guid.NewGuid().ToString("N") + ".bmp");
            // A width of 64 makes 8 bytes per row, so the raw pixels take 8 * 24 = 192 bytes.
            const int w = 64, h = 24;
            using (var bmp = new Bitmap(w, h, PixelFormat.Format1bppIndexed))
            {
                BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, bmp.PixelFormat);
                var rnd = new Random(7);
                // The row is sized by Stride, which pads to a multiple of 4; for 8 bytes that is
                // also 8.
                byte[] row = new byte[bd.Stride];
                for (int y = 0; y < h; y++)
                {
                    // Runs, repeated rows, ESC bytes and noise, so that every code of CompressGrid is used.
                    // The repeated rows end in a byte that differs from the run before it.
                    if (y < 8)
                        for (int i = 0; i < row.Length; i++) row[i] = (byte)(i < 6 ? 0x00 : i < 7 ? 0x1B : 0x55);
                    else
                        rnd.NextBytes(row);
                    // Row y starts Stride bytes further on for each row. ToInt64 keeps the address
                    // arithmetic from overflowing on 64-bit pointers.
                    Marshal.Copy(row, 0, (IntPtr)(bd.Scan0.ToInt64() + y * bd.Stride), row.Length);
                }
                bmp.UnlockBits(bd);
                bmp.Save(path, ImageFormat.Bmp);
            }
            try
            {
                using (var form = new frmMain())
                using (var original = new Bitmap(path))
                {
                    Assert.True((bool)Call(form, "ReadGridBmp", path, (byte)'0'));
                    var grid = (byte[])typeof(frmMain).GetField("_grid_bmp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    var packed = (byte[])Call(form, "CompressGrid", grid);
                    // The packed form must be smaller than a 24-byte header plus raw pixels: 24 +
                    // 192 = 216 bytes.
                    Assert.True(packed.Length < 24 + w / 8 * h);
                    // The eight equal rows are stored once, then repeated 7 times (ESC 'L' 7).
                    Assert.Contains("1B-4C-07", BitConverter.ToString(packed));
                    using (var unpacked = (Bitmap)Call(form, "DecompressGrid", packed))
                    {
                        Assert.Equal(original.Size, unpacked.Size);
                        for (int y = 0; y < h; y++)
                            for (int x = 0; x < w; x++)
                                Assert.Equal(original.GetPixel(x, y).ToArgb(), unpacked.GetPixel(x, y).ToArgb());
                    }
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void IsLogData_TellsLogTapeFromTicketData()
        {
            using (var form = new frmMain())
            {
                // A leading run of zeros before ESC 'l' still counts as log data, and so does ESC
                // '`' at the start. ESC 'l' after a text byte, ESC followed by another letter, and
                // an empty array do not count.
                Assert.True((bool)Call(form, "IsLogData", new byte[] { 0, 0, 27, (byte)'l', 65 }));
                Assert.True((bool)Call(form, "IsLogData", new byte[] { 27, (byte)'`', 65 }));
                Assert.False((bool)Call(form, "IsLogData", new byte[] { 65, 27, (byte)'l' }));
                Assert.False((bool)Call(form, "IsLogData", new byte[] { 27, (byte)'x' }));
                Assert.False((bool)Call(form, "IsLogData", new byte[0]));
            }
        }
    }
}
