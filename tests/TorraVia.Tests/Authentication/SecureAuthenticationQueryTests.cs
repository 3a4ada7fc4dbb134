/*
 * Round-trips the encrypted exchange between two instances. A query made with the public key is
 * decrypted with the private key into the same dictionary, and the helper's response decrypts on
 * the caller. A value with a space and an accented letter is included.
 */
using System.Collections.Generic;
using TorraVia.Authentication;
using Xunit;

namespace TorraVia.Tests.Authentication
{
	public class SecureAuthenticationQueryTests
	{
		[Fact]
		public void QueryAndResponseDecryptOnTheOtherSide()
		{
			SecureAuthenticationQuery caller = new SecureAuthenticationQuery();
			caller.GenerateRSAKeyStrings(out string publicKey, out string privateKey);
			var query = new Dictionary<string, string> { { "method", "GetLicenseID" }, { "seed", "42" }, { "LF1Name", "lic é.ini" } };

			SecureAuthenticationQuery helper = new SecureAuthenticationQuery();
			Assert.Equal(query, helper.DecryptSecureQuery(privateKey, caller.GenerateSecureQuery(publicKey, query)));

			var response = new Dictionary<string, string> { { "result", "Invalid license library." } };
			Assert.Equal(response, caller.DecryptSecureResponse(helper.GenerateSecureResponse(response)));
		}
	}
}
