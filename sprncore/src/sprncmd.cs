using System;
using System.Collections.Generic;
using System.Linq;

namespace sprncore {
    /// <summary>
    /// Protocol constants and helpers for the printer. Several byte values are reused by different
    /// groups, for example 0x09 (SPRN_ITALIC and SPRN_AUXLNG) and 0x16 (SPRN_BELL, SPRN_POLL and
    /// SPRN_RFID_READ). A byte's meaning therefore cannot be recovered from its value alone.
    /// </summary>
    public static class SPrnCmd {

    #region Protocol (packet) Related

    // Generic:
        public const byte SPRN_NUL        = 0x00;
        /// <summary>
        /// Text and control bytes in this group share values with the command codes below. The
        /// value 0x09 appears again as SPRN_AUXLNG.
        /// </summary>
        public const byte SPRN_STX        = 0x02;
        public const byte SPRN_ETX        = 0x03;
        public const byte SPRN_WIDE_FNT   = 0x07;
        public const byte SPRN_BS         = 0x08;
        public const byte SPRN_ITALIC     = 0x09;
        public const byte SPRN_LF         = 0x0A;
        public const byte SPRN_NORM_FNT   = 0x0B;
        public const byte SPRN_FORM_FEED  = 0x0C;
        public const byte SPRN_CR         = 0x0D;
        public const byte SPRN_ESC2       = 0x10;
        public const byte SPRN_UNDERLINE  = 0x14;
        public const byte SPRN_BELL       = 0x16;
        public const byte SPRN_CPI15      = 0x19;
        public const byte SPRN_ESC        = 0x1B;
        public const byte SPRN_CPI12      = 0x1C;
        public const byte SPRN_ESC3       = 0x1D;
        public const byte SPRN_CPI20      = 0x1E;
        public const byte SPRN_RST        = 0x7F;

        /// <summary>
        /// Command codes. Some repeat values from the group above, so they must not be merged into
        /// an enum with unique values.
        /// </summary>
        public const byte SPRN_BLANK_NUMBER = 0x01;
        public const byte SPRN_MEDIA        = 0x04;
        public const byte SPRN_ID           = 0x06;
        public const byte SPRN_AUXLNG       = 0x09;
        public const byte SPRN_MAINLNG      = 0x0B;
        public const byte SPRN_STATUS       = 0x12;
        public const byte SPRN_WR_BCODE2    = 0x1A;
        public const byte SPRN_TITLE        = 0x21;
        /// <summary>
        /// Shares 0x4C with PRN_POSITION in the other command set.
        /// </summary>
        public const byte SPRN_WR_BCODE1    = 0x4C;     //Sets NEW barcode type 1
        public const byte SPRN_RD_PARAMS    = 0x52;
        public const byte SPRN_WR_PARAM     = 0x53;
        public const byte SPRN_PRNOP        = 0x5B;     //New universal "Positioner" command
        public const byte SPRN_LOG1         = 0x60;
        public const byte SPRN_INTERLINE    = 0x69;     //Returns default line spacing (interline)
        public const byte SPRN_LOG          = 0x6C;
        public const byte SPRN_RD_BCODE     = 0x76;
        /// <summary>
        /// Used as a marker for "no barcode" rather than a command that is sent.
        /// </summary>
        public const byte SPRN_NO_BCODE     = 0x7B;     // Special case. Means: "no barcode"

        /// <summary>
        /// The RFID codes 0x14..0x18 overlap SPRN_UNDERLINE, SPRN_BELL and SPRN_POLL.
        /// </summary>
        public const byte SPRN_RFID_FIND    = 0x14;     // Find RFID tag in the printer
        public const byte SPRN_RFID_SET_KEY = 0x15;     // Set password (key) for the future access to the TAG
        public const byte SPRN_RFID_READ    = 0x16;     // Read word (4 bytes) from the TAG with default password
        public const byte SPRN_RFID_WRITE   = 0x17;     // Write word (4 bytes) to the TAG with default password
        public const byte SPRN_RFID_LOAD_KEY= 0x18;     // Set global password (key) used to access tags in the future commands

    // Special:
        public const byte SPRN_SRV_ON  = 0x80;    //Partial command - doesn't use checksum
        /// <summary>
        /// SPRN_SRV_ON, B1 and B2 form a three-byte sequence sent without a checksum, and the bytes
        /// go out in this order.
        /// </summary>
        public const byte SPRN_SRV_ON_B1 = 0xAA;    //Partial command's second byte (1st stage)
        public const byte SPRN_SRV_ON_B2 = 0xF2;    //Partial command's third byte - switch to service mode

        /// <summary>
        /// The update commands are contiguous from 0xA0 to 0xA3. Their failures are reported with
        /// the SPRN_STATUS_UPDT_* codes.
        /// </summary>
        public const byte SPRN_UPDATE_BEGIN = 0xA0;    //Begin update/erase operation
        public const byte SPRN_UPDATE_DATA  = 0xA1;    //Data chunk follow.
        public const byte SPRN_UPDATE_CANCEL= 0xA2;    //Cancel update process
        public const byte SPRN_UPDATE_END   = 0xA3;    //Finish updating process

        /// <summary>
        /// Same value as SPRN_BELL and SPRN_RFID_READ.
        /// </summary>
        public const byte SPRN_POLL         = 0x16;      //Выдать ENQ ответить номером БПУ и праметрами состояние датчиков
        public const byte SPRN_POLL_ENQ     = 0x7E;      //режим без ответа
        public const byte SPRN_POLL_PARAMS  = 0x7D;      // 1 байт параметра

        /// <summary>
        /// 0xAA here equals SPRN_SRV_ON_B1. This is harmless only because the two are used in
        /// different positions.
        /// </summary>
        public const byte SPRN_GRID_LOAD    = 0xA8;     // загрузка данных разметки
        public const byte SPRN_GRID_UPLOAD_LST = 0xA9;     // получение списка разметок в БПУ
        public const byte SPRN_GRID_UPLOAD  = 0xAA;     // Восстановление разметки
        public const byte SPRN_GRID_ERASE   = 0xAB;     // Стирание содержимого конкретной разметки
        public const byte SPRN_GRID_ERASE_ALL = 0xAC;     // Стирание памяти разметки

        /// <summary>
        /// The icon status codes 0xB8..0xBD reuse these command byte values, but they live in a
        /// separate status space.
        /// </summary>
        public const byte SPRN_ICON_LOAD    = 0xB8;     // загрузка данных пиктограмм
        public const byte SPRN_ICON_LST     = 0xB9;     // получение списка пиктограмм в БПУ
        public const byte SPRN_ICON_UPLOAD  = 0xBA;     // получение данных пиктограмм
        public const byte SPRN_ICON_ERASE_ALL = 0xBC;     // Стирание памяти пиктограмм

        //Универсальный позиционер (команда SPRN_PRNOP) с подкомандами
        public const byte SPRN_PRNOP_HPOS_ABS   = 0x60;     // Абсолютная позиция по горизонтали
        /// <summary>
        /// The comment's decimal for 0x71 is -113. This is how 0x71 appears as a signed byte in
        /// other contexts.
        /// </summary>
        public const byte SPRN_PRNOP_HPOS_RIGHT = 0x61;     // Позиция по горизонтали, смещенная вправо (к выходу бланка) относительно последней
        public const byte SPRN_PRNOP_HPOS_LEFT  = 0x71;     // Позиция по горизонтали, смещенная влево (к заднему краю) относительно последней    -113

        /// <summary>
        /// Sub-codes of SPRN_PRNOP, sent after that command byte.
        /// </summary>
        public const byte SPRN_PRNOP_VPOS_ABS   = 0x64;     // Абсолютная позиция по вертикали  - (в строках относительно точки запуска печати)    -100
        public const byte SPRN_PRNOP_VPOS_FW    = 0x65;     // Позиция по вертикали, смещенная вперед по направлению выдачи бланка относительно последней - 0x65
        public const byte SPRN_PRNOP_VPOS_BK    = 0x75;     // Позиция по вертикали, смещенная назад (к заднему краю) относительно последней              -117

        public const byte SPRN_PRNOP_INP_TICKET = 0x74;     // Команда протяжки (ENTER TICKET)
        public const byte SPRN_PRNOP_LINE_FW    = 0x76;     // Команда покадровой протяжки с печатью (feed-line)

    // Media:
        public const byte SPRN_MEDIA_UNKNOWN   = 0;
        /// <summary>
        /// The media codes are the ASCII digits '0', '1' and '2'. IsMediaPaper and IsMediaBlank
        /// test exact equality, so SPRN_MEDIA_BOTH matches neither.
        /// </summary>
        public const byte SPRN_MEDIA_BLANK     = 0x30;
        public const byte SPRN_MEDIA_PAPER     = 0x31;
        public const byte SPRN_MEDIA_BOTH      = 0x32;

    //Parameters:
        public const int SPRN_PARAM_BLANK_LEN       = 0;
        /// <summary>
        /// The parameter indexes run 0..9 with no gaps. SPRN_NR_PARAMS, the count, must be raised
        /// whenever one is added.
        /// </summary>
        public const int SPRN_PARAM_BLANK_WIDTH     = 1;
        public const int SPRN_PARAM_BLANK_NR_OFFS   = 2;
        public const int SPRN_PARAM_LEFT_OFFS       = 3;
        public const int SPRN_PARAM_FIRST_LINE_OFFS = 4;
        public const int SPRN_PARAM_BCODE1_OFFS     = 5;
        public const int SPRN_PARAM_BCODE2_OFFS     = 6;
        public const int SPRN_PARAM_INTERLINE       = 7;
        public const int SPRN_PARAM_NOTCH_SHIFT     = 8;
        public const int SPRN_PARAM_LOG_LEFT_MARGIN = 9;
        /// <summary>
        /// This is a count, not an index: valid indexes are 0..SPRN_NR_PARAMS-1.
        /// </summary>
        public const int SPRN_NR_PARAMS             = 10;

    // Statuses:
        public const byte SPRN_STATUS_OK            = 0x00;
        /// <summary>
        /// Every status code below must have a unique value, or InitStatusMap throws on a duplicate
        /// key.
        /// </summary>
        public const byte SPRN_STATUS_NO_NUMBER     = 0x01;
        public const byte SPRN_STATUS_NO_BCODE      = 0x30;     //Штриховой код отсутствует
        public const byte SPRN_STATUS_BCODE_LEN     = 0x36;     //Длина штрихового кода не равна 13
        public const byte SPRN_STATUS_BLANK_NR      = 0x37;     //Несовпадение номера бланка
        public const byte SPRN_STATUS_BCODE_CRC     = 0x38;     //Ошибка контрольной суммы штрих-кода
        public const byte SPRN_STATUS_ZERO_NR       = 0x39;     //Считался номер 000000
        public const byte SPRN_STATUS_PAPER_END     = 0x41;     //Конец бумаги
        public const byte SPRN_STATUS_COVER_OPEN    = 0x42;     //Крышка открыта
        public const byte SPRN_STATUS_PAPER_LOCK    = 0x43;     //"Бумага застряла на выходе"
        public const byte SPRN_STATUS_PAPER_WRACK   = 0x44;     //"Бумага замялась"
        public const byte SPRN_STATUS_NOTCH_ERR     = 0x45;     //"Ошибка чтения реперной метки"
        public const byte SPRN_STATUS_SCANNER_ERR   = 0x46;     //"Аппаратная ошибка сканера штрих-кода"
        public const byte SPRN_STATUS_MEDIA_ERR     = 0x47;     //"Ошибка носителя"
        public const byte SPRN_STATUS_HW_ERR        = 0x4F;     //"Общая аппаратная ошибка принтера"
        public const byte SPRN_STATUS_NO_FFEED      = 0x50;     //"Нет команды отрезки бланка"
        public const byte SPRN_STATUS_VPOS_OVER     = 0x51;     //"Превышение объёма текста по вертикальным позициям"
        public const byte SPRN_STATUS_HPOS_OVER     = 0x52;     //"Превышение объёма текста по горизонтальным позициям"
        public const byte SPRN_STATUS_LOG_ERR       = 0x53;     //"Нарушение структуры информации при печати КЛ"
        public const byte SPRN_STATUS_BC_CMD_ERR    = 0x54;     //"Нарушение формата команды анализа штрихового кода"
        public const byte SPRN_STATUS_GRID_ERROR    = 0x55;     //"Нарушение параметров нанесения макетов"
        public const byte SPRN_STATUS_INVALID_ARG   = 0x70;     //"Неверный параметр"
        public const byte SPRN_STATUS_NO_ICON       = 0x71;     //"Пиктограмма не найдена в БПУ"

        /// <summary>
        /// This RFID status is mapped in InitStatusMap like the others.
        /// </summary>
        public const byte RFID_ST_NONFUNCTION       = 0xF1;
    //Статусы операций со считывателем RFID 
        public const byte RFID_ST_NO_TAG            = 0xF2;     // "Метка RFID не обнаружена"
        public const byte RFID_ST_TAG_UNKNOWN       = 0xF3;     //"Считыватель RFID не может работать с меткой данного типа"
        public const byte RFID_ST_COLLISION         = 0xF4;     // "В поле чтения RFID присутствует более одной метки"
        public const byte RFID_ST_ACCESS_ERROR      = 0xF5;     //"Произошла ошибка доступа RFID"
        public const byte RFID_ST_READ_ERROR        = 0xF6;     //"Ошибка чтения метки RFID"
        public const byte RFID_ST_WRITE_ERROR       = 0xF7;     //"Ошибка записи метки RFID"
        public const byte RFID_ST_HARDWARE_ERROR    = 0xFF;     //"Аппаратная ошибка RFID"

        public const byte SPRN_STATUS_GRID_ILLEGAL_ID    = 0xB0;    //"Неверный идентификатор разметки"
        public const byte SPRN_STATUS_GRID_TOO_SHORT     = 0xB1;    //"Длина разметки меньше допустимой"
        public const byte SPRN_STATUS_GRID_TOO_LONG      = 0xB2;    //"Длина разметки превышает допустимую"
        public const byte SPRN_STATUS_GRID_CRC_ERR       = 0xB3;    //"Ошибка контрольной суммы разметки"
        public const byte SPRN_STATUS_GRID_WRITE_ERR     = 0xB4;    //"Ошибка записи разметки в память БПУ"
        public const byte SPRN_STATUS_GRID_TIMEOUT       = 0xB5;    //"Таймаут приема разметки"

        public const byte SPRN_STATUS_ICON_ILLEGAL_ID    = 0xB8;    //"Неверный идентификатор пиктограммы"
        public const byte SPRN_STATUS_ICON_TOO_SHORT     = 0xB9;    //"Длина данных пиктограмм меньше допустимой"
        public const byte SPRN_STATUS_ICON_TOO_LONG      = 0xBA;    //"Длина данных пиктограмм превышает допустимую"
        public const byte SPRN_STATUS_ICON_CRC_ERR       = 0xBB;    //"Ошибка контрольной суммы данных пиктограмм"
        public const byte SPRN_STATUS_ICON_WRITE_ERR     = 0xBC;    //"Ошибка записи пиктограмм в память БПУ"
        public const byte SPRN_STATUS_ICON_TIMEOUT       = 0xBD;    //"Таймаут приема пиктограмм"

        /// <summary>
        /// Firmware update statuses, reported for the SPRN_UPDATE_* commands.
        /// </summary>
        public const byte SPRN_STATUS_UPDT_NOT_READY     = 0x90;    // "Не готов к обновлению "
        public const byte SPRN_STATUS_UPDT_ERASE_FAULT   = 0x91;    // "Ошибка стирания данных FLASH "
        public const byte SPRN_STATUS_UPDT_READ_ERR      = 0x92;    // "Ошибка чтения данных из FLASH "
        public const byte SPRN_STATUS_UPDT_WRITE_ERR     = 0x93;    // "Ошибка записи данных во FLASH "
        public const byte SPRN_STATUS_UPDT_CHECK_FAULT   = 0x94;    // "Несовпадение данных при проверке "
        public const byte SPRN_STATUS_UPDT_RESP_FMT      = 0x95;    // "Неверный формат ответа контроллера "

        /// <summary>
        /// Local codes that never come from the printer. They are kept at 0xED..0xEF so they do not
        /// clash with protocol statuses.
        /// </summary>
        public const byte SPRN_STATUS_IO_ERROR      = 0xED;     //"Ошибка ввода/вывода"
        public const byte SPRN_STATUS_TIMEOUT       = 0xEE;     //"Таймаут выполнения операции"
        public const byte SPRN_STATUS_BAD_FMT       = 0xEF;     //"Неверный формат ответа "

        /// <summary>
        /// Filled lazily by StatusToString on first use. The static constructor leaves it empty.
        /// </summary>
        static private SortedList<byte, string> _status_map = new SortedList<byte, string>();

    //Количество цифр в заводском номере пачки:
        public const int SPRN_NUMBER_LEN = 14;

        /// <summary>
        /// The old serial prefix starts with 'S'. IsValidSPrnNumber selects this prefix when the
        /// first byte equals 'S'.
        /// </summary>
        static public byte[] SPRN_NUMBER_PREFIX_OLD = { (byte) 'S', (byte) '0', (byte) '0', (byte) '1', (byte) '3', (byte) '7', (byte) '0', (byte) '0', (byte) '1', (byte) '0' };
        /// <summary>
        /// The current 10-digit prefix. The number dialog shows the same digits, and the prefix
        /// plus four further digits gives SPRN_NUMBER_LEN = 14.
        /// </summary>
        static public byte[] SPRN_NUMBER_PREFIX = { (byte) '2', (byte) '1', (byte) '1', (byte) '8', (byte) '7', (byte) '4', (byte) '8', (byte) '0', (byte) '2', (byte) '0' };

        /// <summary>
        /// A blank number is exactly 13 ASCII digits, as required by IsBlankNrValid.
        /// </summary>
        public const int BLANK_NUMBER_LEN = 13;

    //Программные управляющие коды:
        public const byte   PRN_ESC                   = 0x1B;  //Escape prefix
        /// <summary>
        /// Third byte of the escape sequence that leaves service mode.
        /// </summary>
        public const byte   PRN_SRV_OFF               = 0xFF;  //third byte

    //Команды:
        public const byte   PRN_CLR_TRIGGER_BITS      = 0x24;
        /// <summary>
        /// The trailing notes record observed reply behaviour. "no status" means the printer sends
        /// no acknowledgement to wait for.
        /// </summary>
        public const byte   PRN_RESET                 = 0x25;  //OK.
        public const byte   PRN_MELODY                = 0x26;  //OK. (no status)
        public const byte   PRN_DELAY                 = 0x27;  //OK
        public const byte   PRN_DELAY_MS              = 0x28;  //OK
        public const byte   PRN_UNLOAD                = 0x2F;  //OK.
        public const byte   PRN_GET_SPEED             = 0x30;  //Not tested
        public const byte   PRN_SET_SPEED             = 0x31;  //OK. (no status)
        /// <summary>
        /// PRN_SET_SPEED accepts values in the inclusive range 0..2.
        /// </summary>
        public const int    PRN_SPEED_MIN             = 0x00;
        public const int    PRN_SPEED_MAX             = 0x02;
        public const byte   PRN_SET_BRIGHTNESS        = 0x32;  //Not tested.
        public const byte   PRN_GET_BRIGHTNESS        = 0x33;  //Not tested.
        /// <summary>
        /// PRN_SET_BRIGHTNESS accepts values in the inclusive range 0..3.
        /// </summary>
        public const int    PRN_BRIGHTNESS_MIN        = 0x00;
        public const int    PRN_BRIGHTNESS_MAX        = 0x03;
        public const byte   PRN_STATUS                = 0x37;  //OK
        public const byte   PRN_TEST                  = 0x38;  //Partially tested
        public const byte   PRN_FULL_STATUS           = 0x39;
        public const byte   PRN_RD_NUMBER             = 0x43;  //OK
        public const byte   PRN_FEED_SHORT            = 0x46;  //No status (no ack)
        public const byte   PRN_FEED                  = 0x47;  //Returns OK status after feed
        public const byte   PRN_BACK_FEED_SHORT       = 0x49;  //no status
        public const byte   PRN_BACK_FEED             = 0x4A;  //returns status OK
        public const byte   PRN_POSITION              = 0x4C;  //No status (underminded)
        public const byte   PRN_LOAD                  = 0x4D;
        public const byte   PRN_MEDIA_TYPE            = 0x4E;
        public const byte   PRN_VERSION               = 0x50;  //OK
        public const byte   PRN_TEAR                  = 0x67;  //Returns status OK
        public const byte   PRN_TEAR_POS              = 0x68;
        public const byte   PRN_CUT                   = 0x69;  //Rus: Отрезка/обрыв голографической метки.
        public const byte   PRN_TEAR_POS_SHIFT        = 0x6A;
        public const byte   PRN_OLED_TEST             = 0x70;
        public const byte   PRN_TIMESTAMP             = 0x71;
        public const byte   PRN_KNIFE_MOVE            = 0x72;
        /// <summary>
        /// The knife arguments reuse the bytes 0x31 and 0x32, which are also PRN_SET_SPEED and
        /// PRN_SET_BRIGHTNESS. They are arguments of PRN_KNIFE_MOVE, not commands.
        /// </summary>
        public const byte   PRN_KNIFE_UP              = 0x31;  //'1' = 0x31
        public const byte   PRN_KNIFE_DOWN            = 0x32;  //'2' = 0x32
        public const byte   PRN_FIND_BLANK_NR         = 0x73;
        public const byte   PRN_TERMHEAD_TEMP         = 0x74;
        /// <summary>
        /// Number of bytes in a status reply.
        /// </summary>
        public const int    PRN_NR_STATUS_BYTES       = 5;

        /// <summary>
        /// Has the same value as SPRN_STATUS and SPRN_ESC2.
        /// </summary>
        public const byte   PRN_STATUS_PRESET             = 0x12;

    #endregion //Protocol (packet) Related

    #region Constructor

        /// <summary>
        /// IsValidSPrnNumber indexes the old prefix with positions taken from the new prefix's
        /// length. Equal lengths keep that indexing in range, and a mismatch fails on first use of
        /// the class.
        /// </summary>
        static SPrnCmd () {
            if (SPRN_NUMBER_PREFIX_OLD.Length != SPRN_NUMBER_PREFIX.Length)
                throw new Exception ("Несовпадение длины старого и нового префиксов");
        }

    #endregion //Constructor

    #region Media checks

        /// <summary>
        /// Only the exact paper code matches. SPRN_MEDIA_BOTH and SPRN_MEDIA_UNKNOWN return false.
        /// </summary>
        static public bool IsMediaPaper (byte media) { return media == SPRN_MEDIA_PAPER; }
        static public bool IsMediaBlank (byte media) { return media == SPRN_MEDIA_BLANK; }

    #endregion //Media checks

    #region Subroutines

        /// <summary>
        /// Clears first so that a repeated call cannot fail on duplicate keys. Add still throws if
        /// two constants share a value.
        /// </summary>
        static private void InitStatusMap () {
            _status_map.Clear();

            // Texts mirror the comments on the constants above. Update both when a code changes.
            _status_map.Add (SPRN_STATUS_OK, "Нет ошибок");
            _status_map.Add (SPRN_STATUS_NO_NUMBER, "Номер БПУ не прописан в памяти");
            _status_map.Add (SPRN_STATUS_NO_BCODE, "Штриховой код отсутствует");
            _status_map.Add (SPRN_STATUS_BCODE_LEN, "Длина штрихового кода не равна 13");
            _status_map.Add (SPRN_STATUS_BLANK_NR, "Несовпадение номера бланка");
            _status_map.Add (SPRN_STATUS_BCODE_CRC, "Ошибка контрольной суммы штрих-кода");
            _status_map.Add (SPRN_STATUS_ZERO_NR, "Считался номер 000000");
            _status_map.Add (SPRN_STATUS_PAPER_END, "Конец бумаги");
            _status_map.Add (SPRN_STATUS_COVER_OPEN, "Крышка открыта");
            _status_map.Add (SPRN_STATUS_PAPER_LOCK, "Бумага застряла на выходе");
            _status_map.Add (SPRN_STATUS_PAPER_WRACK, "Бумага замялась");
            _status_map.Add (SPRN_STATUS_NOTCH_ERR, "Ошибка чтения реперной метки");
            _status_map.Add (SPRN_STATUS_SCANNER_ERR, "Аппаратная ошибка сканера штрих-кода");
            _status_map.Add (SPRN_STATUS_MEDIA_ERR, "Ошибка носителя");
            _status_map.Add (SPRN_STATUS_HW_ERR, "Общая аппаратная ошибка принтера");
            _status_map.Add (SPRN_STATUS_NO_FFEED, "Нет команды отрезки бланка");
            _status_map.Add (SPRN_STATUS_VPOS_OVER, "Превышение объёма текста по вертикальным позициям");
            _status_map.Add (SPRN_STATUS_HPOS_OVER, "Превышение объёма текста по горизонтальным позициям");
            _status_map.Add (SPRN_STATUS_LOG_ERR, "Нарушение структуры информации при печати КЛ");
            _status_map.Add (SPRN_STATUS_BC_CMD_ERR, "Нарушение формата команды анализа штрихового кода");
            _status_map.Add (SPRN_STATUS_GRID_ERROR, "Нарушение параметров нанесения макетов");
            _status_map.Add (SPRN_STATUS_INVALID_ARG, "Неверный параметр");
            _status_map.Add (SPRN_STATUS_NO_ICON, "Пиктограмма не найдена в БПУ");
        //Статусы RFID
            _status_map.Add (RFID_ST_NONFUNCTION,   "Считыватель RFID неработоспособен" );
            _status_map.Add (RFID_ST_NO_TAG,        "Метка RFID не обнаружена");
            _status_map.Add (RFID_ST_TAG_UNKNOWN,   "Считыватель RFID не может работать с меткой данного типа");
            _status_map.Add (RFID_ST_COLLISION,     "В поле чтения RFID присутствует более одной метки");
            _status_map.Add (RFID_ST_ACCESS_ERROR,  "Ошибка доступа RFID");
            _status_map.Add (RFID_ST_READ_ERROR,    "Ошибка чтения метки RFID");
            _status_map.Add (RFID_ST_WRITE_ERROR,   "Ошибка записи метки RFID");
            _status_map.Add (RFID_ST_HARDWARE_ERROR,"Аппаратная ошибка RFID");
         //Статусы разметки
            _status_map.Add (SPRN_STATUS_GRID_ILLEGAL_ID, "Неверный идентификатор разметки");
            _status_map.Add (SPRN_STATUS_GRID_TOO_SHORT, "Длина разметки меньше допустимой");
            _status_map.Add (SPRN_STATUS_GRID_TOO_LONG, "Длина разметки превышает допустимую");
            _status_map.Add (SPRN_STATUS_GRID_CRC_ERR, "Ошибка контрольной суммы разметки");
            _status_map.Add (SPRN_STATUS_GRID_WRITE_ERR, "Ошибка записи разметки в память БПУ");
            _status_map.Add (SPRN_STATUS_GRID_TIMEOUT, "Таймаут приема разметки");
     //Статусы пиктограмм
            _status_map.Add (SPRN_STATUS_ICON_ILLEGAL_ID, "Неверный идентификатор пиктограммы");
            _status_map.Add (SPRN_STATUS_ICON_TOO_SHORT, "Длина данных пиктограмм меньше допустимой");
            _status_map.Add (SPRN_STATUS_ICON_TOO_LONG, "Длина данных пиктограмм превышает допустимую");
            _status_map.Add (SPRN_STATUS_ICON_CRC_ERR, "Ошибка контрольной суммы данных пиктограмм");
            _status_map.Add (SPRN_STATUS_ICON_WRITE_ERR, "Ошибка записи пиктограмм в память БПУ");
            _status_map.Add (SPRN_STATUS_ICON_TIMEOUT, "Таймаут приема пиктограмм");
        //Статусы ошибок при обновлении прошивки: SPRN_UPDATE_BEGIN (0xA0)
            _status_map.Add (SPRN_STATUS_UPDT_NOT_READY, "Не готов к обновлению ");
            _status_map.Add (SPRN_STATUS_UPDT_ERASE_FAULT, "Ошибка стирания данных FLASH ");
            _status_map.Add (SPRN_STATUS_UPDT_READ_ERR, "Ошибка чтения данных из FLASH ");
            _status_map.Add (SPRN_STATUS_UPDT_WRITE_ERR, "Ошибка записи данных во FLASH ");
            _status_map.Add (SPRN_STATUS_UPDT_CHECK_FAULT, "Несовпадение данных при проверке ");
            _status_map.Add (SPRN_STATUS_UPDT_RESP_FMT, "Неверный формат ответа контроллера ");
         //Локальные статусы, которых нет внутри протокола:
            _status_map.Add (SPRN_STATUS_IO_ERROR, "Ошибка ввода/вывода");
            _status_map.Add (SPRN_STATUS_TIMEOUT, "Таймаут выполнения операции");
            _status_map.Add (SPRN_STATUS_BAD_FMT, "Неверный формат ответа ");
        }

    //Get string description for given COMMON status code:
        static public string StatusToString (byte status) {
            // The map is filled on the first lookup, so an empty map means not yet initialised.
            if (_status_map.Count == 0) InitStatusMap();

            // Unknown codes get a generic text instead of an exception.
            if (!_status_map.ContainsKey (status))
                return "Неизвестный статус";

            // Only reached for a key confirmed present above.
            return _status_map [status];
        }


    //Check the blank's serial number received from a printer for validity:
        static public bool IsValidSPrnNumber (byte[] data, int start, int len = SPRN_NUMBER_LEN, bool ff = false) {
          //Variables:
            bool    result = true;
            // Set when byte 0 is 'S' and kept for the remaining prefix bytes. From then on the old
            // prefix is used for all prefix checks.
            bool    old_prefix = false;
            // Latched when byte 10, the first byte after the prefix, is 0xFF. After that, the
            // remaining fixed positions must all be 0xFF.
            bool    got_ff = false;

          //Check length and prefix:
            for (int i = 0; i < len; ++i) {
                // There is no bounds or null check. A start or len that runs past the array throws
                // IndexOutOfRangeException.
                var      b = data [start + i];

                // Positions 0..9 are compared with the chosen prefix byte for byte.
                if (i < SPRN_NUMBER_PREFIX.Length) {
                  //For backward compatibility reasons we check some digits against the prefixes:
                    if ((i == 0) && (b == SPRN_NUMBER_PREFIX_OLD [0])) {
                        // Setting this on position 0 means the comparison below uses the old
                        // prefix from the very first byte.
                        old_prefix = true;
                    }

                    // Either prefix must match completely. A mix of the old and new prefixes
                    // fails.
                    if (old_prefix && (b != SPRN_NUMBER_PREFIX_OLD [i])
                    || !old_prefix && (b != SPRN_NUMBER_PREFIX [i])
                    ) {
                        // Any mismatch ends the scan. The method returns false without looking
                        // further.
                        result = false;
                        break;
                    }
                } else if (i < SPRN_NUMBER_LEN) {
                  //Test for FF fillers:
                    if (i == SPRN_NUMBER_PREFIX.Length && b == 0xFF) got_ff = true;

                    // Positions 10..13 must be either four ASCII digits or four 0xFF bytes. A
                    // digit followed by 0xFF, or 0xFF followed by a digit, fails. Example: prefix
                    // + "1234" is valid, and prefix + FF FF FF FF is valid.
                    if (got_ff && (b == 0xFF) || !got_ff && ((b >= (byte) '0') && (b <= (byte) '9')) ) continue;

                    // Reached when a byte at positions 10..13 is neither an allowed digit nor, in
                    // FF mode, 0xFF.
                    result = false;
                    break;
                } else if (b != 0xFF) {
                  //Everything after the fixed-size serial number must be 0xFF filled:
                        result = false;
                        // A len over 14 requires every extra byte to be 0xFF. A len under 10
                        // checks only part of the prefix.
                        break;
                }
            }

            // With len <= 0 the loop does not run and the method returns true.
            return result;
        }

    //Validate the blank's serial number (read from the blank's barcode) for validity:
        static public bool IsBlankNrValid (byte[] data, int start, int len) {
          //Sanity checks:
            if (data == null || start < 0 || len != BLANK_NUMBER_LEN
            || start + len > data.Length) return false;

          //Variables:
            bool    result = true;

          //Check the following assumptions:
            /*  1) Length should be exactly BLANK_NUMBER_LEN = 13 digits
                2) All bytes should contain ASCII digits ('0' ... '9')
            */

            for (int i = 0; i < BLANK_NUMBER_LEN; ++i) {
                // Bounds are already guaranteed by the sanity checks above.
                var b = data [start + i];

                // Only the ASCII digits 0x30..0x39 pass. Spaces, signs and non-ASCII digits are
                // rejected.
                if ((b < (byte) '0') || (b > (byte) '9')) { result = false; break; }
            } //for

            // For example, "4600000000000" passes, while "460000000000A" or a 12-digit number
            // fails.
            return result;
        }

    //Test for general-purpose (i.e. not command-specific) errors:
        static public bool StatusOK (byte status) {
            // Only SPRN_STATUS_OK counts as success. Every other code, including the local IO,
            // timeout and format codes, returns false.
            switch (status) {
            //"expected" statuses:
                case SPRN_STATUS_OK:           //OK
                    return true;
            }

            return false;
        }

    #endregion //Subroutines
    }
}
