// Stand-in for the commercial SKCLNET licence-file library (namespace SKCLNET), which cannot be had.
// It holds only the members TorraVia.Authentication calls, and it refuses: LibTest never answers
// the library check, no copy protection entry is ever present (CPCheck 0), every licence reads as
// expired, TCode accepts no code and raises no Trigger, and no licence file is opened, read or
// written. Properties only keep the values they are given.
namespace SKCLNET
{
	public enum SKLFOPENFLAGS { skLFOccupyDongle }

	public enum SKLFTYPES { skLFRotativeFile }

	/// <summary>A licence file component, placed on a form by the designer.</summary>
	public class LFile : System.Windows.Forms.Control
	{
		public delegate void __Delegate_Trigger(int event_num, int event_data);

		/// <summary>Raised when a trigger code is accepted; the stand-in accepts none.</summary>
		public event __Delegate_Trigger Trigger;

		// Designer settings, kept only.
		public int CPAlgorithm { get; set; }
		public string CPAlgorithmDrive { get; set; } = "";
		public string DateFormat { get; set; } = "";
		public bool EZTrial { get; set; }
		public bool UseEZTrigger { get; set; }
		public bool UseLastUsedTime { get; set; }
		public int InstallCount { get; set; }
		public int InstallsAllowed { get; set; }
		public SKLFOPENFLAGS LFOpenFlags { get; set; }
		public SKLFTYPES LFType { get; set; }
		public string SemPath { get; set; } = "";
		public string SemPrefix { get; set; } = "";

		// Licence settings, kept only: nothing is opened or saved.
		public string LFPassword { private get; set; } = "";
		public string LFName { get; set; } = "";
		public int TCSeed { private get; set; }
		public int TCRegKey2Seed { private get; set; }
		public int ExecutionsAllowed { get; set; }
		public int ExecutionCount { get; set; }
		public int ExecutionTimeAllowed { get; set; }
		public string ExpireMode { get; set; } = "";
		public string ExpireDateHard { get; set; } = "";
		public string ExpireDateSoft { get; set; } = "";

		/// <summary>Library check: the real library answers a fixed reply; the stand-in answers 0, so the check fails.</summary>
		public int LibTest(int value) { return 0; }

		/// <summary>Copy protection check: 1 would mean this computer holds an activation.</summary>
		public int CPCheck(int entry) { return 0; }
		public int CPAdd(int entry, int value) { return 0; }
		public int CPDelete(int entry) { return 0; }
		public int CPCompNo { get { return 0; } }

		/// <summary>Trigger code entry: no code is accepted and no Trigger is raised.</summary>
		public int TCode(int regKey1, int regKey2, int sessionCode, int computerCode, ref int registerResult) { return 0; }
		public int TCSessionCode { get { return 0; } }

		/// <summary>"0/0/0": no last use recorded.</summary>
		public string LastUsedDate { get { return "0/0/0"; } }
		public void UpdateLastUsedInfo() { }
		public void ResetLastUsedInfo() { }

		public bool IsExpired { get { return true; } }
		public bool IsClockTurnedBack { get { return false; } }

		public int GetUserNumber(int index) { return 0; }
		public void SetUserNumber(int index, int value) { }
		public string GetUserString(int index) { return ""; }
		public void SetUserString(int index, string value) { }
		public int NEncrypt(int value, int seed) { return 0; }
	}
}
