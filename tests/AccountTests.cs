/*
 * Tests the Crypto round trip and the UAC sign-in state: how stored credentials that fail to
 * decrypt are handled, and what logging out does.
 */
using System;
using System.Security.Cryptography;
using DorbeZa;
using Xunit;

namespace DorbeZa.Tests
{
    public class AccountTests
    {
        [Fact]
        public void CryptoGivesTextBackWithItsSecretAndFailsWithAnother()
        {
            string cipher = Crypto.EncryptStringAES("Premium", "secret one");
            Assert.NotEqual("Premium", cipher);
            // The salt and IV are fresh on every call, so encrypting the same text with the same
            // secret twice gives different output.
            Assert.NotEqual(cipher, Crypto.EncryptStringAES("Premium", "secret one"));
            Assert.Equal("Premium", Crypto.DecryptStringAES(cipher, "secret one"));
            // With the other secret, the HMAC check fails first, giving a CryptographicException
            // rather than garbled text.
            Assert.Throws<CryptographicException>(() => Crypto.DecryptStringAES(cipher, "secret two"));
        }

        [Fact]
        public void StoredCredentialsThatDoNotDecryptLeaveAGuestSignedOut()
        {
            bool signedIn = false;
            // The handler stays attached to the static event after this test returns.
            UAC.LoggedIn += (s, e) => signedIn = true;

            // The password was encrypted under a different key, so it cannot be decrypted here;
            // the test expects Unknown, no LoggedIn event, and a Guest level.
            AuthenticationResponse response = UAC.AuthenticateStoredCredentials("user", Crypto.EncryptStringAES("pw", "another key"), "hash");

            Assert.False(response.HasFlag(AuthenticationResponse.Success));
            Assert.True(response.HasFlag(AuthenticationResponse.Unknown));
            Assert.False(signedIn);
            Assert.Equal(UserLevel.Guest, UAC.HighestUserLevel());
        }

        [Fact]
        public void LogoutLeavesAGuestAndTellsListeners()
        {
            bool signedOut = false;
            UAC.LoggedOut += (s, e) => signedOut = true;

            Assert.True(UAC.Logout());

            Assert.True(signedOut);
            Assert.Equal(UserLevel.Guest, UAC.GetUserLevel());
        }
    }
}
