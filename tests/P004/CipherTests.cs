extern alias library;
using Xunit;


namespace Tests.P004
{
    public class CipherTests
    {
        [Theory]
        // Versions 2 and 3 salt PBKDF2 with a hidden string, which the stand-in table makes too
        // short to use (README).
        [InlineData(1)]
        [InlineData(4)]
        public void EachVersionRoundTrips(int version)
        {
            string secret = library::CipherDispatcher.Encrypt("pass wörd 123", "key-one", version);
            Assert.NotEqual("pass wörd 123", secret);
            Assert.Equal("pass wörd 123", library::CipherDispatcher.Decrypt(secret, "key-one", version));
        }

        [Fact]
        public void WrongKeyOrVersionDoesNotDecrypt()
        {
            string secret = library::CipherDispatcher.Encrypt("text", "key-one", 4);
            Assert.Null(library::CipherDispatcher.Decrypt(secret, "key-two", 4));
            Assert.Null(library::CipherDispatcher.Decrypt(library::CipherDispatcher.Encrypt("text", "key-one", 1), "key-one", 4));
            // A tampered container fails its tag.
            var bytes = System.Convert.FromBase64String(secret);
            bytes[40] ^= 1;
            Assert.Null(library::CipherDispatcher.Decrypt(System.Convert.ToBase64String(bytes), "key-one", 4));
        }
    }
}
