/*
 * Holds the command bytes of an STM32 serial bootloader and checks update files before they are
 * sent. A code update must be 436 bytes to 256 KiB long, match the 32-bit checksum stored at
 * offset 432, and carry a BCD version with a 'U' marker at offset 428. A font update is checked by
 * size and by passing its first 256 bytes to SPrnCmd.IsValidSPrnNumber. Both checks catch every
 * exception and return false.
 */
using System;
using System.IO;

namespace sprncore
{
    public static class STM32Bootloader
    {
        public const int MAX_DATA_BLOCK_LEN = 256;

        public const byte INIT = 0x7F;
        public const byte ACK = 0x79;
        public const byte NAK = 0x1F;
        public const byte GET = 0x00;
        public const byte GET_VERSION = 0x01;
        public const byte GET_ID = 0x02;
        public const byte READ = 0x11;
        public const byte GO = 0x21;
        public const byte WRITE = 0x31;
        public const byte ERASE = 0x43;
        public const byte ERASE_EX = 0x44;
        public const byte WRITE_PROTECT = 0x63;
        public const byte WRITE_UNPROTECT = 0x73;
        public const byte READOUT_PROTECT = 0x82;
        public const byte READOUT_UNPROTECT = 0x92;

        private const int MIN_UPDATE_LEN = 436;
        private const int MAX_UPDATE_LEN = 256 * 1024;
        private const uint STM32_CCM_BASE = 0x10000000;
        private const uint STM32_CCM_SIZE = 64 * 1024;
        private const uint STM32_FLASH_BASE = 0x8000000;
        private const uint STM32_FLASH_SIZE = 1024 * 1024;
        private const int UPDATE_VERSION_OFFSET = 428;
        private const byte UPDATE_VERSION_PREFIX = (byte)'U';
        private const int UPDATE_CRC_OFFSET = 432;
        private const int SPRN_FLASH_PARAM_SIZE = 256;
        private const int SPRN_FLASH_PARAM_OFFSET = 16;
        private const int MIN_SPRN_FONTS_LEN = 256;
        private const int MAX_SPRN_FONTS_LEN = 256 * 1024;

        /// <summary>
        /// XORs the bytes of data[start .. start+len), e.g. 0x01, 0x02, 0x04 give 0x07. A null
        /// array, an empty range or a range past the end gives 0.
        /// </summary>
        public static byte Crc(byte[] data, uint start, uint len)
        {
            byte crc = 0;

            if (data != null && start >= 0 && start < data.Length && len > 0 && (start + len) <= data.Length)
            {
                for (int i = 0; i < len; i++)
                {
                    crc ^= data[start + i];
                }
            }

            return crc;
        }

        /// <summary>
        /// Feeds each byte, least significant bit first, into a 32-bit shift register: each step
        /// shifts right, then sets bit 31 to the input bit XOR register bits 1, 3, 18, 27 and 30.
        /// Bytes 432..435 count as zero, so the checksum stored there does not feed into its own
        /// value.
        /// </summary>
        private static UInt32 Crc32ForFlash(byte[] data)
        {
            if (data == null) return 0;
            UInt32 crc = 0;
            for (int i = 0; i < data.Length; i++)
            {
                byte b = (i < UPDATE_CRC_OFFSET || i >= MIN_UPDATE_LEN ? data[i] : (byte)0);
                for (int j = 0; j < 8; j++)
                {
                    crc >>= 1;
                    crc |= (uint)(((b & 1) ^ ((crc & 2) >> 1) ^ ((crc & 8) >> 3) ^ ((crc & 262144) >> 18) ^ ((crc & 0x8000000) >> 27) ^ ((crc & 0x40000000) >> 30)) << 31);
                }
            }
            return crc;
        }

        /// <summary>
        /// Compares the computed value with the four bytes at offset 432, read in the machine's
        /// byte order.
        /// </summary>
        private static bool CheckUpdateCrc(string path)
        {
            if (path == null) return false;
            byte[] bytes = File.ReadAllBytes(path);
            uint calc_crc = Crc32ForFlash(bytes);
            return (calc_crc == BitConverter.ToUInt32(bytes, UPDATE_CRC_OFFSET));
        }

        public static bool IsValidCodeUpdate(string path, out uint bcd_version)
        {
            bcd_version = 0;

            try
            {
                FileInfo fi = new FileInfo(path);
                if (fi.Length < MIN_UPDATE_LEN)
                {
                    return false;
                }
                if (fi.Length > MAX_UPDATE_LEN)
                {
                    return false;
                }
                // The checksum check runs only after the size checks, so the file it reads whole
                // is at most 256 KiB and long enough to hold offset 432.
                if (!CheckUpdateCrc(path))
                {
                    return false;
                }
                using (FileStream fs = File.OpenRead(path))
                {
                    byte[] buff = new byte[4];
                    if (fs.Seek(UPDATE_VERSION_OFFSET, SeekOrigin.Begin) != UPDATE_VERSION_OFFSET ||
                        fs.Read(buff, 0, buff.Length) != buff.Length)
                    {
                        return false;
                    }
                    if (buff[3] != UPDATE_VERSION_PREFIX)
                    {
                        return false;
                    }
                    // Each of bytes 0..2 must hold two decimal nibbles, e.g. 0x12 passes and 0x1A
                    // fails.
                    for (int i = 0; i < 3; i++)
                    {
                        byte v = buff[i];
                        byte b0 = (byte)(v >> 4);
                        byte b1 = (byte)(v & 0xF);
                        if (b0 > 9 || b1 > 9)
                        {
                            return false;
                        }
                    }
                    // Clearing the marker leaves a three-byte BCD value, and on little-endian
                    // machines buff[0] ends up in the low byte. bcd_version stays 0 on every false
                    // return.
                    buff[3] = 0;
                    bcd_version = BitConverter.ToUInt32(buff, 0);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static bool IsValidFontUpdate(string path)
        {
            bool bRet = true;

            try
            {
				FileInfo fi = new FileInfo(path);
				if (fi.Length < MIN_SPRN_FONTS_LEN)
				{
					bRet = false;
				}
				else if (fi.Length > MAX_SPRN_FONTS_LEN)
				{
					bRet = false;
				}
				else
				{
					using (FileStream fs = File.OpenRead(path))
					{
						byte[] buff = new byte[MIN_SPRN_FONTS_LEN];
						if (fs.Read(buff, 0, buff.Length) != buff.Length)
						{
							bRet = false;
						}
						else
						{
							// The file is accepted or rejected by this check on the first
							// SPRN_NUMBER_LEN bytes of the buffer.
							bRet = SPrnCmd.IsValidSPrnNumber(buff, 0, SPrnCmd.SPRN_NUMBER_LEN, true);
						}
					}
				}
			}
			catch
			{
				bRet = false;
			}

			return bRet;
		}
	}
}
