using System;

namespace evlaTix.DVBLib.Common
{
    public class HexString
    {
        /// <summary>
        /// Convert the byte buffer to a readable string of hex
        /// </summary>
        /// <param name="data">Buffer</param>
        /// <returns>String of hex (e.g. 'AE FF B5')</returns>
        public static string ByteArrayToHexString(byte[] data)
        {
            return ByteArrayToHexString(data, 0, string.Empty);
        }

        /// <summary>
        /// Convert the byte buffer to a readable string of hex
        /// </summary>
        /// <param name="data">Buffer</param>
        /// <param name="lineLength">Length until a line is cut (a new line is inserted)</param>
        /// <param name="lineDelimiter">String which inserted when cutting a line (e.g. Enviroment.NewLine)</param>
        /// <param name="splitLength">Length until a line is cut (a new line is inserted)</param>
        /// <param name="byteSeparator">String with which each byte is separated</param>
        /// <param name="format">Hex-format of each byte (default: X2)</param>
        /// <returns>String of hex (e.g. 'AE FF B5')</returns>
        public static string ByteArrayToHexString(byte[] data, uint lineLength, string lineDelimiter, uint splitLength = 0, string byteSeparator = " ", string format = "X2")
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            var dataCount = 0;
            var splitCount = 0;
            foreach (byte b in data)
            {
                if (lineDelimiter != string.Empty && lineLength > 0 && dataCount % lineLength == 0 && dataCount != 0)
                {
                    sb.Append(lineDelimiter);
                    splitCount++;
                }

                // After every splitLength cut lines, a second delimiter is appended, leaving an
                // empty line between groups. With lineLength 16 and splitLength 4, a blank line
                // follows each 64 bytes.
                if (splitLength != 0 && splitCount == splitLength)
                {
                    sb.Append(lineDelimiter);
                    splitCount = 0;
                }

                // The separator also follows the last byte, so {0xAE, 0xFF} gives "AE FF ".
                sb.Append(b.ToString(format) + byteSeparator);
                dataCount++;
            }
            return sb.ToString();
        }

        public static byte[] HexStringToByteArray(string hexString)
        {
            // Only spaces are stripped. Tabs or line breaks make their pair unparsable.
            hexString = hexString.Replace(" ", string.Empty);
            var length = hexString.Length;
            var bytes = new byte[length/2];
            // An odd trailing character is dropped: "ABC" gives one byte, 0xAB.
            for (int i = 0; i + 1 < length; i += 2)
            {
                try
                {
                    bytes[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
                }
                catch
                {
                    // An unparsable pair becomes 0 instead of throwing, so the array length still
                    // equals half the input length.
                    bytes[i / 2] = 0;
                }
            }
            return bytes;
        }
    }
}
