/*
 * Checks that a whole model survives being written out and read back in several ways. BuildModel
 * fills a MainDataStructure with crossing routes, a block, a tree, a city item and two general
 * objects that share one library mesh. Summary flattens the parts these tests compare into one
 * string, so two models count as equal when their summaries match. The model goes through XML save
 * and load, an undo snapshot restored in place, and a resource file opened the way
 * MainForm.LoadModel opens it. Two more tests read settings written in an older attribute layout
 * and size an image from a temporary PNG.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using SharpDX;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.GeneralObjects;
using TorraVia.DataStructures.GlobalObjects;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.Settings;
using TorraVia.DataStructures.URBResource;
using TorraVia;
using Xunit;

namespace TorraVia.Tests.DataStructures
{
	public class MainDataStructureTests
	{
		// Two crossing routes (split into four at the crossing), a building block with a floor, a tree and a city item.
		static MainDataStructure BuildModel()
		{
			MainDataStructure m = new MainDataStructure();
			// Both routes are added with a snap radius of 1.0. The second crosses the first at the
			// origin, which is why the first test expects four routes and five nodes: four outer
			// ends plus the shared crossing node.
			m.Routes.AddNewRoute(new RouteData { Name = "Main", Notes = "Resurface", ShowTrees = false, fromPosition = new Vector3(-50, 0, 0), toPosition = new Vector3(50, 0, 0) }, m.Nodes, 1.0);
			m.Routes.AddNewRoute(new RouteData { Name = "Cross", fromPosition = new Vector3(0, -50, 0), toPosition = new Vector3(0, 50, 0) }, m.Nodes, 1.0);
			// The first floor gets a use and an electrical value so that Summary can show whether
			// floor data survives.
			BlockData block = new BlockData { ID = m.Blocks.NewBlockID(), Name = "Block A" };
			block.Floors[0].Use = FloorData.UseTypes.A1Retail;
			block.Floors[0].ResourcePerArea.Electrical = 2.5f;
			m.Blocks.Add(block);
			m.Trees.Add(new TreeData { ID = m.Trees.NewTreeID(), Name = "Oak", Position = new Vector3(5, 5, 0) });
			m.CityItems.AddNew(new CityItemData { ID = 77, Name = "Kiosk" });
			// A library (file) mesh that only a general object uses is kept with the model.
			m.CityObjectMeshesFile.Add(new CityObjectMeshData { ID = 5, Name = "Bench" });
			// Both general objects point at mesh 5 with isMeshEmbedded false, so GetMesh in
			// Summary has to find the mesh in the model's file mesh list. A mesh that is not found
			// shows up as an empty name after the colon.
			m.GeneralObjects.Add(new GeneralObjectData { ID = 9, MeshID = 5, isAppearanceDefault = false, isMeshEmbedded = false });
			m.GeneralObjects.Add(new GeneralObjectData { ID = 10, MeshID = 5, isAppearanceDefault = false, isMeshEmbedded = false });
			// A setting is included so Summary covers settings too; the undo test changes it to
			// Phase and expects this value back.
			m.Settings.BlockShading3DSettings.BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.Group;
			return m;
		}

		/// <summary>
		/// Parts are separated by '|' and items by ';'. Routes carry ID, name, notes, ShowTrees and
		/// end node IDs, and general objects carry their resolved mesh name. Because items are
		/// joined in collection order, a reload that reorders items fails the comparison just as
		/// one that loses data does.
		/// </summary>
		static string Summary(MainDataStructure m)
		{
			return string.Join(";", m.Routes.Cast<RouteData>().Select(r => r.ID + ":" + r.Name + ":" + r.Notes + ":" + r.ShowTrees + ":" + r.fromNodeID + "-" + r.toNodeID)) + "|"
				+ string.Join(";", m.Nodes.Select(n => n.ID)) + "|"
				+ string.Join(";", m.Blocks.Cast<BlockData>().Select(b => b.ID + ":" + b.Name + ":" + b.Floors[0].Use + ":" + b.Floors[0].ResourcePerArea.Electrical)) + "|"
				+ string.Join(";", m.Trees.Cast<TreeData>().Select(t => t.ID + ":" + t.Name + ":" + t.Position)) + "|"
				+ string.Join(";", m.CityItems.Select(c => c.ID + ":" + c.Name)) + "|"
				+ string.Join(";", m.GeneralObjects.Cast<GeneralObjectData>().Select(g => g.ID + ":" + g.GetMesh(m)?.Name)) + "|"
				+ m.Groups.Count + ":" + m.Phases.Count + ":" + m.Settings.BlockShading3DSettings.BlockShadingType;
		}

		[Fact]
		public void SaveAndLoadKeepTheModel()
		{
			MainDataStructure model = BuildModel();
			// These counts are checked before saving, so a failure here points at route splitting
			// rather than at the file format.
			Assert.Equal(4, model.Routes.Count);
			Assert.Equal(5, model.Nodes.Count);

			StringBuilder xml = new StringBuilder();
			using (XmlTextWriter writer = new XmlTextWriter(new StringWriter(xml)))
				model.Save(writer, "");

			MainDataStructure loaded = new MainDataStructure();
			using (XmlReader reader = XmlReader.Create(new StringReader(xml.ToString())))
			{
				// MoveToContent puts the reader on the root element before Load is called,
				// skipping the XML declaration.
				reader.MoveToContent();
				loaded.Load(reader);
			}
			Assert.Equal(Summary(model), Summary(loaded));
		}

		[Fact]
		public void SettingsOfTheOlderLayoutLoad()
		{
			SettingsData settings = new SettingsData();
			settings.PlanSettings.DrawingLineweight = 7;
			settings.PrintSettings.DrawingPrintScale = 250;
			StringBuilder xml = new StringBuilder();
			using (XmlTextWriter writer = new XmlTextWriter(new StringWriter(xml)))
				settings.Save(writer);
			// Older files keep the plan settings as attributes of the SettingsData element itself.
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml.ToString());
			// This copies every attribute of the Settings2DPlanData child onto the root element to
			// reproduce the older layout. The child element itself is left in place.
			foreach (XmlAttribute a in doc.DocumentElement.SelectSingleNode("Settings2DPlanData").Attributes)
				doc.DocumentElement.SetAttribute(a.Name, a.Value);

			SettingsData loaded = new SettingsData();
			// XmlNodeReader reads the edited DOM directly, without turning it back into text.
			using (XmlReader reader = new XmlNodeReader(doc))
			{
				reader.MoveToContent();
				loaded.Load(reader);
			}
			Assert.Equal(7, loaded.PlanSettings.DrawingLineweight);
			Assert.Equal(250, loaded.PrintSettings.DrawingPrintScale);
		}

		[Fact]
		public void ImageForAnImagePlaneIsCopiedAndSized()
		{
			// GetTempFileName creates an empty file; the 20 x 10 bitmap then overwrites it, and
			// SetFromFile must report exactly those dimensions.
			string png = Path.GetTempFileName();
			using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(20, 10))
				bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
			CachedImage image = new CachedImage();
			image.SetFromFile(png);
			Assert.Equal(20, image.widthFull);
			Assert.Equal(10, image.heightFull);
			File.Delete(png);
		}

		[Fact]
		public void CopyUndoRestoresIntoTheSameModel()
		{
			MainDataStructure model = BuildModel();
			string before = Summary(model);
			// The snapshot is taken before any edit. CopyUndo later writes it back into the same
			// model object instead of creating a new one.
			UndoStep step = new UndoStep(model);

			// Each edit touches a different part of Summary (routes, block names, trees and
			// settings), so a restore that misses any one of them changes the string.
			model.Routes.RemoveRoute(model.Routes[0]);
			model.Blocks[0].Name = "Renamed";
			model.Trees.Add(new TreeData { ID = model.Trees.NewTreeID(), Name = "Elm" });
			model.Settings.BlockShading3DSettings.BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.Phase;

			MainDataStructure.CopyUndo(step.mainData, model);
			Assert.Equal(before, Summary(model));
			// The restored items are copies: editing the model leaves the undo step as it was.
			model.Blocks[0].Name = "Again";
			Assert.Equal("Block A", step.mainData.Blocks[0].Name);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ModelSavedAsUrbResourceOpens(bool isZipped)
		{
			MainDataStructure model = BuildModel();
			// A fresh directory lets the last assertion check that saving and opening leave only
			// model.urb behind, for both plain and zipped files.
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, "model.urb");
			URBResourceList saved = new URBResourceList();
			// The list holds a single ImportURBFile resource that carries the model.
			saved.Add(new URBResource { type = URBResource.URBResourceType.ImportURBFile, loadedMainData = model });
			saved.Save(file, isZipped);

			// Opened as the program's start opens the file named on its command line.
			Assert.Equal(Summary(model), Summary(MainForm.LoadModel(file)));
			Assert.Equal(new[] { "model.urb" }, Directory.GetFiles(dir).Select(Path.GetFileName));
			Directory.Delete(dir, true);
		}
	}
}
