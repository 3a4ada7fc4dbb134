/*
 * Tests data stored beside a model: custom variables merged from an imported project, custom land
 * uses and custom data carried in a resource file, views and coordinate settings, and report
 * settings with city information. Variable builds a variable description. SaveModel writes an
 * empty model as a one-item resource list, zipped or plain, and the tests then read other parts
 * back out of that file. Tests that change the shared CustomLandUsesLibraryData.Instance or
 * CustomData.Instance undo those changes in finally blocks.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using SharpDX;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Custom;
using TorraVia.DataStructures.GlobalObjects;
using TorraVia.DataStructures.Reporting;
using TorraVia.DataStructures.URBResource;
using Xunit;
using Color = System.Drawing.Color;

namespace TorraVia.Tests.Editing
{
	public class LibraryFileTests
	{
		static string TempFile() { return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()); }

		/// <summary>
		/// choices only matters for StringArray variables; for the other types it is passed as an
		/// empty array.
		/// </summary>
		static CustomVariableDesciptionData Variable(string name, long id, CustomVariableDesciptionData.CustomDataTypes type, params string[] choices)
		{
			return new CustomVariableDesciptionData { Name = name, ID = id, DataType = type, StringArrayChoices = choices };
		}

		/// <summary>
		/// The land-use and custom-data tests show that the saved file also carries the program's
		/// current shared library and custom variables, even though the model itself is empty.
		/// </summary>
		static void SaveModel(string file, bool isZipped)
		{
			URBResourceList list = new URBResourceList();
			list.Add(new URBResource { type = URBResource.URBResourceType.ImportURBFile, loadedMainData = new MainDataStructure() });
			list.Save(file, isZipped);
		}

		// Variables of an imported project join the core by name when their description matches,
		// get a new name when it differs, and a new ID when theirs is taken; the imported values follow.
		[Fact]
		public void CustomVariablesOfAnImportedProjectAreMerged()
		{
			CustomData core = new CustomData(), added = new CustomData();
			core.UserCustomVariables.Add(Variable("Rating", 100, CustomVariableDesciptionData.CustomDataTypes.Double));
			core.UserCustomVariables.Add(Variable("Tenure", 200, CustomVariableDesciptionData.CustomDataTypes.StringArray, "Own", "Rent"));
			added.UserCustomVariables.Add(Variable("Heritage", 100, CustomVariableDesciptionData.CustomDataTypes.Bool));
			added.UserCustomVariables.Add(Variable("Rating", 300, CustomVariableDesciptionData.CustomDataTypes.Double));
			added.UserCustomVariables.Add(Variable("Tenure", 400, CustomVariableDesciptionData.CustomDataTypes.StringArray, "Own", "Rent", "Shared"));
			MainDataStructure addedModel = new MainDataStructure();
			// The single route gives the imported model something to hold values. Its
			// CustomVariables are first aligned with the added descriptions, so values exist for
			// IDs 100 and 300.
			NetworkEditingTests.Draw(addedModel, 0, 0, 100, 0);
			CustomVariableDataCollection values = addedModel.Routes[0].CustomVariables;
			values.UpdateWithCustomVariableDesciptionCollectionData(added.UserCustomVariables);
			values.GetCustomVariableDataFromDescriptionID(100).Value = true;
			values.GetCustomVariableDataFromDescriptionID(300).Value = 2.5;

			// Traced against the asserts: Rating matches by name and description, so it keeps core
			// ID 100, and the value 2.5 moves from 300 to 100. Heritage is new, but its ID 100 is
			// taken, so it gets a fresh ID. Tenure has a third choice, so it becomes "Tenure (2)"
			// and keeps its free ID 400.
			CustomData.MergeCustomData(new MainDataStructure(), core, addedModel, added);
			Assert.Equal(new[] { "Rating", "Tenure", "Heritage", "Tenure (2)" }, core.UserCustomVariables.Cast<CustomVariableDesciptionData>().Select(v => v.Name));
			long heritageID = core.UserCustomVariables["Heritage"].ID;
			Assert.NotEqual(100, heritageID);
			Assert.Equal(400, core.UserCustomVariables["Tenure (2)"].ID);
			// ID 100 now means Rating, so it reads 2.5, and Heritage's true value is found under
			// its new ID.
			Assert.Equal(2.5, values.GetCustomVariableDataFromDescriptionID(100).DoubleValue);
			Assert.True(values.GetCustomVariableDataFromDescriptionID(heritageID).BoolValue);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void CustomLandUsesAreReadFromAModelFile(bool isZipped)
		{
			// The shared library is used because the saved file takes its land uses from it; the
			// finally block removes the entry again.
			CustomLandUsesLibraryData library = CustomLandUsesLibraryData.Instance;
			CustomLandUsesLibraryData.CustomLandUseData use = new CustomLandUsesLibraryData.CustomLandUseData { ID = library.NewLandUseID(), Name = "Corner Shop", SubType = CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Retail };
			use.DefaultFloorData.UnitFloorArea = 77;
			library.Add(use.ID, use);
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, "model.urb");
			try
			{
				SaveModel(file, isZipped);
				CustomLandUsesLibraryData loaded = CustomLandUsesLibraryData.LoadCustomLandUsesFromFile(file, isZipped);
				CustomLandUsesLibraryData.CustomLandUseData read = loaded.GetLandUseFromName("Corner Shop");
				Assert.Equal((use.ID, use.SubType, 77.0), (read.ID, read.SubType, read.DefaultFloorData.UnitFloorArea));
				// Reading must leave no extra files in the directory.
				Assert.Equal(new[] { file }, Directory.GetFiles(dir));
				// A missing file throws FileNotFoundException rather than returning an empty
				// library.
				Assert.Throws<FileNotFoundException>(() => CustomLandUsesLibraryData.LoadCustomLandUsesFromFile(Path.Combine(dir, "missing.urb"), isZipped));
			}
			finally
			{
				library.DeleteID(use.ID);
				Directory.Delete(dir, true);
			}
		}

		// A resource file keeps the custom data it was saved with, while loading it leaves the
		// program's own custom data as it was.
		[Fact]
		public void UrbResourceKeepsItsCustomDataApart()
		{
			string file = TempFile();
			// own is the live collection inside the shared CustomData, so clearing and refilling
			// it changes what the program holds.
			CustomVariableDesciptionCollectionData own = CustomData.Instance.UserCustomVariables;
			try
			{
				own.Add(Variable("Saved", 1, CustomVariableDesciptionData.CustomDataTypes.Bool));
				SaveModel(file, false);
				own.Clear();
				own.Add(Variable("Current", 2, CustomVariableDesciptionData.CustomDataTypes.Bool));

				URBResourceList list = new URBResourceList();
				list.Load(file, false);
				// The loaded resource keeps "Saved" in its own custom data, while the shared set
				// still holds only "Current". So loading does not overwrite the program's
				// variables.
				Assert.Equal("Saved", list[0].loadedCustomData.UserCustomVariables[0].Name);
				Assert.Equal(new[] { "Current" }, own.Cast<CustomVariableDesciptionData>().Select(v => v.Name));
			}
			finally
			{
				own.Clear();
				File.Delete(file);
			}
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ViewsAndCoordinatesAreReadFromAFile(bool isZipped)
		{
			MainDataStructure m = new MainDataStructure();
			m.Settings.CoordinateSettings.NorthAzimuth = 30;
			m.Settings.CoordinateSettings.ZeroPoint = new Vector3(10, 20, 0);
			ViewData views = new ViewData();
			// View 6 has the same Position and LookAt, so it has no direction. The name of view 5
			// comes from GetNewViewName.
			views.Add(new ViewData.ViewPoint { ID = 5, Name = views.GetNewViewName(), Position = new Vector3(1, 2, 3), LookAt = new Vector3(4, 5, 6) });
			views.Add(new ViewData.ViewPoint { ID = 6, Name = "Nowhere", Position = new Vector3(1, 1, 1), LookAt = new Vector3(1, 1, 1) });
			StringBuilder xml = new StringBuilder();
			using (XmlTextWriter writer = new XmlTextWriter(new StringWriter(xml)))
			{
				// Views are written after the model inside a Project root, and this is the layout
				// that LoadViewsFromFile reads below.
				writer.WriteStartElement("Project");
				m.Save(writer, "");
				views.Save(writer);
				writer.WriteEndElement();
			}
			ViewData reloaded = new ViewData();
			using (XmlReader reader = XmlReader.Create(new StringReader(xml.ToString())))
			{
				// ReadToFollowing moves the reader past the model and onto the ViewData element.
				reader.ReadToFollowing("ViewData");
				reloaded.Load(reader);
			}
			Assert.Equal(new[] { "Default View", "Top Down View", "View 1" }, reloaded.Cast<ViewData.ViewPoint>().Select(v => v.Name));	// no direction: dropped

			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, "views.xml");
			// The same XML is written to disk, through GZipStream when zipped, so the file reader
			// can be tested on both forms.
			byte[] bytes = Encoding.UTF8.GetBytes(xml.ToString());
			using (Stream s = File.Create(file))
			using (Stream z = isZipped ? new GZipStream(s, CompressionMode.Compress) : s)
				z.Write(bytes, 0, bytes.Length);

			// This returns the views together with the azimuth and zero point from the model's
			// coordinate settings. It is expected to give four views, one more than Load gave
			// above.
			ViewData fromFile = ViewData.LoadViewsFromFile(file, isZipped, out float azimuth, out Vector3 zero, out Vector3 centre);
			Assert.Equal(4, fromFile.Count);
			Assert.Equal(new Vector3(4, 5, 6), fromFile.GetViewPointFromID(5).LookAt);
			Assert.Equal((30f, new Vector3(10, 20, 0)), (azimuth, zero));
			Assert.Equal(new[] { file }, Directory.GetFiles(dir));
			// ThrowsAny also accepts subclasses of IOException, such as a missing-file exception.
			Assert.ThrowsAny<IOException>(() => ViewData.LoadViewsFromFile(Path.Combine(dir, "missing.xml"), isZipped, out azimuth, out zero, out centre));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ReportSettingsAndCityInformationAreSavedAndLoaded()
		{
			// Every field set here differs from the new ReportSettingsData it is compared against.
			// isIncludeGFA is left alone and is expected to load as true.
			ReportSettingsData settings = new ReportSettingsData { Title1Text = "Masterplan", Title2Color = Color.Red, isIncludeMovement = false, isIncludeNFA = false, ReportDateTime = new DateTime(2020, 5, 1, 12, 0, 0, DateTimeKind.Utc) };
			// The font is rebuilt from the current family so that only size and style change.
			settings.MainTextFont = new Font(settings.MainTextFont.FontFamily, 9.5f, FontStyle.Italic);
			CityInformationCollectionData info = new CityInformationCollectionData();
			info.Add(new CityInformationData { Name = "Client", Value = "Council" });
			// The second "Client" and the "Status" entry both have no value. The final assertion
			// shows that the empty duplicate is dropped while the empty unique name is kept.
			info.Add(new CityInformationData { Name = "Client" });
			info.Add(new CityInformationData { Name = "Status" });
			StringBuilder xml = new StringBuilder();
			using (XmlTextWriter writer = new XmlTextWriter(new StringWriter(xml)))
			{
				writer.WriteStartElement("Report");
				settings.Save(writer);
				info.Save(writer);
				writer.WriteEndElement();
			}

			ReportSettingsData loaded = new ReportSettingsData();
			CityInformationCollectionData loadedInfo = new CityInformationCollectionData();
			using (XmlReader reader = XmlReader.Create(new StringReader(xml.ToString())))
			{
				// Both loaders share one reader; ReadToFollowing moves forward to each element in
				// the order it was written.
				reader.ReadToFollowing("ReportSettingsData");
				loaded.Load(reader);
				reader.ReadToFollowing("CityInformationCollectionData");
				loadedInfo.Load(reader);
			}
			Assert.Equal(("Masterplan", Color.Red.ToArgb(), false, false, true), (loaded.Title1Text, loaded.Title2Color.ToArgb(), loaded.isIncludeMovement, loaded.isIncludeNFA, loaded.isIncludeGFA));
			Assert.Equal((9.5f, FontStyle.Italic), (loaded.MainTextFont.Size, loaded.MainTextFont.Style));
			Assert.Equal(settings.ReportDateTime, loaded.ReportDateTime);
			// An empty value under a name already given is dropped.
			Assert.Equal(new[] { "Client:Council", "Status:" }, loadedInfo.Cast<CityInformationData>().Select(i => i.Name + ":" + i.Value));
		}
	}
}
