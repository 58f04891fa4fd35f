/*
 * Parses one device description record from a byte buffer read on a COM port and exposes the
 * device's type, name and named parameters. The record is text of the form
 * TYPE=NAME;KEY=VALUE;...;KEY=VALUE followed by an ETX byte. The constructor runs Parse over the
 * given range and then stores the port name. Parse is a byte-by-byte state machine that sets the
 * type and name, fills the sorted parameter list, and after the ETX derives the packed BCD version
 * from the VERSION parameter. The version and manufacturer properties and the string indexer all
 * read that list and return null for a missing key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace sprncore
{
    public class DeviceInfo : IEnumerable
    {
        private DeviceType _type;
        private const string DT_XPRN = "PRINTER";
        private const string DT_RFID = "RFID";
        private const string DT_POS = "PAYMENT";
        private const string DT_SCANNER = "BARCODE";

        public DeviceType type { get { return _type; } }

        /// <summary>
        /// Matches the trimmed type token exactly and case-sensitively against the four constants.
        /// Any other text gives Unknown, which Parse turns into an exception.
        /// </summary>
        private DeviceType GetDeviceType(string str)
        {
            DeviceType dtype = DeviceType.Unknown;

            if (str == DT_XPRN)
            {
                dtype = DeviceType.XPrn;
            }
            else if (str == DT_RFID)
            {
                dtype = DeviceType.RFID;
            }
            else if (str == DT_POS)
            {
                dtype = DeviceType.POS;
            }
            else if (str == DT_SCANNER)
            {
                dtype = DeviceType.Scanner;
            }

            return dtype;
        }

        private string _vcom_name;
        /// <summary>
        /// Имя СОМ-порта, на котором получено описание устройства
        /// </summary>
        public string vcom_name { get { return _vcom_name; } }

        private string _name;
        /// <summary>
        /// Имя устройства
        /// </summary>
        public string name { get { return _name; } }

        /// <summary>
        /// Parameter names and values from the record, kept in sorted key order. Parse rejects a
        /// repeated name, so the keys are unique.
        /// </summary>
        private SortedList<string, string> _params = new SortedList<string, string>();
        public const string KEY_VERSION = "VERSION";
        public string version
        {
            get
            {
                if (!_params.ContainsKey(KEY_VERSION)) return null;
                return _params[KEY_VERSION];
            }
        }

        /// <summary>
        /// Stays zero unless the record has a VERSION parameter; VersionToBcd also gives zero for a
        /// malformed one.
        /// </summary>
        private UInt32 _bcd_version;
        public UInt32 bcd_version { get { return _bcd_version; } }

        /// <summary>
        /// Packs a dotted three-part version into three bytes, one per part, each holding the
        /// part's last two decimal digits as BCD nibbles. For example "12.34.5" gives 0x123405, and
        /// a part of 123 keeps only 0x23. A part count other than three, an empty part, or a part
        /// with a sign or a space (NumberStyles.None) makes the result 0.
        /// </summary>
        private UInt32 VersionToBcd(string ver)
        {
            UInt32 bcd = 0;

            string[] split = ver.Split(new char[] { '.' });
            if (split.Length == 3)
            {
                for (int i = 0; i < 3; i++)
                {
                    // Shifting before the OR puts the first part in the highest of the three
                    // bytes.
                    bcd <<= 8;
                    UInt32 v = 0;
                    if (UInt32.TryParse(split[i], System.Globalization.NumberStyles.None, null, out v))
                    {
                        bcd |= (v / 10 % 10) << 4
                             | (v % 10);
                    }
                    else
                    {
                        bcd = 0;
                        break;
                    }
                }
            }

            return bcd;
        }

        /// <summary>
        /// Reverses VersionToBcd by printing each of the low three bytes in hex, so 0x123405
        /// becomes "12.34.5". The top byte is ignored, and a part such as "01" comes back as "1".
        /// </summary>
        public static string BcdToVersion(UInt32 bcd)
        {
            return string.Format("{0:x}.{1:x}.{2:x}", (bcd >> 16) & 0xff, (bcd >> 8) & 0xff, bcd & 0xff);
        }

        public const string KEY_MANUFACTURER = "MANUFACTURER";
        public string manufacturer
        {
            get
            {
                if (!_params.ContainsKey(KEY_MANUFACTURER)) return null;
                return _params[KEY_MANUFACTURER];
            }
        }

        public string this[string name]
        {
            get
            {
                if (!_params.ContainsKey(name)) return null;
                return _params[name];
            }
        }

        /// <summary>
        /// Yields each parameter as a KeyValuePair&lt;string, string&gt; in sorted key order.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (KeyValuePair<string, string> pair in _params)
            {
                yield return pair;
            }
        }

        /// <summary>
        /// Malformed data makes Parse throw. On success, end is the buffer index just past the
        /// record's ETX, where a following record would start.
        /// </summary>
        public DeviceInfo(string vcom_name, byte[] data, UInt32 start, UInt32 len, out UInt32 end)
        {
            Parse(data, start, len, out end);
            _vcom_name = vcom_name;
        }

        public const byte DEVINFO_ETX = 0x03;
        private const byte DEVINFO_EQ = (byte)'=';
        private const byte DEVINFO_DELIM = (byte)';';
        private enum ParseState
        {
            DevType = 0,
            DevName = 1,
            ParamName = 2,
            ParamVal = 3,
            End = 4
        }
        /// <summary>
        /// Scans data[start .. start+len) once. pos is counted from start, and tokpos marks where
        /// the current token began; each delimiter cuts the text in between, trims it and moves
        /// tokpos past the delimiter. Example: "PRINTER=ABC;VERSION=1.2.3" plus ETX gives XPrn,
        /// name "ABC", VERSION "1.2.3" and end = start + 26. Running out of len before the ETX
        /// throws, and so does an empty token.
        /// </summary>
        private void Parse(byte[] data, UInt32 start, UInt32 len, out UInt32 end)
        {
            if (data == null)
            {
                throw new ArgumentNullException();
            }

            // A range past the array end would make the loop read outside the buffer, so it is
            // rejected before any byte is read.
            if (len == 0 || (start + len) > data.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            end = start;

            ParseState state = ParseState.DevType;
            string attr = null;
            string val = null;
            UInt32 pos = 0;
            UInt32 tokpos = 0;

            while (pos < len && state != ParseState.End)
            {
                byte b = data[start + pos];
                switch (state)
                {
                case ParseState.DevType:
                    if (b == DEVINFO_EQ)
                    {
                        if (pos > tokpos)
                        {
                            // Tokens are decoded with the platform's default encoding, so the
                            // result for non-ASCII bytes depends on the machine.
                            string valstr = Encoding.Default.GetString(data, (int)(start + tokpos), (int)(pos - tokpos)).Trim();
                            _type = GetDeviceType(valstr);
                            if (_type == DeviceType.Unknown)
                            {
                                throw new Exception(string.Format("Неизвестный тип устройства: '{0}'.", valstr));
                            }
                            tokpos = pos + 1;
                            state = ParseState.DevName;
                        }
                        else
                        {
                            throw new Exception("Тип устройства нулевой длины.");
                        }
                    }
                    else if (b <= 0x20)
                    {
                        // Spaces and control bytes are not allowed anywhere in the type token.
                        throw new Exception(string.Format("Недопустимый символ 0x{0:X2} ", b) + string.Format("по смещению {0} в типе устройства.", start + pos));
                    }
                    break;
                case ParseState.DevName:
                    // An ETX right after the name ends a record that has no parameters; a ';'
                    // moves on to parameter names.
                    if (b == DEVINFO_ETX || b == DEVINFO_DELIM)
                    {
                        if (pos > tokpos)
                        {
                            _name = Encoding.Default.GetString(data, (int)(start + tokpos), (int)(pos - tokpos)).Trim();
                            if (b == DEVINFO_ETX)
                            {
                                state = ParseState.End;
                            }
                            else
                            {
                                tokpos = pos + 1;
                                state = ParseState.ParamName;
                            }
                        }
                        else
                        {
                            throw new Exception("Имя устройства нулевой длины.");
                        }
                    }
                    else if (b <= 0x20)
                    {
                        // The ETX test above runs first, so ETX still ends the name even though it
                        // is below 0x20.
                        throw new Exception(string.Format("Недопустимый символ 0x{0:X2} ", b) + string.Format("по смещению {0} в имени устройства.", start + pos));
                    }
                    break;
                case ParseState.ParamName:
                    if (b == DEVINFO_EQ)
                    {
                        if (pos > tokpos)
                        {
                            attr = Encoding.Default.GetString(data, (int)(start + tokpos), (int)(pos - tokpos)).Trim();
                            // A repeated name would make _params.Add fail later, so it is reported
                            // here with its name.
                            if (_params.ContainsKey(attr))
                            {
                                throw new Exception(string.Format("Повторное указание параметра {0}.", attr));
                            }
                            tokpos = pos + 1;
                            state = ParseState.ParamVal;
                        }
                        else
                        {
                            throw new Exception("Имя параметра устройства нулевой длины.");
                        }
                    }
                    else if (b <= 0x20)
                    {
                        // ETX falls in this range, so a ';' directly before the ETX throws here
                        // instead of ending the record.
                        throw new Exception(string.Format("Недопустимый символ 0x{0:X2} ", b) + string.Format("по смещению {0} в имени параметра устройства.", start + pos));
                    }
                    break;
                case ParseState.ParamVal:
                    if (b == DEVINFO_ETX || b == DEVINFO_DELIM)
                    {
                        if (pos > tokpos)
                        {
                            val = Encoding.Default.GetString(data, (int)(start + tokpos), (int)(pos - tokpos)).Trim();
                            _params.Add(attr, val);
                            if (b == DEVINFO_ETX)
                            {
                                state = ParseState.End;
                            }
                            else
                            {
                                tokpos = pos + 1;
                                state = ParseState.ParamName;
                            }
                        }
                        else
                        {
                            throw new Exception("Значение параметра устройства нулевой длины.");
                        }
                    }
                    else if (b < 0x20)
                    {
                        // Values, unlike names, may contain spaces, because only bytes below 0x20
                        // are rejected.
                        throw new Exception(string.Format("Недопустимый символ 0x{0:X2} ", b) + string.Format("по смещению {0} в значении параметра устройства.", start + pos));
                    }
                    break;
                }
                // pos also advances past the ETX, so end below points just after it.
                pos++;
            }

            if (state == ParseState.End)
            {
                end = start + pos;
                // The version is converted only after all parameters are read, because VERSION may
                // come anywhere in the list.
                string ver = version;
                if (ver != null)
                {
                    _bcd_version = VersionToBcd(ver);
                }
            }
            else
            {
                throw new Exception("Нарушение структуры информации об устройстве.");
            }
        }
    }
}
