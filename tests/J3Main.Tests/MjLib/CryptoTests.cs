/*
 * Checks that AES-128 text round-trips only under the key it was encrypted with, and that the
 * hashes come out as lower-case hex for the standard "abc" inputs.
 */
using MjLib;
using Xunit;

namespace J3Main.Tests.MjLibTests
{
    public class CryptoTests
    {
        [Fact]
        public void Aes128RoundTripsOnlyUnderTheSameKey()
        {
            string enc = Crypto.EncryptAES128("비밀 text", "key-one");
            Assert.NotEqual("비밀 text", enc);
            Assert.Equal("비밀 text", Crypto.DecryptAES128(enc, "key-one"));
            Assert.NotEqual("비밀 text", Crypto.DecryptAES128(enc, "key-two"));
            // Input that isn't Base64 yields an empty string, with no exception.
            Assert.Equal("", Crypto.DecryptAES128("<not base64>", "key-one"));
        }

        [Fact]
        public void HashesAreLowerCaseHex()
        {
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Crypto.GetSHA256Hash("abc"));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Crypto.GetMD5Hash("abc"));
        }
    }
}
