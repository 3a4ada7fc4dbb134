/*
 * Runs the helper executable under mono with one argument string and compares its trimmed standard
 * output. No argument gives a plain error, and a query encrypted with a key pair made in the test
 * is refused as undecryptable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using TorraVia.Authentication;
using Xunit;

namespace TorraVia.Tests.Authentication
{
	/// <summary>Starts the built helper under Mono as the calling program does and reads its one line.</summary>
	public class HelperProcessTests
	{
		private static string Run(string arguments)
		{
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TorraVia.Authentication.exe");
			// The exe path is quoted so that a directory with spaces stays one argument.
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			};
			using (Process process = Process.Start(start))
			{
				// Output is read to the end before waiting, so the child cannot stall on a full
				// pipe; 60 s is the time limit.
				string output = process.StandardOutput.ReadToEnd();
				Assert.True(process.WaitForExit(60000));
				return output.Trim();
			}
		}

		[Fact]
		public void WithoutQueryPrintsPlainError()
		{
			Assert.Equal("TorraVia.Authentication: Invalid query request sent to TorraVia.Authentication", Run(""));
		}

		[Fact]
		public void QueryForAnotherKeyIsNotDecrypted()
		{
			SecureAuthenticationQuery caller = new SecureAuthenticationQuery();
			caller.GenerateRSAKeyStrings(out string publicKey, out string privateKey);
			string query = caller.GenerateSecureQuery(publicKey, new Dictionary<string, string> { { "method", "ValidateLicenseLibrary" } });

			Assert.StartsWith("TorraVia.Authentication: unable to decrypt secure authentication query ", Run("\"" + query + "\""));
		}
	}
}
