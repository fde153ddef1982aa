/*
 * Computes a 16-bit CRC over the ASCII bytes of a string and returns it as four uppercase hex
 * digits.
 */
namespace BRIVETEC.Command.CRC_Calculator
{
    /// <summary>
    /// 安全コマンドのCRCを算出するクラス
    /// CRC-16/CCITT-FALSE（多項式0x1021、初期値0xFFFF、反転なし）を用いる
    /// </summary>
    internal class CRC
    {
        private const ushort Polynomial = 0x1021;
        private const ushort InitialValue = 0xFFFF;

        /// <summary>
        /// 文字列(ASCII)のCRCを4桁の16進数(大文字)で返す
        /// </summary>
        /// <param name="text">CRC算出対象の文字列</param>
        /// <returns>CRC文字列（例："29B1"）</returns>
        public string CalculateCRC(string text)
        {
            ushort crc = InitialValue;
            foreach (byte b in System.Text.Encoding.ASCII.GetBytes(text))
            {
                // Each byte enters the top 8 bits, then eight shifts fold it in; the ushort casts
                // drop the bits shifted past bit 15.
                crc ^= (ushort)(b << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ Polynomial) : (ushort)(crc << 1);
                }
            }
            // An empty string leaves the initial value, so it returns "FFFF".
            return crc.ToString("X4");
        }
    }
}
