/*
 * Defines the RFID card type codes, which are the ASCII characters '1', '2' and '4', and derives
 * the sector layout of each type. MifareMetrics switches on these codes to return sector counts
 * and sizes. Any other type byte gives a count or size of 0.
 */
namespace sprncore
{
    public static class RfidType
    {
        public const byte UNKNOWN = 0;
        public const byte MIFARE_1K = (byte)'1';
        public const byte MIFARE_ULTRALIGHT = (byte)'2';
        public const byte MIFARE_4K = (byte)'4';

        /// <summary>
        /// Returns true only for the three listed codes. UNKNOWN and every other byte give false.
        /// </summary>
        public static bool IsKnownType(byte type)
        {
            bool bRet = false;

            switch (type)
            {
            case MIFARE_1K:
            case MIFARE_ULTRALIGHT:
            case MIFARE_4K:
                bRet = true;
                break;
            }

            return bRet;
        }

        /// <summary>
        /// An unrecognised code is shown in hex, e.g. '3' gives "0x33".
        /// </summary>
        public static string GetString(byte type)
        {
            string sRet = null;

            switch (type)
            {
            case MIFARE_1K:
                sRet = "Mifare 1K";
                break;
            case MIFARE_ULTRALIGHT:
                sRet = "Mifare Ultralight";
                break;
            case MIFARE_4K:
                sRet = "Mifare 4K";
                break;
            default:
                sRet = string.Format("0x{0:X2}", type);
                break;
            }

            return sRet;
        }
    }

    public static class MifareMetrics
    {
        public const int RFID_BLOCK_SIZE = 16;
        public const int RFID_BLOCKS_PER_SECTOR = 4;
        public const int RFID_BLOCKS_PER_SECTOR_M4K = 16;
        /// <summary>
        /// 4 blocks × 16 bytes = 64 bytes.
        /// </summary>
        public const int RFID_SECTOR_SIZE = RFID_BLOCKS_PER_SECTOR * RFID_BLOCK_SIZE;
        /// <summary>
        /// 16 blocks × 16 bytes = 256 bytes.
        /// </summary>
        public const int RFID_SECTOR_SIZE_M4K = RFID_BLOCKS_PER_SECTOR_M4K * RFID_BLOCK_SIZE;
        public const int RFID_NR_SECTORS = 16;
        public const int RFID_NR_STD_SECTORS_M4K = 32;
        public const int RFID_NR_BIG_SECTORS_M4K = 8;
        /// <summary>
        /// 32 + 8 = 40 sectors.
        /// </summary>
        public const int RFID_NR_SECTORS_M4K = RFID_NR_STD_SECTORS_M4K + RFID_NR_BIG_SECTORS_M4K;
        public const int RFID_PAGE_SIZE_MUL = 4;
        public const int RFID_NR_PAGES_MUL = RFID_BLOCK_SIZE;
        public const int RFID_USER_DATA_FIRST_SECTOR = 4;
        /// <summary>
        /// 16 × 64 − 4 × 64 = 768 bytes, the space left in sectors 4..15.
        /// </summary>
        public const int RFID_USER_DATA_MAX_SIZE = RFID_NR_SECTORS * RFID_SECTOR_SIZE - RFID_USER_DATA_FIRST_SECTOR * RFID_SECTOR_SIZE;
        public const int RFID_USER_DATA_STX = 0x02;
        public const int RFID_USER_DATA_ETX = 0x03;
        
        /// <summary>
        /// Gives 16 for 1K and Ultralight, 40 for 4K, and 0 for any other type.
        /// </summary>
        public static int GetNrSectors(byte type)
        {
            int nr = 0;

            switch (type)
            {
            case RfidType.MIFARE_1K:
                nr = RFID_NR_SECTORS;
                break;
            case RfidType.MIFARE_4K:
                nr = RFID_NR_SECTORS_M4K;
                break;
            case RfidType.MIFARE_ULTRALIGHT:
                nr = RFID_NR_SECTORS;
                break;
            }

            return nr;
        }

        /// <summary>
        /// Gives 0 for a negative sector, for a sector at or beyond the type's count, or for an
        /// unknown type. For 4K, sectors 0..31 hold 64 bytes and 32..39 hold 256, for 2048 + 2048 =
        /// 4096 in total. Ultralight sectors 0..15 are RFID_PAGE_SIZE_MUL = 4 bytes each.
        /// </summary>
        public static int GetSectorSize(byte type, int sector)
        {
            int size = 0;

            if (sector >= 0)
            {
                if (type == RfidType.MIFARE_1K)
                {
                    if (sector < RFID_NR_SECTORS)
                    {
                        size = RFID_SECTOR_SIZE;
                    }
                }
                else if (type == RfidType.MIFARE_4K)
                {
                    if (sector < RFID_NR_STD_SECTORS_M4K)
                    {
                        size = RFID_SECTOR_SIZE;
                    }
                    else if (sector < RFID_NR_SECTORS_M4K)
                    {
                        size = RFID_SECTOR_SIZE_M4K;
                    }
                }
                else if (type == RfidType.MIFARE_ULTRALIGHT)
                {
                    if (sector < RFID_NR_SECTORS)
                    {
                        size = RFID_PAGE_SIZE_MUL;
                    }
                }
            }

            return size;
        }
    }
}
