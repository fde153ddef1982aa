/*
 * Checks the CRC against the check value of the standard input "123456789", and the round trip of
 * the result-file encryption.
 */
using System.Text;
using BRIVETEC.Command.CRC_Calculator;
using BRIVETEC.Files;
using Xunit;

namespace OpticalWindowAdjuster.Tests
{
    public class RuleTests
    {
        [Fact]
        public void CrcMatchesTheCcittFalseCheckValue()
        {
            Assert.Equal("29B1", new CRC().CalculateCRC("123456789"));
        }

        [Fact]
        public void ResultFileEncryptionRoundTripsAndRejectsBytesThatAreNoCiphertext()
        {
            string text = " SerialNumber : 1234567\r\n,L0,L1\r\nPreAdjustValue,100,1500\r\n";
            byte[] cipher = NordeniaEncryption.Encrypt(text);

            Assert.NotEqual(Encoding.UTF8.GetBytes(text), cipher);
            Assert.Equal(text, NordeniaEncryption.Decrypt(cipher));
            // A single byte that is no ciphertext gives an empty string instead of an exception.
            Assert.Equal(string.Empty, NordeniaEncryption.Decrypt(new byte[1]));
        }
    }
}
