/*
 * Holds the options for a generated report: three title lines and the body text with their fonts
 * and colours, a report timestamp, and one include flag per report section. Save writes everything
 * as attributes of one ReportSettingsData element and passes the fonts to Utils.XML.SaveXML. Load
 * reads the same names back from a reader positioned on that element. Colours are stored as ARGB
 * integers and the timestamp as a file time.
 */
using System;
using System.Drawing;
using System.Xml;

namespace TorraVia.DataStructures.Reporting
{
	/// <summary>
	/// Data regarding Report Settings.
	/// </summary>
	public class ReportSettingsData
	{
		public bool isAddTitle = true;
		public string Title1Text = "";
		public string Title2Text = "";
		public string Title3Text = "";
		public Font Title1Font;
		public Font Title2Font;
		public Font Title3Font;
		public Color Title1Color = Color.Black;
		public Color Title2Color = Color.Black;
		public Color Title3Color = Color.Black;
		public Color MainTextColor = Color.Black;
		public Font MainTextFont;		
		/// <summary>
		/// The constructor sets this field again, so both give the time the object was created.
		/// </summary>
		public DateTime ReportDateTime = DateTime.Now;

		public bool isIncludeAppraisalSummary = true;
		public bool isIncludeIntroduction = true;
		public bool isIncludeLandUseSummary = true;
		public bool isIncludeResidentialSummary = true;
		public bool isIncludeDetailedSchedule = true;
		/// <summary>
		/// This is the only section flag with no initializer, so it starts false while all the
		/// others start true.
		/// </summary>
		public bool isIncludeDetailedScheduleGroupElementsWithSameName;
		public bool isIncludeActivity = true;
		public bool isIncludeEnvironment = true;
		public bool isIncludeLiveability = true;
		public bool isIncludeMovement = true;
		public bool isIncludeAppraisalSummary2 = true;
		public bool isIncludeGFA = true;
		public bool isIncludeNFA = true;
		/// <summary>
		/// Default fonts are Arial 22, 14 and 12 bold for the three titles and plain Arial 12 for
		/// the body text.
		/// </summary>
		public ReportSettingsData()
		{
			Title1Font = new Font("Arial",22,FontStyle.Bold);
			Title2Font = new Font("Arial",14,FontStyle.Bold);
			Title3Font = new Font("Arial",12,FontStyle.Bold);
			MainTextFont = new Font("Arial",12);
			ReportDateTime = DateTime.Now;
		}		
		public void Save(XmlTextWriter writer)
		{
			writer.WriteStartElement("ReportSettingsData");
			writer.WriteAttributeString("isAddTitle",isAddTitle.ToString());
			writer.WriteAttributeString("Title1Text",Title1Text.ToString());
			writer.WriteAttributeString("Title2Text",Title2Text.ToString());
			writer.WriteAttributeString("Title3Text",Title3Text.ToString());
			// ToArgb packs alpha and RGB into one int. For example, opaque black is written as
			// -16777216, and Load rebuilds it with Color.FromArgb.
			writer.WriteAttributeString("Title1Color",Title1Color.ToArgb().ToString());
			writer.WriteAttributeString("Title2Color",Title2Color.ToArgb().ToString());
			writer.WriteAttributeString("Title3Color",Title3Color.ToArgb().ToString());
			Utils.XML.SaveXML("Title1Font",Title1Font,writer);
			Utils.XML.SaveXML("Title2Font",Title2Font,writer);
			Utils.XML.SaveXML("Title3Font",Title3Font,writer);
			writer.WriteAttributeString("MainTextColor",MainTextColor.ToArgb().ToString());
			Utils.XML.SaveXML("MainTextFont",MainTextFont,writer);
			// Stored as a Windows file time, a long count of 100-nanosecond intervals since 1601
			// UTC, and read back with DateTime.FromFileTimeUtc.
			writer.WriteAttributeString("ReportDateTime",ReportDateTime.ToFileTimeUtc().ToString());
			writer.WriteAttributeString("isIncludeAppraisalSummary",isIncludeAppraisalSummary.ToString());
			writer.WriteAttributeString("isIncludeIntroduction",isIncludeIntroduction.ToString());
			writer.WriteAttributeString("isIncludeLandUseSummary",isIncludeLandUseSummary.ToString());
			writer.WriteAttributeString("isIncludeResidentialSummary",isIncludeResidentialSummary.ToString());
			writer.WriteAttributeString("isIncludeDetailedSchedule",isIncludeDetailedSchedule.ToString());
			writer.WriteAttributeString("isIncludeDetailedScheduleGroupElementsWithSameName",isIncludeDetailedScheduleGroupElementsWithSameName.ToString());
			writer.WriteAttributeString("isIncludeActivity",isIncludeActivity.ToString());
			writer.WriteAttributeString("isIncludeEnvironment",isIncludeEnvironment.ToString());
			writer.WriteAttributeString("isIncludeLiveability",isIncludeLiveability.ToString());
			writer.WriteAttributeString("isIncludeMovement",isIncludeMovement.ToString());
			writer.WriteAttributeString("isIncludeAppraisalSummary2",isIncludeAppraisalSummary2.ToString());
			writer.WriteAttributeString("isIncludeGFA",isIncludeGFA.ToString());
			writer.WriteAttributeString("isIncludeNFA", isIncludeNFA.ToString());
			writer.WriteEndElement();
		}
		/// <summary>
		/// Reads in the same order Save writes, inside one try block. The first attribute that is
		/// missing or won't parse ends the block without an error, and that field and every later
		/// one in the block keep their current values. For example, a file with no
		/// isIncludeDetailedSchedule attribute leaves that flag and the six after it unchanged.
		/// </summary>
		public void Load(XmlReader reader)
		{
			try
			{
				isAddTitle = bool.Parse(reader["isAddTitle"]);
				Title1Text = reader["Title1Text"];
				Title2Text = reader["Title2Text"];
				Title3Text = reader["Title3Text"];
				// The indexer returns null for an absent attribute. The titles fall back to empty
				// strings here instead of ending the block.
				if (Title1Text == null)
				{
					Title1Text = "";
				}
				if (Title2Text == null)
				{
					Title2Text = "";
				}
				if (Title3Text == null)
				{
					Title3Text = "";
				}
				Title1Color = Color.FromArgb(int.Parse(reader["Title1Color"]));
				Title2Color = Color.FromArgb(int.Parse(reader["Title2Color"]));
				Title3Color = Color.FromArgb(int.Parse(reader["Title3Color"]));
				Title1Font = Utils.XML.LoadFont("Title1Font",reader);
				Title2Font = Utils.XML.LoadFont("Title2Font",reader);
				Title3Font = Utils.XML.LoadFont("Title3Font",reader);
				MainTextColor = Color.FromArgb(int.Parse(reader["MainTextColor"]));
				MainTextFont = Utils.XML.LoadFont("MainTextFont",reader);
				ReportDateTime = DateTime.FromFileTimeUtc(long.Parse(reader["ReportDateTime"]));
				isIncludeAppraisalSummary = bool.Parse(reader["isIncludeAppraisalSummary"]);
				isIncludeIntroduction = bool.Parse(reader["isIncludeIntroduction"]);
				isIncludeLandUseSummary = bool.Parse(reader["isIncludeLandUseSummary"]);
				// This flag has its own try, so a file without it sets the flag to true and the
				// outer block goes on to the later flags.
				try
				{
					isIncludeResidentialSummary = bool.Parse(reader["isIncludeResidentialSummary"]);
				}
				catch
				{
					isIncludeResidentialSummary = true;
				}
				isIncludeDetailedSchedule = bool.Parse(reader["isIncludeDetailedSchedule"]);
				isIncludeDetailedScheduleGroupElementsWithSameName = bool.Parse(reader["isIncludeDetailedScheduleGroupElementsWithSameName"]);
				isIncludeActivity = bool.Parse(reader["isIncludeActivity"]);
				isIncludeEnvironment = bool.Parse(reader["isIncludeEnvironment"]);
				isIncludeLiveability = bool.Parse(reader["isIncludeLiveability"]);
				isIncludeMovement = bool.Parse(reader["isIncludeMovement"]);
				isIncludeAppraisalSummary2 = bool.Parse(reader["isIncludeAppraisalSummary2"]);
			}
			catch{}
			// This is a separate block, so GFA and NFA are still read when the first block stopped
			// early. A missing isIncludeGFA also leaves isIncludeNFA unread.
			try
			{
				isIncludeGFA = bool.Parse(reader["isIncludeGFA"]);
				isIncludeNFA = bool.Parse(reader["isIncludeNFA"]);
			}
			catch { }
		}
	}
}
