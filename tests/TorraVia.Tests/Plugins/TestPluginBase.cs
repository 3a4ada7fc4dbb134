/*
 * Implements every member of the plugin interface with a no-op or a null, false or default result,
 * so a derived test plugin only has to exist to be loadable. Created and Types are static, so
 * every instance and every subclass share them, and they keep their values between tests unless a
 * test resets them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using TorraVia.PluginManager;
using TorraVia.PluginManager.Interfaces.DataStructures;
using TorraVia.PluginManager.Interfaces.UI;

namespace TorraVia.Tests.Plugins
{
	/// <summary>
	/// Base of the plugin classes the tests compile into assemblies of their own: it counts the
	/// objects made and reports the types listed in Types. It carries no [PlugIn] itself.
	/// </summary>
	public class TestPluginBase : ITorraViaPlugInInterface
	{
		/// <summary>
		/// The base constructor runs for each subclass instance, so this counts every object made
		/// from any derived test plugin.
		/// </summary>
		public static int Created;
		/// <summary>
		/// Lists the type names that every instance reports through GetSupportedTypes; a test sets
		/// it before loading the plugins.
		/// </summary>
		public static List<string> Types = new List<string>();

		public TestPluginBase()
		{
			Created++;
		}

		public event EventHandler ValueChanged;
		public event EventHandler ToolChanged;
		/// <summary>
		/// Returns a copy, so a caller changing the list cannot alter Types.
		/// </summary>
		public List<string> GetSupportedTypes() => new List<string>(Types);
		/// <summary>
		/// Uses the runtime type, so each derived class reports its own class name rather than
		/// TestPluginBase.
		/// </summary>
		public string GetPlugInName() => GetType().Name;
		public void Initialise() { }
		public void ReadFromDataStructureOutput(object data, Control ParentControl) { }
		public void ReadFromDataStructure(object data) { }
		public void WriteToDataStructure(object data) { }
		/// <summary>
		/// The panel, mesh and data-structure getters below all return null, so a caller gets no UI
		/// or data from these plugins.
		/// </summary>
		public List<IOutputPanelInterface> GetOutputPanels() => null;
		public List<IInformationPanelInterface> GetInformationPanels() => null;
		public IOutputPanelInterface GetEnvironmentalPanel() => null;
		public List<IToolbarInterface> GetToolbarPanels() => null;
		public List<IInputPanelInterface> GetGeneralObjectInputPanels() => null;
		public IInputPanelInterface GetGeneralObjectInputPanel(string GeneralObjectType) => null;
		public List<HideUIElementData> GetHideUIElementInformation() => null;
		public IInputPanelInterface GetNewFloorInputPanel() => null;
		public IInputPanelInterface GetBlockInputPanel(object BlockData) => null;
		public IPluginDataStructure GetPluginData() => null;
		public List<object> GetGeneralObjectMeshes() => null;
		public IBasicDataStructure GetNewGeneralObjectDataStructure() => null;
		public IBasicDataStructure GetNewFloorDataDataStructure() => null;
		public IStatsDataStructure GetNewStatsDataStructure() => null;
		public Form GetStartupForm(bool isFileLoading) => null;
		public Form GetStartupForm() => null;
		public Common.StartUpScreenResult GetStartUpScreenResult() => default(Common.StartUpScreenResult);
		public Bitmap GetSplashScreenImage() => null;
		public Label GetSplashScreenLabel() => null;
		public string GetVersionString() => null;
		public string GetTitleBarAugmentationString() => null;
		public void PreComputeStats(object mainData) { }
		public void PostComputeStats(object mainData) { }
		public void Save(XmlTextWriter writer) { }
		public void Load(XmlTextReader reader) { }
		public bool GenerateSummaryReport(string FileName, object data) => false;
		public bool GenerateDetailedReport(string FileName, object data) => false;
	}
}
