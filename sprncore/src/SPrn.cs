/*
 * Drives the ticket printer over a serial port. Each public Begin... method wraps its work in an
 * Operation lambda and hands it to BeginOp, which claims the busy flag, opens the port, runs the
 * lambda on a background thread and reports through EndOpNotify. The lambdas build requests and
 * check replies through Exchange, which frames, sends and reads back one request; Command is
 * Exchange that passes the raw reply on as param. Results that outlive one operation (factory
 * number, blank number, tag type and UID, firmware version) stay in fields read through
 * properties. All operations share one port handle and those fields, so only one may run at a
 * time, and a Begin call while busy throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace sprncore {
    /*  Обмен с БПУ (framing):

        Request: STX, cmd, len (4 bytes, little-endian), data [len], ETX, crc
        Reply:   STX, status, len (4 bytes, little-endian), data [len], ETX, crc
        crc = STM32Bootloader.Crc (XOR) of every byte after STX up to and including ETX.
        A reply whose ETX or crc is wrong gives SPRN_STATUS_BAD_FMT; no reply in time gives
        SPRN_STATUS_TIMEOUT; a failed port call gives SPRN_STATUS_IO_ERROR.

        cmd                   request data                          reply data (status OK)
        SPRN_ID               -                                     device description ended by ETX
                                                                    (PRINTER=name;VERSION=x.y.z;...)
        SPRN_RST              -                                     factory number, 14 bytes
        SPRN_STATUS           -                                     - (the status is the printer's state)
        SPRN_BLANK_NUMBER     -                                     blank number, 13 ASCII digits
        SPRN_FORM_FEED        ticket print data ended by FORM_FEED  -
        SPRN_LOG              log-tape data (ESC 'l' / ESC '`')     -
        SPRN_RD_PARAMS        -                                     SPRN_NR_PARAMS values, 2 bytes LE each
        SPRN_WR_PARAM         index, value (2 bytes LE)             -
        SPRN_RFID_FIND        -                                     tag type (RfidType), UID bytes
        SPRN_RFID_SET_KEY     key type, key location [, 6 bytes]    -   (6 bytes for Special only)
        SPRN_RFID_LOAD_KEY    key type, key location, 6 bytes       -
        SPRN_RFID_READ        tag type, sector                      the sector's bytes
        SPRN_GRID_LOAD        24-byte header, compressed rows       -
        SPRN_GRID_UPLOAD_LST  -                                     24-byte headers back to back
        SPRN_GRID_UPLOAD      grid id                               header and data as loaded
        SPRN_GRID_ERASE       grid id                               -
        SPRN_GRID_ERASE_ALL   -                                     -
        SPRN_ICON_LOAD        icons back to back (header, rows)     -
        SPRN_ICON_LST         -                                     24-byte headers back to back
        SPRN_ICON_UPLOAD      icon id                               header and rows as loaded
        SPRN_ICON_ERASE_ALL   -                                     -
        SPRN_UPDATE_BEGIN     1 code / 0 font, type (4 bytes LE),   -
                              total length (4 bytes LE)
        SPRN_UPDATE_DATA      block number (2 bytes LE), up to      -
                              MAX_DATA_BLOCK_LEN bytes
        SPRN_UPDATE_END       -                                     -
        SPRN_UPDATE_CANCEL    -                                     -

        Key type: (byte) RfidKeyType (A = 0, B = 1); key location: (byte) RfidKeyLocation
        (Transport = 0, User = 1, Special = 2). Multi-byte numbers are little-endian.
    */
    /// <summary>
    /// The printer driver. Each Begin... call runs one operation on a worker thread over the
    /// serial port named by dev_name and ends with EndOpNotify (status, param), called on that
    /// thread after busy is cleared and status is set.
    /// </summary>
    public class SPrn {
        #region Delegates

        /// <summary>
        /// Called on the worker thread, not the caller's, so a UI caller has to marshal back
        /// itself. busy is already false here, so a new operation can be started from inside the
        /// handler.
        /// </summary>
        public delegate void EndOpNotify (byte status, object param);
        /// <summary>
        /// Also called on the worker thread, once after each grid the printer accepts.
        /// </summary>
        public delegate void GridLoadNotify (int grid_nr, int grids_total);
        /// <summary>
        /// block_nr counts from 0; message is non-null only when a stage begins and null for plain
        /// progress.
        /// </summary>
        public delegate void UpdateNotify (int block_nr, int blocks_total, string message);

        /// <summary>
        /// The body of one operation: returns the printer status or one of the driver's own
        /// SPRN_STATUS_* codes, and sets param to what end_notify receives.
        /// </summary>
        private delegate byte Operation (out object param);

        #endregion //Delegates

        #region Constants

        private const int  BAUD_RATE      = 115200;
        /// <summary>
        /// Used both for writing the request and for reading the reply.
        /// </summary>
        private const uint REPLY_TIMEOUT  = 3000;     //ms
        /// <summary>
        /// Kept short so that scanning all host ports does not wait REPLY_TIMEOUT on each silent
        /// one.
        /// </summary>
        private const uint FIND_TIMEOUT   = 500;      //ms, per port while searching
        /// <summary>
        /// Bounds the buffer allocated from the 4-byte length read off the port, so a garbled
        /// length gives SPRN_STATUS_BAD_FMT instead of a huge allocation.
        /// </summary>
        private const int  MAX_REPLY_LEN  = 1024 * 1024;
        /// <summary>
        /// A request of n data bytes takes n + 8 bytes on the wire; an empty one takes 8.
        /// </summary>
        private const int  FRAME_OVERHEAD = 8;        //STX, cmd, len (4), ETX, crc

        #endregion //Constants

        #region Fields

        /// <summary>
        /// Guards only the check-and-set of _busy in BeginOp.
        /// </summary>
        private readonly object _lock = new object ();
        /// <summary>
        /// Volatile because the worker thread clears it while other threads read busy.
        /// </summary>
        private volatile bool   _busy;
        /// <summary>
        /// One handle for all operations; Open sets it and Close puts it back to
        /// INVALID_SERIAL_HANDLE, and the busy rule keeps two operations from using it at once.
        /// </summary>
        private int             _port = SerialPort2.INVALID_SERIAL_HANDLE;
        private string          _dev_name;
        /// <summary>
        /// Status of the last finished operation, written just before _busy is cleared.
        /// </summary>
        private byte            _status;
        private string          _sprn_number;
        private string          _blank_number;
        private byte            _rfid_type;
        private string          _rfid_uid;
        /// <summary>
        /// Filled by FindSPrn from the bcd_version of the printer it finds.
        /// </summary>
        private uint            _sprn_version_bcd;

        #endregion //Fields

        #region Properties

        /// <summary>
        /// BeginOp reads this once when an operation starts, so a change while busy only affects
        /// the next operation.
        /// </summary>
        public string dev_name { get { return _dev_name; } set { _dev_name = value; } }
        public bool   busy { get { return _busy; } }
        public byte   status { get { return _status; } }
        public string sprn_number { get { return _sprn_number; } }
        public string blank_number { get { return _blank_number; } }
        public byte   rfid_type { get { return _rfid_type; } }
        public string rfid_uid { get { return _rfid_uid; } }
        /// <summary>
        /// Read by Open on every operation, choosing RTS/CTS flow control or none.
        /// </summary>
        public bool   rts_cts { get; set; }
        public uint   sprn_version_bcd { get { return _sprn_version_bcd; } }

        #endregion //Properties

        #region Constructor

        public SPrn (string dev_name) {
            _dev_name = dev_name;
        }

        #endregion //Constructor

        #region Operations

        /// <summary>
        /// Needs no configured port: dev_name here is a separate argument, null meaning every port
        /// of the host. On success param is the DeviceInfo found.
        /// </summary>
        public void BeginFindSPrn (string dev_name, EndOpNotify end_notify) {
            BeginOp (false, (out object param) => FindSPrn (dev_name, out param), end_notify);
        }

        /// <summary>
        /// Fills sprn_number; an OK reply that is not exactly SPRN_NUMBER_LEN bytes or fails
        /// IsValidSPrnNumber becomes SPRN_STATUS_BAD_FMT and leaves the old number in place.
        /// </summary>
        public void BeginInit (EndOpNotify end_notify) {
            BeginOp (true, (out object param) => {
                param = null;
                byte[] reply;
                byte st = Exchange (SPrnCmd.SPRN_RST, null, out reply);
                if (SPrnCmd.StatusOK (st)) {
                    if (reply.Length != SPrnCmd.SPRN_NUMBER_LEN || !SPrnCmd.IsValidSPrnNumber (reply, 0))
                        return SPrnCmd.SPRN_STATUS_BAD_FMT;
                    _sprn_number = Encoding.ASCII.GetString (reply);
                }
                return st;
            }, end_notify);
        }

        /// <summary>
        /// The printer's state comes back as the status itself, so no reply data is checked.
        /// </summary>
        public void BeginGetStatus (EndOpNotify end_notify) {
            BeginOp (true, (out object param) => Command (SPrnCmd.SPRN_STATUS, null, out param), end_notify);
        }

        /// <summary>
        /// Asks nr_reps times and keeps the last valid answer in blank_number; the first failure or
        /// malformed answer stops the loop. nr_reps of 0 or less sends nothing and reports OK.
        /// </summary>
        public void BeginBlankNumber (int nr_reps, EndOpNotify end_notify) {
            BeginOp (true, (out object param) => {
                param = null;
                byte st = SPrnCmd.SPRN_STATUS_OK;
                for (int i = 0; i < nr_reps && SPrnCmd.StatusOK (st); ++i) {
                    byte[] reply;
                    st = Exchange (SPrnCmd.SPRN_BLANK_NUMBER, null, out reply);
                    if (!SPrnCmd.StatusOK (st)) break;
                    if (!SPrnCmd.IsBlankNrValid (reply, 0, reply.Length)) st = SPrnCmd.SPRN_STATUS_BAD_FMT;
                    else _blank_number = Encoding.ASCII.GetString (reply);
                }
                return st;
            }, end_notify);
        }

        /// <summary>
        /// Sends the same ticket nr_reps times, one SPRN_FORM_FEED request each.
        /// </summary>
        public void BeginPrintTicket (byte[] data, int nr_reps, EndOpNotify end_notify) {
            BeginRepeated (SPrnCmd.SPRN_FORM_FEED, data, nr_reps, end_notify);
        }

        public void BeginPrintLog (byte[] data, int nr_reps, EndOpNotify end_notify) {
            BeginRepeated (SPrnCmd.SPRN_LOG, data, nr_reps, end_notify);
        }

        /// <summary>
        /// Fills rfid_type and rfid_uid from the tag found.
        /// </summary>
        public void BeginFindRfid (EndOpNotify end_notify) {
            BeginOp (true, (out object param) => { param = null; return FindRfid (); }, end_notify);
        }

        /// <summary>
        /// KeyData appends key only when it is not null; passing null sends just the type and
        /// location bytes, which the framing calls for when the location is not Special.
        /// </summary>
        public void BeginSetRfidKey (RfidKeyType type, RfidKeyLocation location, byte[] key, EndOpNotify end_notify) {
            BeginOp (true, (out object param) => Command (SPrnCmd.SPRN_RFID_SET_KEY, KeyData (type, location, key), out param), end_notify);
        }

        /// <summary>
        /// Same request layout as BeginSetRfidKey, but the framing expects the 6 key bytes for
        /// every location here.
        /// </summary>
        public void BeginLoadRfidKey (RfidKeyType type, RfidKeyLocation location, byte[] key, EndOpNotify end_notify) {
            BeginOp (true, (out object param) => Command (SPrnCmd.SPRN_RFID_LOAD_KEY, KeyData (type, location, key), out param), end_notify);
        }

        /// <summary>
        /// Gives the bytes of sectors first..last back to back.
        /// </summary>
        public void BeginRfidRead (byte type, int first_sector, int last_sector, EndOpNotify end_notify) {
            BeginOp (true, (out object param) => {
                param = null;
                var data = new MemoryStream ();
                // Bounds are inclusive, and first_sector > last_sector gives an empty array with
                // status OK. A failed sector ends the operation with param still null, so partial
                // data is never returned.
                for (int sector = first_sector; sector <= last_sector; ++sector) {
                    byte st = ReadSector (type, sector, data);
                    if (!SPrnCmd.StatusOK (st)) return st;
                }
                param = data.ToArray ();
                return SPrnCmd.SPRN_STATUS_OK;
            }, end_notify);
        }

        /// <summary>
        /// Gives the text between RFID_USER_DATA_STX and RFID_USER_DATA_ETX in the tag's user data
        /// (sector trailers left out), or null when there is none.
        /// </summary>
        public void BeginRfidReadData (EndOpNotify end_notify) {
            // The tag is looked up first so that _rfid_type, which decides the sector count and
            // sizes, belongs to the tag being read.
            BeginOp (true, (out object param) => {
                param = null;
                byte st = FindRfid ();
                if (!SPrnCmd.StatusOK (st)) return st;
                var data = new MemoryStream (MifareMetrics.RFID_USER_DATA_MAX_SIZE);
                int nr_sectors = MifareMetrics.GetNrSectors (_rfid_type);
                int stx = -1, etx = -1;
                // Reading stops once an ETX after the STX is found, so sectors past the text are
                // not read.
                for (int sector = MifareMetrics.RFID_USER_DATA_FIRST_SECTOR; sector < nr_sectors && etx < 0; ++sector) {
                    // Only the bytes this sector adds are scanned, starting where the stream ended
                    // before the read.
                    int start = (int) data.Length;
                    st = ReadSector (_rfid_type, sector, data);
                    if (!SPrnCmd.StatusOK (st)) return st;
                    // For tags other than Ultralight the last RFID_BLOCK_SIZE bytes of each sector
                    // are its trailer and are cut off, so the text can run on from one sector's
                    // data blocks into the next.
                    if (_rfid_type != RfidType.MIFARE_ULTRALIGHT) data.SetLength (data.Length - MifareMetrics.RFID_BLOCK_SIZE);
                    // GetBuffer gives the stream's own array without a copy; only its first Length
                    // bytes are meaningful, which is why the scan stops at data.Length.
                    byte[] buf = data.GetBuffer ();
                    for (int i = start; i < data.Length && etx < 0; ++i) {
                        // The first STX opens the text and only an ETX after it closes it; later
                        // STX bytes count as text.
                        if (stx < 0 && buf [i] == MifareMetrics.RFID_USER_DATA_STX) stx = i;
                        else if (stx >= 0 && buf [i] == MifareMetrics.RFID_USER_DATA_ETX) etx = i;
                    }
                }
                // No STX, no ETX, or an ETX right after the STX leaves param null while the status
                // stays OK. Example: STX at 10 and ETX at 14 give the 3 bytes at 11..13.
                if (etx > stx + 1) {
                    byte[] text = new byte [etx - stx - 1];
                    Array.Copy (data.GetBuffer (), stx + 1, text, 0, text.Length);
                    // Each byte is moved from CP866 to CP1251 before decoding with code page 1251.
                    for (int i = 0; i < text.Length; ++i) text [i] = RecodeByte (text [i]);
                    param = Encoding.GetEncoding (1251).GetString (text);
                }
                return SPrnCmd.SPRN_STATUS_OK;
            }, end_notify);
        }

        /// <summary>
        /// settings is filled only after the whole reply passes the length check, so a bad reply
        /// leaves it unchanged.
        /// </summary>
        public void BeginReadSettings (SPrnSettings settings, EndOpNotify end_notify) {
            BeginOp (true, (out object param) => {
                param = null;
                byte[] reply;
                byte st = Exchange (SPrnCmd.SPRN_RD_PARAMS, null, out reply);
                if (!SPrnCmd.StatusOK (st)) return st;
                // SPRN_NR_PARAMS values of 2 bytes each, so any other length is rejected.
                if (reply.Length != SPrnCmd.SPRN_NR_PARAMS * 2) return SPrnCmd.SPRN_STATUS_BAD_FMT;
                for (int i = 0; i < SPrnCmd.SPRN_NR_PARAMS; ++i)
                    settings [i] = BitConverter.ToInt16 (reply, i * 2);
                return st;
            }, end_notify);
        }

        public void BeginWriteSettings (SPrnSettings settings, EndOpNotify end_notify) {
            BeginOp (true, (out object param) => {
                param = null;
                byte st = SPrnCmd.SPRN_STATUS_OK;
                // One SPRN_WR_PARAM request per parameter in index order; the first failure stops
                // the loop, so earlier parameters stay written and later ones are not sent.
                for (int i = 0; i < SPrnCmd.SPRN_NR_PARAMS && SPrnCmd.StatusOK (st); ++i) {
                    byte[] value = BitConverter.GetBytes ((short) settings [i]);
                    // The request is the index byte, then the value's two bytes as BitConverter
                    // gives them; the cast to short keeps only the low 16 bits of the setting.
                    st = Command (SPrnCmd.SPRN_WR_PARAM, new byte[] { (byte) i, value [0], value [1] }, out param);
                }
                return st;
            }, end_notify);
        }

        /// <summary>
        /// On success param is a SortedList keyed by grid id, built by HeaderLst.
        /// </summary>
        public void BeginGridLst (EndOpNotify end_notify) {
            BeginOp (true, (out object param) => HeaderLst (SPrnCmd.SPRN_GRID_UPLOAD_LST, GridHeader.GRID_HEADER_LEN,
                (data, offs) => new GridHeader (data, offs), gh => gh.id, out param), end_notify);
        }

        public void BeginGridUpload (byte id, EndOpNotify end_notify) {
            BeginOp (true, (out object param) => Command (SPrnCmd.SPRN_GRID_UPLOAD, new byte[] { id }, out param), end_notify);
        }

        public void BeginGridErase (byte id, EndOpNotify end_notify) {
            BeginOp (true, (out object param) => Command (SPrnCmd.SPRN_GRID_ERASE, new byte[] { id }, out param), end_notify);
        }

        public void BeginGridEraseAll (EndOpNotify end_notify) {
            BeginOp (true, (out object param) => Command (SPrnCmd.SPRN_GRID_ERASE_ALL, null, out param), end_notify);
        }

        /// <summary>
        /// Loads the grids in id order; grid_load_notify gets the index of each grid loaded.
        /// </summary>
        public void BeginLoadGrids (SortedList<byte, byte[]> grids, GridLoadNotify grid_load_notify, EndOpNotify end_notify) {
            // The values are copied out on the caller's thread in ascending id order, as grids is
            // sorted by key; the byte arrays themselves are shared, not copied.
            var lst = new List<byte[]> (grids.Values);
            BeginOp (true, (out object param) => {
                param = null;
                // Each grid goes as one SPRN_GRID_LOAD request; the first refusal ends the
                // operation and later grids are not sent. An empty list reports OK with nothing
                // sent.
                for (int i = 0; i < lst.Count; ++i) {
                    byte st = Command (SPrnCmd.SPRN_GRID_LOAD, lst [i], out param);
                    if (!SPrnCmd.StatusOK (st)) return st;
                    // i counts from 0, so the last call gets (Count - 1, Count).
                    if (grid_load_notify != null) grid_load_notify (i, lst.Count);
                }
                return SPrnCmd.SPRN_STATUS_OK;
            }, end_notify);
        }

        public void BeginIconLst (EndOpNotify end_notify) {
            BeginOp (true, (out object param) => HeaderLst (SPrnCmd.SPRN_ICON_LST, IconHeader.ICON_HEADER_LEN,
                (data, offs) => new IconHeader (data, offs), ih => ih.id, out param), end_notify);
        }

        public void BeginIconUpload (byte id, EndOpNotify end_notify) {
            BeginOp (true, (out object param) => Command (SPrnCmd.SPRN_ICON_UPLOAD, new byte[] { id }, out param), end_notify);
        }

        public void BeginIconEraseAll (EndOpNotify end_notify) {
            BeginOp (true, (out object param) => Command (SPrnCmd.SPRN_ICON_ERASE_ALL, null, out param), end_notify);
        }

        /// <summary>
        /// The first len bytes are copied on the caller's thread, so buf can be reused at once; a
        /// len past the end of buf throws here, before the operation starts.
        /// </summary>
        public void BeginLoadIcons (byte[] buf, uint len, EndOpNotify end_notify) {
            byte[] data = new byte [len];
            Array.Copy (buf, data, len);
            BeginOp (true, (out object param) => Command (SPrnCmd.SPRN_ICON_LOAD, data, out param), end_notify);
        }

        /// <summary>
        /// Sends the code (code == true) or font file in blocks of MAX_DATA_BLOCK_LEN bytes; the
        /// file is read here, so a missing file throws before anything starts.
        /// </summary>
        public void BeginFlashUpdate (string path, bool code, uint type, UpdateNotify update_notify, EndOpNotify end_notify) {
            byte[] file = File.ReadAllBytes (path);
            BeginOp (true, (out object param) => {
                param = null;
                var begin = new MemoryStream ();
                // The begin request is 9 bytes: the code/font flag, then type and file length as 4
                // bytes each from BitConverter.
                begin.WriteByte ((byte) (code ? 1 : 0));
                begin.Write (BitConverter.GetBytes (type), 0, 4);
                begin.Write (BitConverter.GetBytes (file.Length), 0, 4);
                byte st = Command (SPrnCmd.SPRN_UPDATE_BEGIN, begin.ToArray (), out param);
                if (!SPrnCmd.StatusOK (st)) return st;

                // Rounds up: with N = MAX_DATA_BLOCK_LEN, a file of 2N + 1 bytes gives 3 blocks,
                // the last one holding 1 byte. An empty file gives 0 blocks and goes straight to
                // SPRN_UPDATE_END.
                int nr_blocks = (file.Length + STM32Bootloader.MAX_DATA_BLOCK_LEN - 1) / STM32Bootloader.MAX_DATA_BLOCK_LEN;
                if (update_notify != null) update_notify (0, nr_blocks, "Передача обновления в БПУ");
                for (int i = 0; i < nr_blocks && SPrnCmd.StatusOK (st); ++i) {
                    int offs = i * STM32Bootloader.MAX_DATA_BLOCK_LEN;
                    int len = Math.Min (STM32Bootloader.MAX_DATA_BLOCK_LEN, file.Length - offs);
                    byte[] block = new byte [len + 2];
                    // The block number goes low byte first: block 300 (0x12C) is sent as 0x2C,
                    // 0x01.
                    block [0] = (byte) i;
                    block [1] = (byte) (i >> 8);
                    Array.Copy (file, offs, block, 2, len);
                    st = Command (SPrnCmd.SPRN_UPDATE_DATA, block, out param);
                    // Progress is reported only for blocks the printer accepted, with block_nr the
                    // block just sent.
                    if (SPrnCmd.StatusOK (st) && update_notify != null) update_notify (i, nr_blocks, null);
                }
                // After all blocks succeed, SPRN_UPDATE_END is sent. A failed block is followed by
                // SPRN_UPDATE_CANCEL, whose own status is ignored, so the caller sees the status
                // that caused it. A refused SPRN_UPDATE_BEGIN has already returned without
                // cancelling.
                if (SPrnCmd.StatusOK (st)) {
                    if (update_notify != null) update_notify (nr_blocks - 1, nr_blocks, "Завершение обновления");
                    st = Command (SPrnCmd.SPRN_UPDATE_END, null, out param);
                } else {
                    object dummy;
                    Command (SPrnCmd.SPRN_UPDATE_CANCEL, null, out dummy);
                }
                return st;
            }, end_notify);
        }

        #endregion //Operations

        #region Static helpers

        public static void WriteGridHeader (byte[] buf, int offs, int w, int h, byte id, string name) {
            WriteHeader (buf, offs, w, h, id, name, GridHeader.GRID_HEADER_LEN, GridHeader.MAX_GRID_NAME_LEN);
        }

        public static void WriteIconHeader (byte[] buf, int offs, int w, int h, byte id, string name) {
            WriteHeader (buf, offs, w, h, id, name, IconHeader.ICON_HEADER_LEN, IconHeader.MAX_ICON_NAME_LEN);
        }

        /// <summary>
        /// w and h are in pixels; the header holds the width in bytes, the height / 8 and the
        /// length of the rows that follow it.
        /// </summary>
        private static void WriteHeader (byte[] buf, int offs, int w, int h, byte id, string name, int header_len, int max_name_len) {
            // Layout from offs: header length, width / 8, height / 8, id, the name in max_name_len
            // bytes, then the row length as a 4-byte int. Example: w = 64, h = 32 gives 8, 4, id,
            // name, 256.
            buf [offs] = (byte) header_len;
            buf [offs + 1] = (byte) (w / 8);
            buf [offs + 2] = (byte) (h / 8);
            buf [offs + 3] = id;
            for (int i = 0; i < max_name_len; ++i)
                buf [offs + 4 + i] = (name != null && i < name.Length) ? (byte) name [i] : (byte) 0;
            BitConverter.GetBytes (w / 8 * h).CopyTo (buf, offs + 4 + max_name_len);
        }

        /// <summary>
        /// Maps a byte of the printer's character table (CP866) to the PC's (CP1251).
        /// </summary>
        public static byte RecodeByte (byte b) {
            // Example: 0x80 becomes 0xC0 and 0xE0 becomes 0xF0. Bytes outside the listed ranges,
            // ASCII included, pass unchanged.
            if (b >= 0x80 && b <= 0xAF) return (byte) (b + 0x40);  //А..Я, а..п
            if (b >= 0xE0 && b <= 0xEF) return (byte) (b + 0x10);  //р..я
            if (b == 0xF0) return 0xA8;                            //Ё
            if (b == 0xF1) return 0xB8;                            //ё
            return b;
        }

        #endregion //Static helpers

        #region Worker

        /// <summary>
        /// Throws when an operation runs or, for need_port, when no port is set; otherwise runs op
        /// on a worker thread with the port open.
        /// </summary>
        private void BeginOp (bool need_port, Operation op, EndOpNotify end_notify) {
            // The name is taken once, so the worker keeps using this value even if dev_name
            // changes later.
            string name = _dev_name;
            lock (_lock) {
                // Both checks throw before _busy is set, so a refused call leaves the driver free
                // for the next one.
                if (_busy) throw new InvalidOperationException ("БПУ выполняет другую операцию.");
                if (need_port && (name == null || name.Trim ().Length == 0))
                    throw new InvalidOperationException ("Не указан COM-порт БПУ.");
                _busy = true;
            }

            var thread = new Thread (() => {
                object param = null;
                byte   st;
                try {
                    // FindSPrn opens ports itself, so operations built with need_port false skip
                    // Open here.
                    if (!need_port) st = op (out param);
                    else if (!Open (name.Trim ())) st = SPrnCmd.SPRN_STATUS_IO_ERROR;
                    else st = op (out param);
                } catch (Exception) {
                    // Any exception thrown inside op is reported as SPRN_STATUS_BAD_FMT with no
                    // param.
                    st = SPrnCmd.SPRN_STATUS_BAD_FMT;
                    param = null;
                } finally {
                    // Close runs on every path, so no port stays open between operations.
                    Close ();
                }
                // _status is written before the volatile _busy is cleared, so a caller that sees
                // busy false also sees the new status.
                _status = st;
                _busy = false;
                if (end_notify != null) end_notify (st, param);
            });
            // A background thread does not keep the process alive, so an operation still running
            // is dropped when the application exits.
            thread.IsBackground = true;
            thread.Start ();
        }

        private void BeginRepeated (byte cmd, byte[] data, int nr_reps, EndOpNotify end_notify) {
            // The data is cloned on the caller's thread, so the caller may change its buffer as
            // soon as this returns.
            byte[] copy = (byte[]) data.Clone ();
            BeginOp (true, (out object param) => {
                param = null;
                byte st = SPrnCmd.SPRN_STATUS_OK;
                // The first failure stops the repeats; nr_reps of 0 or less sends nothing and
                // reports OK.
                for (int i = 0; i < nr_reps && SPrnCmd.StatusOK (st); ++i)
                    st = Command (cmd, copy, out param);
                return st;
            }, end_notify);
        }

        /// <summary>
        /// Tries the given port, else every port of the host, and ends with the first one that
        /// describes itself as a printer.
        /// </summary>
        private byte FindSPrn (string dev_name, out object param) {
            param = null;
            // A null dev_name means every port name the host reports.
            string[] names = (dev_name != null) ? new string[] { dev_name } : SerialPort2.serial_get_com_names ();
            // Getting no list at all is reported as a timeout.
            if (names == null) return SPrnCmd.SPRN_STATUS_TIMEOUT;

            byte st = SPrnCmd.SPRN_STATUS_TIMEOUT;
            foreach (string name in names) {
                if (name.Trim ().Length == 0) continue;
                // A port that does not open is recorded as SPRN_STATUS_IO_ERROR and the search
                // moves on.
                if (!Open (name.Trim ())) {
                    st = SPrnCmd.SPRN_STATUS_IO_ERROR;
                    continue;
                }
                try {
                    byte[] reply;
                    // FIND_TIMEOUT instead of REPLY_TIMEOUT keeps the scan short.
                    st = Exchange (SPrnCmd.SPRN_ID, null, out reply, FIND_TIMEOUT);
                    if (SPrnCmd.StatusOK (st)) {
                        UInt32 end;
                        var info = new DeviceInfo (name.Trim (), reply, 0, (UInt32) reply.Length, out end);
                        // Devices that answer but are not of type XPrn are passed over.
                        if (info.type == DeviceType.XPrn) {
                            _sprn_version_bcd = info.bcd_version;
                            param = info;
                            // The finally block still closes the port before this return
                            // completes.
                            return st;
                        }
                    }
                } catch (Exception) {
                    // A reply that DeviceInfo cannot parse counts as BAD_FMT, and the search goes
                    // on.
                    st = SPrnCmd.SPRN_STATUS_BAD_FMT;
                } finally {
                    Close ();
                }
            }
            // An OK status here means the last port answered but was not a printer, which is
            // reported as a timeout; otherwise the last port's error comes back. Example: port A
            // fails to open and port B answers as a scanner gives TIMEOUT; in the reverse order it
            // gives IO_ERROR.
            return SPrnCmd.StatusOK (st) ? SPrnCmd.SPRN_STATUS_TIMEOUT : st;
        }

        /// <summary>
        /// Reads the 24-byte headers that cmd gives back to back into a list sorted by id.
        /// </summary>
        private byte HeaderLst<T> (byte cmd, int header_len, Func<byte[], int, T> parse, Func<T, byte> id, out object param) {
            param = null;
            byte[] reply;
            byte st = Exchange (cmd, null, out reply);
            if (!SPrnCmd.StatusOK (st)) return st;
            // An empty reply passes this check and gives an empty list.
            if (reply.Length % header_len != 0) return SPrnCmd.SPRN_STATUS_BAD_FMT;
            var lst = new SortedList<byte, T> ();
            for (int offs = 0; offs < reply.Length; offs += header_len) {
                T header = parse (reply, offs);
                // Assigning by key means a repeated id keeps the header read last, where Add would
                // throw.
                lst [id (header)] = header;
            }
            param = lst;
            return st;
        }

        private byte FindRfid () {
            byte[] reply;
            byte st = Exchange (SPrnCmd.SPRN_RFID_FIND, null, out reply);
            if (!SPrnCmd.StatusOK (st)) return st;
            // At least one type byte and one UID byte are needed; the UID is the rest of the
            // reply.
            if (reply.Length < 2) return SPrnCmd.SPRN_STATUS_BAD_FMT;
            _rfid_type = reply [0];
            // The UID becomes uppercase hex without separators: bytes 04 A1 3C give "04A13C".
            _rfid_uid = BitConverter.ToString (reply, 1).Replace ("-", "");
            return st;
        }

        private byte ReadSector (byte type, int sector, MemoryStream data) {
            byte[] reply;
            byte st = Exchange (SPrnCmd.SPRN_RFID_READ, new byte[] { type, (byte) sector }, out reply);
            if (!SPrnCmd.StatusOK (st)) return st;
            // The expected size depends on tag type and sector, so each reply is checked against
            // MifareMetrics before it is appended.
            if (reply.Length != MifareMetrics.GetSectorSize (type, sector)) return SPrnCmd.SPRN_STATUS_BAD_FMT;
            data.Write (reply, 0, reply.Length);
            return st;
        }

        private static byte[] KeyData (RfidKeyType type, RfidKeyLocation location, byte[] key) {
            var data = new MemoryStream ();
            // Request layout: key type byte, key location byte, then the key bytes if given.
            data.WriteByte ((byte) type);
            data.WriteByte ((byte) location);
            if (key != null) data.Write (key, 0, key.Length);
            return data.ToArray ();
        }

        #endregion //Worker

        #region Port

        private bool Open (string name) {
            // 8 data bits, no parity, 1 stop bit, at BAUD_RATE.
            var cfg = new SerialPort2.SerialSettings {
                csize     = 8,
                parity    = SerialPort2.SERIAL_PARITY_NONE,
                stop_bits = SerialPort2.SERIAL_STOPB_1,
                control   = rts_cts ? SerialPort2.SERIAL_FLOW_RTSCTS : SerialPort2.SERIAL_FLOW_NONE,
                baud      = BAUD_RATE
            };
            _port = SerialPort2.serial_open (name, ref cfg, null, IntPtr.Zero);
            // The handle is kept in _port even when invalid; Close handles both cases.
            return SerialPort2.serial_is_valid (_port);
        }

        private void Close () {
            if (SerialPort2.serial_is_valid (_port)) SerialPort2.serial_close (_port);
            // Resetting the handle makes a second Close do nothing.
            _port = SerialPort2.INVALID_SERIAL_HANDLE;
        }

        private byte Command (byte cmd, byte[] data, out object param) {
            byte[] reply;
            byte st = Exchange (cmd, data, out reply);
            // The reply data becomes param. It is null when no whole, valid reply arrived; a reply
            // carrying a non-OK printer status still has its data.
            param = reply;
            return st;
        }

        /// <summary>
        /// Sends one request and reads its reply (see the framing at the top of the file).
        /// </summary>
        private byte Exchange (byte cmd, byte[] data, out byte[] reply, uint timeout = REPLY_TIMEOUT) {
            reply = null;
            int len = (data != null) ? data.Length : 0;
            byte[] frame = new byte [len + FRAME_OVERHEAD];
            frame [0] = SPrnCmd.SPRN_STX;
            frame [1] = cmd;
            BitConverter.GetBytes (len).CopyTo (frame, 2);
            if (len > 0) Array.Copy (data, 0, frame, 6, len);
            frame [len + 6] = SPrnCmd.SPRN_ETX;
            // Covers cmd, the 4 length bytes, the data and ETX, which is len + 6 bytes from offset
            // 1. An empty request is STX, cmd, 0, 0, 0, 0, ETX, crc.
            frame [len + 7] = STM32Bootloader.Crc (frame, 1, (uint) len + 6);

            // Stale input is dropped first, so bytes left from an earlier exchange are not taken
            // for this reply.
            SerialPort2.serial_flush (_port, SerialPort2.SERIAL_FLUSH_RX);
            uint t = timeout;
            // t goes to the port call by ref and is reset to the full timeout before reading
            // starts.
            if (SerialPort2.serial_write (_port, frame, 0, (uint) frame.Length, ref t) != frame.Length)
                return SPrnCmd.SPRN_STATUS_IO_ERROR;

            bool ok;
            t = timeout;
            // Bytes before STX are skipped; the loop ends on STX or when a read fails, and a
            // failed read is reported as a timeout.
            do {
                byte b = SerialPort2.serial_read_byte (_port, ref t, out ok);
                if (ok && b == SPrnCmd.SPRN_STX) break;
            } while (ok);
            if (!ok) return SPrnCmd.SPRN_STATUS_TIMEOUT;

            // The 5 bytes after STX are the status and the 4-byte little-endian data length.
            byte[] head = new byte [5];
            byte st = ReadExact (head, timeout);
            if (!SPrnCmd.StatusOK (st)) return st;
            int reply_len = BitConverter.ToInt32 (head, 1);
            if (reply_len < 0 || reply_len > MAX_REPLY_LEN) return SPrnCmd.SPRN_STATUS_BAD_FMT;
            // The tail holds the data, then ETX, then crc.
            byte[] tail = new byte [reply_len + 2];
            st = ReadExact (tail, timeout);
            if (!SPrnCmd.StatusOK (st)) return st;
            // The crc covers status, length, data and ETX. It is computed over the head and over
            // the tail up to ETX, and the two parts are joined by XOR, which for an XOR crc equals
            // one pass over all those bytes.
            if (tail [reply_len] != SPrnCmd.SPRN_ETX
            || (STM32Bootloader.Crc (head, 0, 5) ^ STM32Bootloader.Crc (tail, 0, (uint) reply_len + 1)) != tail [reply_len + 1])
                return SPrnCmd.SPRN_STATUS_BAD_FMT;

            reply = new byte [reply_len];
            Array.Copy (tail, reply, reply_len);
            // The printer's status byte is returned as is; callers test it with StatusOK.
            return head [0];
        }

        private byte ReadExact (byte[] buf, uint timeout) {
            // A negative count is a port failure; a short count means the time ran out.
            int n = SerialPort2.serial_read_exact (_port, buf, 0, (uint) buf.Length, ref timeout);
            if (n < 0) return SPrnCmd.SPRN_STATUS_IO_ERROR;
            return (n < buf.Length) ? SPrnCmd.SPRN_STATUS_TIMEOUT : SPrnCmd.SPRN_STATUS_OK;
        }

        #endregion //Port
    }
}
