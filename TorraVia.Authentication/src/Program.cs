/*
 * Runs once per launch as a helper process. It decrypts the first command-line argument into a
 * key-value query, dispatches on its "method" entry to one AuthenticationProcessing call, and
 * writes the reply to standard output. The reply dictionary is encrypted with the AES key and IV
 * recovered from the query, so the same SecureAuthenticationQuery instance must decrypt first and
 * encrypt last. Diagnostics collect in the static AuthenticationProcessing.diagnosticString. Any
 * exception, whether from decryption, a missing entry or a bad number, ends in one unencrypted
 * error line instead of a reply.
 */
namespace TorraVia.Authentication
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using TorraVia.Authentication.UI.Forms;

    /// <summary>
    /// Main entry point for the TorraVia Authentication
    /// </summary>
    /// <remarks>
    /// This code runs as background process to handle authentication requests, and should follow the 
    /// following sequence
    /// (1) .. Run with encrypted authentication query coming in as first command line argument
    /// (2) .. Decrypt first argument, cause SKCL to perform the authentication methods
    /// (3) .. Pass SKCL generated results back as Console.Out into the calling process.
    /// (x) .. Exit</remarks>
    internal class Program
    {
        #region privateKeyXML
        /// <summary>
        /// RSA private key in the XML layout that RSACryptoServiceProvider.FromXmlString reads;
        /// DecryptSecureQuery uses it to unwrap the AES key and IV at the front of the incoming
        /// query.
        /// </summary>
        private const string privateXMLKeyString =
"<RSAKeyValue>" +
"<Modulus>RSA_MODULUS_PLACEHOLDER</Modulus>" +
"<Exponent>RSA_EXPONENT_PLACEHOLDER</Exponent>" +
"<P>RSA_P_PLACEHOLDER</P>" +
"<Q>RSA_Q_PLACEHOLDER</Q>" +
"<DP>RSA_DP_PLACEHOLDER</DP>" +
"<DQ>RSA_DQ_PLACEHOLDER</DQ>" +
"<InverseQ>RSA_INVERSEQ_PLACEHOLDER</InverseQ>" +
"<D>RSA_D_PLACEHOLDER</D>" +
"</RSAKeyValue>";
        #endregion

        /// <summary>
        /// Main entry point
        /// </summary>
        /// <param name="args">
        /// Command line arguments, the first one being the encrypted authentication query
        /// </param>
        [STAThread]
        private static void Main(string[] args)
        {
            // Static trace buffer shared with AuthenticationProcessing; it is created afresh here
            // before anything appends to it, and it is shown on screen only in the "NotInUse"
            // branch.
            AuthenticationProcessing.diagnosticString = new StringBuilder("Authentication Diagnostic:\r\n");

            // Without an argument there is no query and hence no AES key for an encrypted reply,
            // so the error goes out as plain text and the process exits.
            if (args == null || (args.Length < 1))
            {
                AuthenticationProcessing.diagnosticString.AppendLine(
                    "TorraVia.Authentication: Invalid query request sent to TorraVia.Authentication");

                Console.WriteLine(
                    "TorraVia.Authentication: Invalid query request sent to TorraVia.Authentication");

                return;
            }

            // Only the first argument is decrypted; the full argument array is passed on only in
            // the ProcessCommandLineParameters branch.
            string secureAuthenticationQueryString = args[0];

            // This one instance must serve both the decryption and the final
            // GenerateSecureResponse call, because decryption stores the AES key and IV that the
            // reply is encrypted with.
            SecureAuthenticationQuery secureQuery = new SecureAuthenticationQuery();
            AuthenticationProcessing authenticationProcessing = new AuthenticationProcessing();

            try
            {
                // The argument is split at its first two '=' characters into the RSA-wrapped key,
                // the RSA-wrapped IV and the AES payload; for "A=B=C" the parts are "A=", "B=" and
                // "C".
                Dictionary<string, string> dictionary = secureQuery.DecryptSecureQuery(privateXMLKeyString, secureAuthenticationQueryString);
                Dictionary<string, string> returnDictionary = new Dictionary<string, string>();
                string returnString = "";

                // A query without a "method" entry throws KeyNotFoundException here, which the
                // catch below reports as a decryption failure.
                AuthenticationProcessing.diagnosticString.AppendLine("Method: " + dictionary["method"]);

                // This test stands apart from the else-if chain below, so the chain is still
                // checked afterwards; since "method" then matches none of those names,
                // returnString keeps the value set here.
                if (dictionary["method"] == "ProcessCommandLineParameters")
                {
                    // Every argument, including the encrypted query in position 0, is written to
                    // the trace.
                    for (int i = 0; i < args.Length; i++)
                    {
                        AuthenticationProcessing.diagnosticString.AppendLine("Parameter " + i.ToString() + ": " + args[i]);
                    }

                    returnString = authenticationProcessing.ProcessCommandLineParameters(
                        new AuthenticationProcessing.LFInfo(dictionary), args);
                }

                // Each branch reads its own extra entries; a missing entry or a non-numeric value
                // for int.Parse throws and ends in the catch, so no encrypted reply is written. An
                // unknown method name matches no branch and yields an empty result.
                if (dictionary["method"] == "Initialize")
                {
                    returnString = authenticationProcessing.InitializeLFile2(
                        new AuthenticationProcessing.LFInfo(dictionary));
                }
                else if (dictionary["method"] == "ValidateLicenseLibrary")
                {
                    returnString = authenticationProcessing.ValidateLicenseLibrary();
                }
                else if (dictionary["method"] == "CheckClockTurnBack")
                {
                    returnString = authenticationProcessing.CheckClockTurnBack(
                        new AuthenticationProcessing.LFInfo(dictionary));
                }
                else if (dictionary["method"] == "CheckLicenseValidAndActive")
                {
                    returnString = authenticationProcessing.CheckLicenseValidAndActive(
                        new AuthenticationProcessing.LFInfo(dictionary));
                }
                else if (dictionary["method"] == "Deactivate")
                {
                    returnString = authenticationProcessing.Deactivate(
                        new AuthenticationProcessing.LFInfo(dictionary));
                }
                else if (dictionary["method"] == "UpdateLastUsedInfo")
                {
                    returnString = authenticationProcessing.UpdateLastUsedInfo(
                        new AuthenticationProcessing.LFInfo(dictionary));
                }
                else if (dictionary["method"] == "IncrementExecutionCount")
                {
                    returnString = authenticationProcessing.IncrementExecutionCount(
                        new AuthenticationProcessing.LFInfo(dictionary));
                }
                else if (dictionary["method"] == "GetLicenseValidityString")
                {
                    returnString = authenticationProcessing.GetLicenseValidityString(
                        new AuthenticationProcessing.LFInfo(dictionary));
                }
                else if (dictionary["method"] == "GetLicenseID")
                {
                    returnString = authenticationProcessing.GetLicenseID(
                        new AuthenticationProcessing.LFInfo(dictionary));
                }
                else if (dictionary["method"] == "SetLicenseID")
                {
                    returnString = authenticationProcessing.SetLicenseID(
                        new AuthenticationProcessing.LFInfo(dictionary),
                        dictionary["licenseID"]);
                }
                else if (dictionary["method"] == "GetSessionCode")
                {
                    returnString = authenticationProcessing.GetSessionCode(
                        new AuthenticationProcessing.LFInfo(dictionary));
                }
                else if (dictionary["method"] == "SetSessionCode")
                {
                    AuthenticationProcessing.diagnosticString.AppendLine(
                        "Passed session code: " + dictionary["sessionCode"]);

                    returnString = authenticationProcessing.SetSessionCode(
                        new AuthenticationProcessing.LFInfo(dictionary),
                        int.Parse(dictionary["sessionCode"]));
                }
                else if (dictionary["method"] == "GetComputerID")
                {
                    returnString = authenticationProcessing.GetComputerID(
                        new AuthenticationProcessing.LFInfo(dictionary));
                }
                else if (dictionary["method"] == "GetUserNumber")
                {
                    returnString = authenticationProcessing.GetUserNumber(
                        new AuthenticationProcessing.LFInfo(dictionary),
                        int.Parse(dictionary["lfIndex"]),
                        int.Parse(dictionary["numIndex"]));
                }
                else if (dictionary["method"] == "SetUserNumber")
                {
                    returnString = authenticationProcessing.SetUserNumber(
                        new AuthenticationProcessing.LFInfo(dictionary),
                        int.Parse(dictionary["lfIndex"]),
                        int.Parse(dictionary["numIndex"]),
                        int.Parse(dictionary["value"]));
                }
                else if (dictionary["method"] == "ActivateForNDays")
                {
                    returnString = authenticationProcessing.ActivateForNDays(
                        new AuthenticationProcessing.LFInfo(dictionary),
                        int.Parse(dictionary["nDaysToAuthorize"]));
                }
                else if (dictionary["method"] == "GetExpiryData")
                {
                    // The four out values are copied into the reply as strings, so the caller
                    // receives them alongside "result"; a bool becomes "True" or "False".
                    bool isExpiredValue = false;
                    string expireModeValue = "";
                    string expireDaySoftValue;
                    int executionTimeAllowedValue;

                    returnString = authenticationProcessing.GetExpiryData(
                        new AuthenticationProcessing.LFInfo(dictionary),
                        out isExpiredValue,
                        out expireModeValue,
                        out expireDaySoftValue,
                        out executionTimeAllowedValue);

                    returnDictionary.Add("isExpired", isExpiredValue.ToString());
                    returnDictionary.Add("expireMode", expireModeValue.ToString());
                    returnDictionary.Add("expireDaySoft", expireDaySoftValue.ToString());
                    returnDictionary.Add("executionTimeAllowed", executionTimeAllowedValue.ToString());
                }
                else if (dictionary["method"] == "GetTCode")
                {
                    returnString = authenticationProcessing.GetTCode(
                        new AuthenticationProcessing.LFInfo(dictionary),
                        int.Parse(dictionary["regKey1"]),
                        int.Parse(dictionary["regKey2"]),
                        int.Parse(dictionary["sessionCode"]));

                    // Polls every 10 ms until authenticationProcessing.isTCodeReceived turns true;
                    // the loop has no timeout, so the process waits for as long as the flag stays
                    // false, and EventNum and EventData are read only after it.
                    do
                    {
                        Thread.Sleep(10);
                    }
                    while (!authenticationProcessing.isTCodeReceived);

                    returnDictionary.Add("eventNum", authenticationProcessing.EventNum.ToString());
                    returnDictionary.Add("eventData", authenticationProcessing.EventData.ToString());
                }
               
                // Shows the collected trace in a modal window only for the method name "NotInUse",
                // which no branch above handles, so returnString is still empty here; ShowDialog
                // blocks until the window is closed, before any reply is written.
                if (dictionary["method"] == "NotInUse")
                {
                    AuthenticationProcessing.diagnosticString.AppendLine(
                        "Successfull query processing. Result: " + returnString);

                    frmDiagnostic diagnosticForm = new frmDiagnostic();

                    diagnosticForm.SetText(AuthenticationProcessing.diagnosticString.ToString());
                    diagnosticForm.ShowDialog();
                }

                // The indexer, not Add, sets "result", so the entry is present for every method
                // and would replace any earlier one.
                returnDictionary["result"] = returnString;
                // The reply is the serialized dictionary AES-encrypted with the key and IV that
                // DecryptSecureQuery stored in secureQuery, written as one Base64 line for the
                // calling process to read.
                Console.WriteLine(secureQuery.GenerateSecureResponse(returnDictionary));
            }
            catch (Exception e)
            {
                // Any exception from decryption, a missing entry, int.Parse or a processing call
                // lands here with the same message, written unencrypted.
                AuthenticationProcessing.diagnosticString.AppendLine(
                    "TorraVia.Authentication: unable to decrypt secure authentication query " + e.Message);
                Console.WriteLine(
                    "TorraVia.Authentication: unable to decrypt secure authentication query " + e.Message);
            }
        }
    }
}
