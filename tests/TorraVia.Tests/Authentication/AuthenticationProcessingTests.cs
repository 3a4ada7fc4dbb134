/*
 * Checks that library validation, the valid-and-active check and second-file set-up each return an
 * invalid-library message here, matched exactly, both spellings included.
 */
using System.Collections.Generic;
using System.Text;
using TorraVia.Authentication;
using Xunit;

namespace TorraVia.Tests.Authentication
{
	public class AuthenticationProcessingTests
	{
		[Fact]
		public void LicenceLibraryCheckRefuses()
		{
			// diagnosticString is static, so the run starts it with a fresh builder.
			AuthenticationProcessing.diagnosticString = new StringBuilder();
			AuthenticationProcessing processing = new AuthenticationProcessing();
			var lfInfo = new AuthenticationProcessing.LFInfo(new Dictionary<string, string> {
				{ "LF1Password", "p1" }, { "LF2Password", "p2" }, { "LF1Name", "a.ini" }, { "LF2Name", "b.ini" }, { "LF2NameAlt", "c.ini" }, { "seed", "7" } });

			Assert.Equal("Invalid licence library.", processing.ValidateLicenseLibrary());
			Assert.Equal("Invalid license library.", processing.CheckLicenseValidAndActive(lfInfo));
			Assert.Equal("Invalid license library.", processing.InitializeLFile2(lfInfo));
		}
	}
}
