/*
 * Manages a software license kept in two license-file objects owned by a form, and exposes
 * operations that check, activate, deactivate and query it, each returning error text or an empty
 * string for success. Most public methods first call InitializeLFiles. It checks the library with
 * a fixed test call, points the first file at its primary or alternative path, and configures the
 * second file. The first file holds the license state: expiry mode, dates, execution counts, user
 * strings and numbers. The second file records last-used info and, in "S" mode, remaining time in
 * its user number 3. Activation can come from a server request at install, from a fixed number of
 * days, or from a code whose library Trigger callback sets the mode by event number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using TorraVia.Authentication.UI.Forms;
using TorraVia.Authentication.Net;

namespace TorraVia.Authentication
{
    class AuthenticationProcessing
    {
        /// <summary>
        /// Holds the passwords, paths and seed used to configure both license files.
        /// </summary>
        public class LFInfo
        {
            public string LF1Password;
            public string LF2Password;
            public string LF1Name;
            public string LF1NameAlt;
            public string LF2Name;
            public string LF2NameAlt;
            public int seed;
            /// <summary>
            /// Every key except LF1NameAlt must be present, or the dictionary indexer throws
            /// KeyNotFoundException. A seed that is not an integer makes Int32.Parse throw. A
            /// missing LF1NameAlt becomes an empty string.
            /// </summary>
            public LFInfo(Dictionary<string, string> query)
            {
                LF1Password = query["LF1Password"];
                LF2Password = query["LF2Password"];
                LF1Name = query["LF1Name"];
                if (query.ContainsKey("LF1NameAlt"))
                    LF1NameAlt = query["LF1NameAlt"];
                else
                    LF1NameAlt = "";
                LF2Name = query["LF2Name"];
                LF2NameAlt = query["LF2NameAlt"];
                seed = Int32.Parse(query["seed"]);
            }
        }
        /// <summary>
        /// The form's lFile1 and lFile2 are the only license objects used here, so state set by one
        /// call remains for the next.
        /// </summary>
        private frmLFile frmLFile = new frmLFile();
        /// <summary>
        /// Static and never assigned in this class, so it must be set before any method that
        /// appends to it runs, and nearly every path appends. One log is shared by all instances.
        /// </summary>
        public static StringBuilder diagnosticString;
        /// <summary>
        /// Configures one license object. An empty name leaves the object untouched with no error.
        /// Otherwise it sets password, name and both seeds, and only then updates last-used info,
        /// so the update applies to the newly configured file.
        /// </summary>
        private void InitializeLFile(SKCLNET.LFile lfile, string LFPassword, string LFName, int TCSeed, int TCRegKey2Seed)
        {
            if (LFName == "")
                return;
            lfile.LFPassword = LFPassword;
            lfile.LFName = LFName;
            lfile.TCSeed = TCSeed;
            lfile.TCRegKey2Seed = TCRegKey2Seed;
            lfile.UpdateLastUsedInfo();
        }

        /// <summary>
        /// Returns library-failure text or an empty string. File 1 is set up at LF1Name first. If
        /// it then reports a LastUsedDate of "0/0/0", the code takes that as no recorded use, moves
        /// to LF1NameAlt (creating its directory if needed) and reconfigures it there. File 2 is
        /// then configured at LF2Name. If file 2 also reads "0/0/0", only its Name is switched to
        /// LF2NameAlt.
        /// </summary>
        private string InitializeLFiles(LFInfo lfInfo)
        {
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;

            // Both objects must return the fixed expected value for the fixed test argument. If
            // either does not, neither file is configured.
            if (lFile1.LibTest(2054484709) != 2647366 || lFile2.LibTest(2054484709) != 2647366)
                return "Invalid license library.";
            InitializeLFile(lFile1, lfInfo.LF1Password, lfInfo.LF1Name, 94093188, lfInfo.seed);

            diagnosticString.AppendLine("Last used time lf1 initial: " + lFile1.LastUsedDate);
            // The literal "0/0/0" is the only value treated as an unused file here.
            if (lFile1.LastUsedDate == "0/0/0")
            {
                diagnosticString.AppendLine("Initialization of lf1 at alternative location: " + lfInfo.LF1NameAlt);
                string nameOfDirectory = Path.GetDirectoryName(lfInfo.LF1NameAlt);
                diagnosticString.AppendLine("Alternative location directory: " + nameOfDirectory);

                if (Directory.Exists(nameOfDirectory))
                    diagnosticString.AppendLine("Alternative location directory exists");
                else
                {
                    diagnosticString.AppendLine("Alternative location directory does not exist, creating..");
                    // A failure to create the directory is only logged. The code still switches
                    // file 1 to the alternative path afterwards.
                    try
                    {
                        Directory.CreateDirectory(nameOfDirectory);
                    }
                    catch (Exception ex)
                    {
                        diagnosticString.AppendLine("Cannot create alternative directory :" + ex.ToString());
                    }
                    diagnosticString.AppendLine("Alternative location directory exists after creation?: " + Directory.Exists(nameOfDirectory).ToString());
                }

                // Name and LFName both end up as the alternative path for file 1.
                lFile1.Name = lfInfo.LF1NameAlt;
                InitializeLFile(lFile1, lfInfo.LF1Password, lfInfo.LF1NameAlt, 94093188, lfInfo.seed);
            }

            // File 2 is configured at its primary name whether or not file 1 moved.
            InitializeLFile(lFile2, lfInfo.LF2Password, lfInfo.LF2Name, 94093188, lfInfo.seed);
            diagnosticString.AppendLine("Last used time lf1 final: " + lFile1.LastUsedDate);
            diagnosticString.AppendLine("Last used time lf2: " + lFile2.LastUsedDate);
            // Only Name changes here. LFName keeps the primary LF2Name set just above.
            if (lFile2.LastUsedDate == "0/0/0")
                lFile2.Name = lfInfo.LF2NameAlt;
            return "";
        }

        /// <summary>
        /// Runs the same library test as InitializeLFiles but changes no file state.
        /// </summary>
        public string ValidateLicenseLibrary()
        {
            if (frmLFile.lFile1.LibTest(2054484709) != 2647366
                || frmLFile.lFile2.LibTest(2054484709) != 2647366)
                return "Invalid licence library.";
            return "";
        }
       
        /// <summary>
        /// Reads args[1] as "key=directory", args[2] as "key=license id" and args[3] as
        /// "key=true|false"; args[0] is not read. Each stage stops with an empty string when its
        /// argument is missing or malformed, so later stages run only if the earlier ones got
        /// through. Every exit returns an empty string, so outcomes show only in the log and in
        /// side effects.
        /// </summary>
        public string ProcessCommandLineParameters(LFInfo lfInfo, string[] args)
        {
            if (args.Length < 2)
            {
                diagnosticString.AppendLine("ProcessCommandLineParameters - insufficient number of arguments");
                return "";
            }
            string installParam = args[1];

            // Takes the text after the first '=', then trims and lowercases it. Example: "/dir=
            // C:\Data " becomes "c:\data".
            if (installParam.IndexOf('=') >= 0)
            {
                installParam = installParam.Substring(installParam.IndexOf('=') + 1);
                installParam = installParam.Trim().ToLowerInvariant();
                diagnosticString.AppendLine("sIniFilePath: " + installParam);
                // Creation errors are swallowed. The Exists check that follows decides whether to
                // continue.
                if (!Directory.Exists(installParam))
                {
                    diagnosticString.AppendLine("Creating directory...");
                    try
                    {
                        Directory.CreateDirectory(installParam);
                    }
                    catch { }
                }
                if (Directory.Exists(installParam))
                {
                    diagnosticString.AppendLine("Directory created - initializing license file");
                    // Writes into the caller's lfInfo, so later calls with the same object also
                    // use this path. Example: "c:\data" gives "c:\data" + separator + the fixed
                    // ini file name.
                    lfInfo.LF1Name = installParam + Path.DirectorySeparatorChar + "TorraVia.ini";
                    InitializeLFiles(lfInfo);
                }
                else
                {
                    diagnosticString.AppendLine("Directory not created - exiting...");
                    return "";
                }
            }
            else
                return "";
            if (args.Length < 3)
                return "";
            string licenseIdParam = args[2];
            diagnosticString.AppendLine("License ID string: " + args[2]);
            // The '=' must not be the last character, so "id=" stops here. Example: "id= 42 "
            // yields "42".
            if (licenseIdParam.IndexOf('=') >= 0 && licenseIdParam.IndexOf('=') < licenseIdParam.Length - 1)
            {
                licenseIdParam = licenseIdParam.Substring(licenseIdParam.IndexOf('=') + 1).Trim();
                if (!string.IsNullOrEmpty(licenseIdParam))
                {
                    // SetLicenseID reinitializes the files and stores the id in user string 6 of
                    // file 1.
                    SetLicenseID(lfInfo, licenseIdParam);
                    diagnosticString.AppendLine("Set license ID to: " + licenseIdParam);
                }
                else
                    return "";
            }
            else
                return "";

            if (args.Length < 4)
                return "";
            string activateOnInstallParam = args[3];
            // Boolean.Parse accepts "true" or "false" in any case. Any other text, such as "yes",
            // throws and is turned into false.
            if (activateOnInstallParam.IndexOf('=') >= 0)
            {
                activateOnInstallParam = activateOnInstallParam.Substring(activateOnInstallParam.IndexOf('=') + 1).Trim();
                bool bValue = false;
                try
                {
                    bValue = Boolean.Parse(activateOnInstallParam);
                }
                catch
                {
                    bValue = false;
                }
                diagnosticString.AppendLine("Activate on install: " + bValue.ToString());
                if (bValue)
                {
                    // The activation result is only logged, never returned.
                    string result = ActivateOnInstall(licenseIdParam);
                    diagnosticString.AppendLine("Activate on install result: " + result);
                }
            }
            return "";
        }
        /// <summary>
        /// Sends the license id, the computer number and the assembly version to the activation
        /// server as a PHP-serialized Hashtable over a synchronous secure query. It then expects a
        /// Hashtable reply with ResultIndex, ResultText and DaysToAuthorize. A ResultIndex of "0"
        /// applies a dated license; any other value returns the server's text.
        /// </summary>
        private string ActivateOnInstall(string licenseID)
        {
            string serverURL = "http://activation.example/authenticate/authenticate.php";
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;

            Hashtable queryParams = new Hashtable();
            queryParams["LicenseID"] = licenseID;
            queryParams["ComputerID"] = lFile1.CPCompNo.ToString();
            // Fields not collected at install time are sent as empty strings.
            queryParams["SessionID"] = "";
            queryParams["Version"] = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            queryParams["Name"] = "";
            queryParams["Organization"] = "";
            queryParams["Email"] = "";
            queryParams["ActionType"] = "Activation";

            // The keys are copied into an ArrayList first, because setting a Hashtable value while
            // enumerating its live Keys collection makes the enumerator throw. Example: a
            // 60-character value is cut to its first 50 characters.
            foreach (string key in new ArrayList(queryParams.Keys))
                if (queryParams[key].ToString().Length > 50)
                    queryParams[key] = queryParams[key].ToString().Substring(0, 50);

            PHPSerializer serializer = new PHPSerializer();
            string serializedParams = serializer.Serialize(queryParams);

            SecurePHPQuery _secureServerQuery = new SecurePHPQuery();
            string serverResponse = _secureServerQuery.SendSync(serverURL, serializedParams);

            string resultIndex = "", resultText = "";
            int daysToAuthorize = -1;
            // A failed cast, a missing key (null ToString) or a non-numeric day count all end in
            // the same fixed error message.
            try
            {
                Hashtable serverResult = (Hashtable)serializer.Deserialize(serverResponse);
                resultIndex = serverResult["ResultIndex"].ToString();
                resultText = serverResult["ResultText"].ToString();
                daysToAuthorize = Int32.Parse(serverResult["DaysToAuthorize"].ToString());
            }
            catch (Exception)
            {
                return "Sorry, an error has occurred and we could not activate TorraVia. Please contact support@activation.example quoting error code 11.";
            }

            // Sets the same "D" mode as ActivateForNDays, with soft expiry at now plus the
            // server's day count in dd/MM/yyyy format. Unlike ActivateForNDays, it updates
            // last-used info only on file 2.
            if (resultIndex == "0")
            {
                lFile1.CPAdd(0, 0);
                lFile1.ExecutionsAllowed = 0;
                lFile1.ExpireMode = "D";
                lFile1.ExpireDateHard = "12/31/2050";
                DateTime _currentDateTime = DateTime.Now.AddDays(daysToAuthorize);
                lFile1.ExpireDateSoft = _currentDateTime.ToString("dd/MM/yyyy");
                lFile2.UpdateLastUsedInfo();
                return "Activated with " + daysToAuthorize + " days expiring on " + lFile1.ExpireDateSoft;
            }
            else
                return "Action unsuccessful: " + resultText;
        }

        /// <summary>
        /// Configures only file 2 and checks the library only on file 2. Last-used info is updated
        /// by InitializeLFile and then again here.
        /// </summary>
        public string InitializeLFile2(LFInfo lfInfo)
        {
            if (frmLFile.lFile2.LibTest(2054484709) != 2647366)
                return "Invalid license library.";
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            InitializeLFile(lFile2, lfInfo.LF2Password, lfInfo.LF2Name, 94093188, lfInfo.seed);
            lFile2.UpdateLastUsedInfo();
            return string.Empty;
        }

        /// <summary>
        /// Stamps file 2's user string 3 with the current time as DateTime.ToBinary text, and fills
        /// last-used info for any file still reading "0/0/0". In "S" mode it copies the remaining
        /// time from file 2's user number 3 into file 1.
        /// </summary>
        public string CheckClockTurnBack(LFInfo lfInfo)
        {
            string initString = InitializeLFiles(lfInfo);
            if (initString != "")
                return initString;
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            lFile2.SetUserString(3, DateTime.Now.ToBinary().ToString());
            if (lFile2.LastUsedDate == "0/0/0")
                lFile2.UpdateLastUsedInfo();
            if (lFile1.LastUsedDate == "0/0/0")
                lFile1.UpdateLastUsedInfo();
            if (lFile1.ExpireMode == "S")
                lFile1.ExecutionTimeAllowed = lFile2.GetUserNumber(3);
            // The nested ifs act as one condition. "Clock turned back" is reported only for a file
            // 1 that passes CPCheck(0), is not expired, is in "D" or "S" mode, and where either
            // file detects a turn-back.
            if (lFile1.CPCheck(0) == 1 && !lFile1.IsExpired)
                if (lFile1.ExpireMode == "D" || lFile1.ExpireMode == "S")
                    if (lFile1.IsClockTurnedBack || lFile2.IsClockTurnedBack)
                        return "Clock turned back";
            return "";
        }
        /// <summary>
        /// Runs ordered checks and returns the first failure code. 3001: CPCheck(0) is not 1. 3002:
        /// "D" mode and expired. 3003: "S" mode with no time left. 3004: "E" mode with the count
        /// above the allowance. 3005: a mode outside "D", "M", "S", "E" and "N". Example: in "E"
        /// with 10 allowed, a count of 10 passes and 11 fails.
        /// </summary>
        public string CheckLicenseValidAndActive(LFInfo lfInfo)
        {
            string initString = InitializeLFiles(lfInfo);
            if (initString != "")
            {
                diagnosticString.AppendLine("CheckLicenseValidAndActive initString: " + initString);
                return initString;
            }
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            diagnosticString.AppendLine("LF1 location: " + lFile1.LFName);
            diagnosticString.AppendLine("LF1 exists?: " + File.Exists(lFile1.LFName).ToString());
            string expireMode = "DMSEN";
            diagnosticString.AppendLine("LF1 expire mode: " + lFile1.ExpireMode);
            if (lFile1.CPCheck(0) != 1)
                return "License expired (code 3001)";
            if (lFile1.IsExpired && lFile1.ExpireMode == "D")
                return "License expired (code 3002)";
            if (lFile1.ExecutionTimeAllowed <= 0 && lFile1.ExpireMode == "S")
                return "License expired (code 3003)";
            if (lFile1.ExecutionCount > lFile1.ExecutionsAllowed && lFile1.ExpireMode == "E")
                return "License expired (code 3004)";
            // An empty ExpireMode passes this check, because IndexOf of an empty string returns 0.
            if (expireMode.IndexOf(lFile1.ExpireMode) < 0)
                return "License expired (code 3005)";
            return "";
        }
        /// <summary>
        /// Removes the license and returns a code "A-B". A encrypts the last four digits of the
        /// computer number with a fixed key. B encrypts the whole days elapsed since a fixed
        /// reference date. File 1 is then marked not activated.
        /// </summary>
        public string Deactivate(LFInfo lfInfo)
        {
            string initString = InitializeLFiles(lfInfo);
            if (initString != "")
                return initString;
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;

            lFile1.CPDelete(0);

            string computerCodeFull = lFile1.CPCompNo.ToString();
            // Math.Max keeps short numbers whole. Example: 1234567 gives 4567, and 123 gives 123.
            int computerCodePart = Int32.Parse(computerCodeFull.ToString().Substring(Math.Max(0, computerCodeFull.ToString().Length - 4)));

            long deactivationCode1 = lFile1.NEncrypt(computerCodePart, 875595);
            DateTime _currentDateTime = DateTime.Now;
            TimeSpan span = _currentDateTime.Subtract(new DateTime(1980, 1, 1));
            // The int cast truncates TotalDays to whole days.
            long deactivationCode2 = lFile1.NEncrypt((int)span.TotalDays, 2560);
            string deactivationCode =deactivationCode1.ToString() + "-" + deactivationCode2.ToString();

            // An allowance of -1 is what GetLicenseValidityString reads as not activated. The soft
            // expiry is set to yesterday.
            lFile1.ExecutionsAllowed = -1;
            lFile1.ExpireDateHard = "12/31/2050"; 
            _currentDateTime = DateTime.Now;
            _currentDateTime = _currentDateTime.AddDays(-1);
            lFile1.ExpireDateSoft = _currentDateTime.ToString("dd/MM/yyyy");
            lFile1.ResetLastUsedInfo();
            lFile2.ResetLastUsedInfo();
            return deactivationCode;
        }
        /// <summary>
        /// InitializeLFiles has already updated last-used info. Both files are then updated again
        /// here.
        /// </summary>
        public string UpdateLastUsedInfo(LFInfo lfInfo)
        {
            string initString = InitializeLFiles(lfInfo);
            if (initString != "")
                return initString;
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            
            lFile1.UpdateLastUsedInfo();
            lFile2.UpdateLastUsedInfo();
            return "";
        }
        /// <summary>
        /// Reads the count, adds one and writes it back, for example 4 to 5. This is the count the
        /// "E" checks compare with ExecutionsAllowed.
        /// </summary>
        public string IncrementExecutionCount(LFInfo lfInfo)
        {
            string initString = InitializeLFiles(lfInfo);
            if (initString != "")
                return initString;
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            int executionCount = lFile1.ExecutionCount;
            lFile1.ExecutionCount = ++executionCount;
            return "";
        }
        /// <summary>
        /// Reports "not activated" if CPCheck(0) fails or the allowance is negative. Otherwise the
        /// message follows the mode. "N" means unlimited. "D" depends on IsExpired. "E" shows runs
        /// left as allowance minus count. "S" shows minutes. Any other mode falls through to the
        /// not-activated text.
        /// </summary>
        public string GetLicenseValidityString(LFInfo lfInfo)
        {
            string initString = InitializeLFiles(lfInfo);
            if (initString != "")
                return initString;
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            diagnosticString.AppendLine("LF1 location: " + lFile1.LFName);
            diagnosticString.AppendLine("LF1 exists?: " + File.Exists(lFile1.LFName).ToString());
            if (lFile1.CPCheck(0) != 1 || lFile1.ExecutionsAllowed < 0)
                return "Your copy of TorraVia is not yet activated. Please choose an activation option below:";
            else
            {
                if (lFile1.ExpireMode == "N")
                    return "Your copy of TorraVia is activated with an unlimited licence.";
                else if (lFile1.ExpireMode == "D")
                {
                    if (!lFile1.IsExpired)
                        return "Your product is now activated and will expire on " + lFile1.ExpireDateSoft + ".";
                    else
                        return "Your product expired on " + lFile1.ExpireDateSoft + ". Please re-activate the product by choosing one of the options below:";
                }
                else if (lFile1.ExpireMode == "E")
                {
                    // Example: 10 allowed and 7 used leave 3; a result of 0 or less gives the
                    // maximum-use message.
                    int numberOfRunsRemaining = lFile1.ExecutionsAllowed - lFile1.ExecutionCount;
                    if (numberOfRunsRemaining > 0)
                        return "Your product is activated and can be used " + numberOfRunsRemaining + " more times. You can update the licence by entering a new code below:";
                    else
                        return "You have used TorraVia the maximum number of times. Please re-activate the product by entering a new code below:";
                }
                else if (lFile1.ExpireMode == "S")
                {
                    // Remaining time is read from file 2's user number 3, not from file 1's
                    // ExecutionTimeAllowed.
                    int timeRemaining = lFile2.GetUserNumber(3);
                    if (timeRemaining > 0)
                        return "Your product is now activated and will expire in " + timeRemaining + " minutes.";
                    else
                        return "Your trial licence has expired. Please re-activate the product by choosing one of the options below:";
                }
            }
            return "Your copy of TorraVia is not yet activated. Please choose an activation option below:";   
        }
        /// <summary>
        /// The license id goes in user string 6 of file 1, the slot GetLicenseID reads.
        /// </summary>
        public string SetLicenseID(LFInfo lfInfo, string licenseID)
        {
            string initString = InitializeLFiles(lfInfo);
            if (initString != "")
                return initString;
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            lFile1.SetUserString(6, licenseID);
            return "";
        }
        public string GetLicenseID(LFInfo lfInfo)
        {
            string initString = InitializeLFiles(lfInfo);
            if (initString != "")
                return initString;
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            return lFile1.GetUserString(6);
        }
        /// <summary>
        /// Returns user number 5 of file 1 when it is non-zero. Otherwise it returns the library's
        /// TCSessionCode, so a stored 0 falls back to the library value.
        /// </summary>
        public string GetSessionCode(LFInfo lfInfo)
        {
            string initString = InitializeLFiles(lfInfo);
            if (initString != "")
                return initString;
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            diagnosticString.AppendLine("Get SessionCode Call");
            diagnosticString.AppendLine("Lf1Name: " + lFile1.LFName);
            diagnosticString.AppendLine("LF1 exists before activation?: " + File.Exists(lFile1.LFName).ToString());
            diagnosticString.AppendLine("User number: " + lFile1.GetUserNumber(5));
            diagnosticString.AppendLine("Session code: " + lFile1.TCSessionCode.ToString());
            int tempSessionCode = lFile1.TCSessionCode;
            if (lFile1.GetUserNumber(5) != 0)
                tempSessionCode = lFile1.GetUserNumber(5);
            diagnosticString.AppendLine("Return value: " + tempSessionCode.ToString());
            return tempSessionCode.ToString();
        }
        /// <summary>
        /// Stores the code in user number 5, the slot GetSessionCode prefers. Storing 0 brings back
        /// the library's own code. The log line calls GetSessionCode, which reinitializes both
        /// files again.
        /// </summary>
        public string SetSessionCode(LFInfo lfInfo, int sessionCode)
        {
            string initString = InitializeLFiles(lfInfo);
            if (initString != "")
                return initString;
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            diagnosticString.AppendLine("sessionCode to set: " + sessionCode.ToString());
            diagnosticString.AppendLine("Lf1Name: " + lFile1.LFName);
            diagnosticString.AppendLine("LF1 exists before activation?: " + File.Exists(lFile1.LFName).ToString());
            lFile1.SetUserNumber(5, sessionCode);
            diagnosticString.AppendLine("User number: " + lFile1.GetUserNumber(5).ToString());
            diagnosticString.AppendLine("Session code: " + GetSessionCode(lfInfo).ToString());
            return "";
        }
        /// <summary>
        /// Returns the same computer number that ActivateOnInstall sends and GetTCode passes to
        /// TCode.
        /// </summary>
        public string GetComputerID(LFInfo lfInfo)
        {
            string initString = InitializeLFiles(lfInfo);
            if (initString != "")
                return initString;
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            return lFile1.CPCompNo.ToString();
        }
        /// <summary>
        /// An lfIndex of 0 selects file 1 and any other value selects file 2. The result is either
        /// the number as text or library-failure text.
        /// </summary>
        public string GetUserNumber(LFInfo lfInfo, int lfIndex, int numIndex)
        {
            string initString = InitializeLFiles(lfInfo);
            if (initString != "")
                return initString;
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            if (lfIndex != 0)
                return lFile2.GetUserNumber(numIndex).ToString();
            else
                return lFile1.GetUserNumber(numIndex).ToString();
        }
        /// <summary>
        /// Same file selection as GetUserNumber: 0 for file 1, anything else for file 2.
        /// </summary>
        public string SetUserNumber(LFInfo lfInfo, int lfIndex, int numIndex, int value)
        {
            string initString = InitializeLFiles(lfInfo);
            if (initString != "")
                return initString;
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            if (lfIndex == 0)
                lFile1.SetUserNumber(numIndex, value);
            else
                lFile2.SetUserNumber(numIndex, value);
            return "";
        }
        /// <summary>
        /// Sets "D" mode with soft expiry at now plus nDaysToAuthorize, so a negative count gives a
        /// past date. The validity check at the end is only logged. Once initialization succeeds,
        /// the method returns an empty string.
        /// </summary>
        public string ActivateForNDays(LFInfo lfInfo, int nDaysToAuthorize)
        {
            string initString = InitializeLFiles(lfInfo);
            diagnosticString.AppendLine("ActivateForNDays init result: " + initString);
            if (initString != "")
                return initString;
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            diagnosticString.AppendLine("Attempting to activate for n days: " + nDaysToAuthorize.ToString());
            lFile1.CPAdd(0, 0);
            lFile1.ExecutionsAllowed = 0;
            lFile1.ExpireMode = "D";
            lFile1.ExpireDateHard = "12/31/2050";
            DateTime _currentDateTime = DateTime.Now.AddDays(nDaysToAuthorize);
            lFile1.ExpireDateSoft = _currentDateTime.ToString("dd/MM/yyyy");
            lFile1.UpdateLastUsedInfo();
            lFile2.UpdateLastUsedInfo();
            diagnosticString.AppendLine("Expire date: " + lFile1.ExpireDateSoft);
            diagnosticString.AppendLine("Expire date hard: " + lFile1.ExpireDateHard);
            diagnosticString.AppendLine("Expire mode: " + lFile1.ExpireMode);
            string licenceResult = CheckLicenseValidAndActive(lfInfo);
            diagnosticString.AppendLine("Current license validity: " + licenceResult);
            return "";
        }
        /// <summary>
        /// The out values get defaults before initialization, so they hold defined values even when
        /// library-failure text is returned.
        /// </summary>
        public string GetExpiryData(LFInfo lfInfo, out bool isExpired, out string expireMode, out string expireDaySoft, out int executionTimeAllowed)
        {
            isExpired    = false;
            expireMode   = "";
            expireDaySoft= "";
            executionTimeAllowed = 0;
            string initString = InitializeLFiles(lfInfo);
            if (initString != "")
                return initString;
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            isExpired = lFile1.IsExpired;
            expireMode = lFile1.ExpireMode;
            expireDaySoft = lFile1.ExpireDateSoft;
            executionTimeAllowed = lFile1.ExecutionTimeAllowed;
            return "";
        }

        /// <summary>
        /// Reset at the start of GetTCode and set true at the end of the Trigger handler. EventNum
        /// and EventData keep the most recent event.
        /// </summary>
        public bool isTCodeReceived = false;
        public int EventNum = 0;
        public int EventData = 0;
        /// <summary>
        /// Holds the LFInfo passed to the latest GetTCode call.
        /// </summary>
        LFInfo lfInfo;
        /// <summary>
        /// Attaches the Trigger handler and then passes the keys, session code and computer number
        /// to TCode. Any resulting license change happens in LFile1_Trigger. The method returns an
        /// empty string whatever registerResult holds, so callers read isTCodeReceived and EventNum
        /// for the outcome.
        /// </summary>
        public string GetTCode(LFInfo lfInfo, int RegKey1, int RegKey2, int SessionCode)
        {
            isTCodeReceived = false;
            string initString = InitializeLFiles(lfInfo);
            if (initString != "")
                return initString;
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            diagnosticString.AppendLine ("RegKey1: " + RegKey1.ToString () + " RegKey2: " + RegKey2.ToString () + " SessionCode: "  + SessionCode.ToString());
            diagnosticString.AppendLine ("Lf1Name: " + lFile1.LFName);
            diagnosticString.AppendLine ("Lf2Name: " + lFile2.LFName);
            int computerCode = lFile1.CPCompNo;
            int registerResult = 0;
            this.lfInfo = lfInfo;
            lFile1.Trigger += new SKCLNET.LFile.__Delegate_Trigger(LFile1_Trigger);
            lFile1.TCode(RegKey1, RegKey2, SessionCode, computerCode, ref registerResult);
            
            return "";
        }
        /// <summary>
        /// Applies a license change by event number. 1 is unlimited "N". 2 is "D", expiring
        /// event_data + 1 days from now, so 30 gives 31. 3 is "E", with event_data runs and the
        /// count reset. 4 deletes the license and sets the allowance to -1. 5 is "S", with
        /// event_data stored in file 1 and in file 2's user number 3.
        /// </summary>
        void LFile1_Trigger(int event_num, int event_data)
        {            
            SKCLNET.LFile lFile1 = frmLFile.lFile1;
            SKCLNET.LFile lFile2 = frmLFile.lFile2;
            diagnosticString.AppendLine("Trigger event: " + event_num.ToString());
            switch (event_num)
            {
                case 1:
                    lFile1.CPAdd(0, 0);
                    lFile1.ExecutionsAllowed = 0;
                    lFile1.ExpireMode = "N";
                    lFile2.UpdateLastUsedInfo();
                    break;
                case 2:
                    diagnosticString.AppendLine("LF1 exists before activation?: " + File.Exists(lFile1.LFName).ToString());
                    lFile1.CPAdd(0, 0);
                    lFile1.ExecutionsAllowed = 0;
                    lFile1.ExpireMode = "D";
                    lFile1.ExpireDateHard = "12/31/2050";
                    DateTime _currentDateTime = DateTime.Now;
                    _currentDateTime = _currentDateTime.AddDays(event_data + 1);
                    lFile1.ExpireDateSoft = _currentDateTime.ToString("dd/MM/yyyy");
                    lFile1.UpdateLastUsedInfo();
                    lFile2.UpdateLastUsedInfo();
                    diagnosticString.AppendLine("LF1 exists after activation?: " + File.Exists(lFile1.LFName).ToString());
                 break;
                case 3:
                    lFile1.CPAdd(0, 0);
                    lFile1.ExpireMode = "E";
                    lFile1.ExecutionsAllowed = event_data;
                    lFile1.ExecutionCount = 0;
                    lFile2.UpdateLastUsedInfo();
                    break;
                case 4:
                    lFile1.CPDelete(0);
                    lFile1.ExecutionsAllowed = -1;
                    lFile2.UpdateLastUsedInfo();
                    break;
                case 5:
                    lFile1.CPAdd(0, 0);
                    lFile1.ExpireMode = "S";
                    lFile1.ExecutionTimeAllowed = event_data;
                    lFile1.ExecutionCount = 0;
                    // File 2's user number 3 is the value later read by GetLicenseValidityString
                    // and CheckClockTurnBack.
                    lFile2.SetUserNumber(3, event_data);
                    lFile2.UpdateLastUsedInfo();
                    break;
                default:
                    break;
            }
            // Recorded for every event, including numbers that changed nothing.
            EventNum = event_num;
            EventData = event_data;
            isTCodeReceived = true;
        }
        /// <summary>
        /// Tests whether the license directory is writable by writing a fixed-name text file,
        /// reading it back and deleting it. It only logs the results. A missing directory is logged
        /// and not created.
        /// </summary>
        private void CheckCanWriteToLocation(string nameOfLfFile)
        {
            string nameOfDirectory = Path.GetDirectoryName(nameOfLfFile);
            diagnosticString.AppendLine("Checking can write to location: " + nameOfDirectory);
            if (!Directory.Exists(nameOfDirectory))
            {
                diagnosticString.AppendLine("Directory does not exist: " + nameOfDirectory);
                return;
            }
            string nameOfCheckFile = nameOfDirectory + "\\CityCADaux.txt";
            if (File.Exists(nameOfCheckFile))
            {
                try
                {
                    File.Delete(nameOfCheckFile);
                }
                catch{ }
                diagnosticString.AppendLine("Deleting: TorraViaaux.txt");
            }
            // Any write or read failure is caught and logged with its message. Delete failures are
            // ignored.
            try
            {
                StreamWriter sw = new StreamWriter(nameOfCheckFile);
                sw.WriteLine("Test out");
                sw.Flush();
                sw.Close();
                diagnosticString.AppendLine("Can write to location?: " + File.Exists(nameOfCheckFile).ToString());
                string contents = File.ReadAllText(nameOfCheckFile);
                diagnosticString.AppendLine("File contents: " + contents);
                try
                {
                    File.Delete(nameOfCheckFile);
                }
                catch { }
            }
            catch (Exception ex)
            {
                diagnosticString.AppendLine("Cannot write to location: " + ex.Message);
            }
        }
    }
}
