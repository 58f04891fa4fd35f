/*
 * Reads a fixed-size icon header from a byte buffer and converts between icon numbers 1..36, their
 * one-character IDs '0'..'9','A'..'Z', and numbered file names. The header is a length byte equal
 * to 24, then width, height and ID bytes, a zero-padded 16-byte name and a 4-byte length, giving
 * 1+1+1+1+16+4 = 24.
 */
using System;
using System.Text;
using System.IO;

namespace sprncore
{
    public class IconHeader
    {
        public const int ICON_HEADER_LEN = 24;
        public const int MAX_ICON_NAME_LEN = 16;
        public const int MAX_ICONS = 36;
        public const int MIN_ICON_WIDTH = 1;
        public const int MAX_ICON_WIDTH = 16;
        public const int MIN_ICON_HEIGHT = 1;
        public const int MAX_ICON_HEIGHT = 16;

        public static bool IsIdValid(byte id)
        {
            return ((id >= '0' && id <= '9') || (id >= 'A' && id <= 'Z'));
        }

        /// <summary>
        /// Unlike grid numbers, every number from 1 to MAX_ICONS is valid, including 9.
        /// </summary>
        public static bool IsNrValid(int nr)
        {
            return (nr > 0 && nr <= MAX_ICONS);
        }

        /// <summary>
        /// Accepts only an 8-character name starting with "Z", laid out as a two-digit number, a
        /// two-digit year and a three-digit day. A non-numeric field, a year after the current one,
        /// a day above 364 (365 in a leap year) or any other name gives -1. The result is not
        /// checked with IsNrValid.
        /// </summary>
        public static int NrFromName(string path)
        {
            int nr = -1;

            string name = Path.GetFileNameWithoutExtension(path);

            if (name.Length == 8 && name.StartsWith("Z"))
            {
                int year = 0, day = 0;

                if (int.TryParse(name.Substring(1, 2), System.Globalization.NumberStyles.None, null, out nr) &&
                    int.TryParse(name.Substring(3, 2), System.Globalization.NumberStyles.None, null, out year) &&
                    int.TryParse(name.Substring(5, 3), System.Globalization.NumberStyles.None, null, out day))
                {
                    year += 2000;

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

        public static byte NrToId(int nr)
        {
            byte id = 0;

            if (IsNrValid(nr))
            {
                // Numbers 1..10 become '0'..'9' (+47) and 11..36 become 'A'..'Z' (+54), e.g. 36
                // gives 'Z'.
                id = (byte)(nr + (nr < 11 ? 47 : 54));
            }

            return id;
        }

        public static int IdToNr(byte id)
        {
            int nr = 0;

            if (IsIdValid(id))
            {
                // 'A' (65) gives 65 - 54 = 11, and '9' (57) gives 57 - 47 = 10.
                nr = id - (id < 64 ? 47 : 54);
            }

            return nr;
        }

        public IconHeader(byte[] data, int offs)
        {
            Parse(data, offs);
        }

        /// <summary>
        /// Only the first byte is checked against ICON_HEADER_LEN. The width and height are stored
        /// without being checked against the MIN/MAX icon limits.
        /// </summary>
        private void Parse(byte[] data, int offs)
        {
            if (data[offs++] != ICON_HEADER_LEN)
            {
                throw new Exception("Неверный формат заголовка пиктограммы.");
            }

            _w = data[offs++];
            _h = data[offs++];
            _id = data[offs++];
            StringBuilder sb = new StringBuilder(MAX_ICON_NAME_LEN);
            for (int i = 0; i < MAX_ICON_NAME_LEN; i++)
            {
                // Each byte becomes the char with the same code, and the name ends at the first
                // zero.
                char ch = (char)data[offs + i];
                if (ch == 0)
                {
                    break;
                }
                sb.Append(ch);
            }
            _name = sb.ToString();
            offs += MAX_ICON_NAME_LEN;
            // The length is read at offs+20 of the header, in the machine's byte order.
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

        public override string ToString()
        {
            return string.Format("0x{0:X2}: {1} {2}x{3}", _id, _name ?? "null", _w, _h);
        }
    }
}
