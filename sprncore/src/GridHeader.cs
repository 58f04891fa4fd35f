/*
 * Reads a fixed-size grid header from a byte buffer and converts between grid numbers, their
 * one-character IDs and numbered file names. The header is a length byte that must equal 24, then
 * width, height and ID bytes, a zero-padded 16-byte name and a 4-byte length: 1+1+1+1+16+4 = 24.
 */
using System;
using System.Text;
using System.IO;

namespace sprncore
{
    public class GridHeader
    {
        public const int GRID_HEADER_LEN = 24;
        public const int MAX_GRID_NAME_LEN = 16;
        public const int MAX_GRIDS = 35;
        public const byte EMPTY_GRID_ID = 0x38;

        public static bool IsIdValid(byte id)
        {
            return ((id >= '0' && id <= '9') || (id >= 'A' && id <= 'Z'));
        }

        /// <summary>
        /// Valid numbers run from 1 to 36 but skip 9, because NrToId(9) would equal EMPTY_GRID_ID.
        /// That leaves 35 numbers, matching MAX_GRIDS.
        /// </summary>
        public static bool IsNrValid(int nr)
        {
            return (nr > 0 && nr <= 36 && nr != 9);
        }

        /// <summary>
        /// Accepts "HU" plus digits in a name shorter than 5 characters, e.g. "HU12" gives 12. It
        /// also accepts an 8-character "L" name laid out as a two-digit number, a two-digit year
        /// and a three-digit day. Any other name gives -1, and the result is not checked with
        /// IsNrValid.
        /// </summary>
        public static int NrFromName(string path)
        {
            int nr = -1;

            string name = Path.GetFileNameWithoutExtension(path);

            if (name.Length < 5 && name.StartsWith("HU"))
            {
                if (!int.TryParse(name.Substring(2), System.Globalization.NumberStyles.None, null, out nr))
                {
                    nr = -1;
                }
            }
            else if (name.Length == 8 && name.StartsWith("L"))
            {
                int year = 0, day = 0;

                if (int.TryParse(name.Substring(1, 2), System.Globalization.NumberStyles.None, null, out nr) &&
                    int.TryParse(name.Substring(3, 2), System.Globalization.NumberStyles.None, null, out year) &&
                    int.TryParse(name.Substring(5, 3), System.Globalization.NumberStyles.None, null, out day))
                {
                    year += 2000;

                    // A year after the current one is rejected. The day may be 0..364, or 0..365
                    // in a leap year.
                    if (year > DateTime.Today.Year)
                    {
                        nr = -1;
                    }
                    else if (DateTime.IsLeapYear(year))
                    {
                        if (day > 365)
                        {
                            nr = -1;
                        }
                    }
                    else if (day > 364)
                    {
                        nr = -1;
                    }
                }
                else
                {
                    nr = -1;
                }
            }

            return nr;
        }

        /// <summary>
        /// Numbers 1..10 map to '0'..'9' (+47) and 11..36 map to 'A'..'Z' (+54), e.g. 11 gives 'A'.
        /// An invalid number gives 0.
        /// </summary>
        public static byte NrToId(int nr)
        {
            byte id = 0;

            if (IsNrValid(nr))
            {
                id = (byte)(nr + (nr < 11 ? 47 : 54));
            }

            return id;
        }

        /// <summary>
        /// The inverse of NrToId: '0' gives 1 and 'Z' gives 36. Bytes outside the digits and
        /// capital letters give 0.
        /// </summary>
        public static int IdToNr(byte id)
        {
            int nr = 0;

            if (IsIdValid(id))
            {
                nr = id - (id < 64 ? 47 : 54);
            }

            return nr;
        }

        public GridHeader(byte[] data, int offs)
        {
            Parse(data, offs);
        }

        private void Parse(byte[] data, int offs)
        {
            if (data[offs++] != GRID_HEADER_LEN)
            {
                throw new Exception("Неверный формат заголовка разметки.");
            }

            _w = data[offs++];
            _h = data[offs++];
            _id = data[offs++];
            StringBuilder sb = new StringBuilder(MAX_GRID_NAME_LEN);
            for (int i = 0; i < MAX_GRID_NAME_LEN; i++)
            {
                // Each byte becomes the char with the same code, and the name stops at the first
                // zero byte.
                char ch = (char)data[offs + i];
                if (ch == 0)
                {
                    break;
                }
                sb.Append(ch);
            }
            _name = sb.ToString();
            // The full 16 name bytes are skipped even if the name ended early, so the length is
            // always read from offs+20 of the header.
            offs += MAX_GRID_NAME_LEN;
            // The int is read in the machine's byte order.
            _len = BitConverter.ToInt32(data, offs);
        }

        private int _w;
        public int w
        {
            get { return _w; }
        }

        private int _h;
        public int h
        {
            get { return _h; }
        }

        private byte _id;
        public byte id
        {
            get { return _id; }
        }

        private string _name;
        public string name
        {
            get { return _name; }
        }

        private int _len;
        public int len
        {
            get { return _len; }
        }

        /// <summary>
        /// Gives text such as "0x41: NAME 16x8".
        /// </summary>
        public override string ToString()
        {
            return string.Format("0x{0:X2}: {1} {2}x{3}", _id, _name ?? "null", _w, _h);
        }
    }
}
