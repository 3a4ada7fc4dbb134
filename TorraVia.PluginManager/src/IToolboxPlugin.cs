using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using DevExpress.XtraBars;
using TorraVia.PluginManager.Interfaces.UI;
using TorraVia.PluginManager.Interfaces.DataStructures;
using TorraVia.PluginManager.Interfaces.Movie;

namespace TorraVia.PluginManager
{
    /// <summary>
    /// This is the Main interface that all plugins must implement
    /// </summary>
    public interface ITorraViaPlugInInterface : IPluginInterface
    {
        /// <summary>
        /// Return a longname for the plugin
        /// </summary>
        /// <returns>Plugin Name</returns>
        string GetPlugInName();

        /// <summary>
        /// Initialise the plugin
        /// </summary>
        void Initialise();

        /// <summary>
        /// Read From IPluginDataStructure - Data is ignored in this function
        /// </summary>
        /// <param name="data">Data</param>
        /// <param name="ParentControl">Parent Control</param>
        void ReadFromDataStructureOutput(object data, Control ParentControl);

        /// <summary>
        /// Read from IPluginDataStructure - For use to set up other recognised components from IPluginDataStructure in a plugin e.g. plugin toolbars, coGeneral objects and floor objects
        /// </summary>
        /// <param name="data">The Plugin Data</param>
        void ReadFromDataStructure(object data);

        /// <summary>
        /// Write to IPluginDataStructure - For use to set up other recognised components from IPluginDataStructure in a plugin e.g. plugin toolbars, coGeneral objects and floor objects
        /// </summary>
        /// <param name="data">The Plugin Data</param>
        void WriteToDataStructure(object data);

        /// <summary>
        /// Return a list of any input panels to add to the urban planning bar also known as the output panels
        /// A list of input panels are returned that are applicable to Blocks
        /// </summary>
        /// <returns>A list of input panels</returns>
        List<IOutputPanelInterface> GetOutputPanels();

        /// <summary>
        /// Return A list of any input panels to add to the information panels requires Statistics to be loaded to operate
        /// A list of input panels are returned that are applicable to Blocks
        /// </summary>
        /// <returns>List of Information Panels</returns>
        List<IInformationPanelInterface> GetInformationPanels();

        /// <summary>
        /// Return an information panel type object that will be added to the environment group in the information panel
        /// </summary>
        /// <returns>Environmental Panel</returns>
        IOutputPanelInterface GetEnvironmentalPanel();

        /// <summary>
        /// Return a list of any toolbars to add to the main toolbar list
        /// </summary>
        /// <returns>Toolbar controls</returns>
        List<IToolbarInterface> GetToolbarPanels();

        /// <summary>
        /// Returns a list of input panels relevant to general objects that are being passed to the plugin from the main program
        /// </summary>
        /// <returns>list of parsed applicable panels</returns>
        List<IInputPanelInterface> GetGeneralObjectInputPanels();

        /// <summary>
        /// Returns an input panel for a given general object type
        /// </summary>
        /// <returns>the input panel to display</returns>
        IInputPanelInterface GetGeneralObjectInputPanel(string GeneralObjectType);

        /// <summary>
        /// Returns a list of specifications for what elements of the UI should be hidden
        /// </summary>
        /// <returns>A List of instructions to hide specific UI elements</returns>
        List<HideUIElementData> GetHideUIElementInformation();

        /// <summary>
        /// The input panel to use when creating new floors
        /// </summary>
        /// <returns>the input panel to be used when creating new floors</returns>
        IInputPanelInterface GetNewFloorInputPanel();

        /// <summary>
        /// The input panel to use when editing existing floors
        /// </summary>
        /// <returns>the input panel to be used when editing new floors</returns>
        IInputPanelInterface GetBlockInputPanel(object BlockData);
        
        /// <summary>
        /// New Instance of a PlugInDatastruct
        /// </summary>
        /// <returns>Plugin Datastructure</returns>
        IPluginDataStructure GetPluginData();

        /// <summary>
        /// Returns a list of 3D meshes that should be loaded as general objects in the main CityGrid.
        /// </summary>
        /// <returns>the meshes</returns>
        List<object> GetGeneralObjectMeshes();
        
        /// <summary>
        /// Returns A new instance of the users IBasicDatastructure that can be used in the city grid
        /// </summary>
        /// <returns>the object</returns>
        IBasicDataStructure GetNewGeneralObjectDataStructure();
        
        /// <summary>
        /// Returns A new instance of the users IBasicDatastructure for floors that can be used in the city grid
        /// </summary>
        /// <returns>the object</returns>
        IBasicDataStructure GetNewFloorDataDataStructure();
        
        /// <summary>
        /// Returns A new instance of the users Stats datastructure that can be used in the city grid
        /// </summary>
        /// <returns>the object</returns>
        IStatsDataStructure GetNewStatsDataStructure();

        /// <summary>
        /// This is used if the user in cancled the start up screen - this function is called to process user input and return the main start up form
        /// Or alternatively where the user is loading a model, then the start up screen can be supressed and the calling code can skip on to the People Type Editor screen.
        /// </summary>
        /// <param name="isFileLoading">was the main program entering the scenario from the load option</param>
        /// <returns>the start up form when needed, else null</returns>
        Form GetStartupForm(bool isFileLoading);

        /// <summary>
        /// This is used if the user in cancled the start up screen - this function is called to process user input and return the main start up form
        /// </summary>
        /// <returns>the form</returns>
        Form GetStartupForm();
        
        /// <summary>
        /// Return the result from the start up screen. The possible results are None, LoadRequest and QuitRequest
        /// </summary>
        /// <returns>the result from the start up screen</returns>
        Interfaces.DataStructures.Common.StartUpScreenResult GetStartUpScreenResult();

        /// <summary>
        /// Return the splashscreen image
        /// </summary>
        /// <returns>the splash screen image</returns>
        Bitmap GetSplashScreenImage();
        
        /// <summary>
        /// the label that will be displayed on the splash screen
        /// </summary>
        /// <returns>the label</returns>
        Label GetSplashScreenLabel();

        /// <summary>
        /// the version string that will be displayed on the front page of the excel report and also in the about box
        /// </summary>
        /// <returns></returns>
        string GetVersionString();

        /// <summary>
        /// the string that will be placed on the right hand side of the title bar 
        /// </summary>
        /// <returns></returns>
        string GetTitleBarAugmentationString();
        
        /// <summary>
        /// Is called before stat computation starts for the plugin - a copy of the main program data is passed to this call
        /// </summary>
        /// <param name="mainData">a copy of the main program data</param>
        void PreComputeStats(object mainData);

        /// <summary>
        /// Is called after stat computation ends for the plugin - a copy of the main program data is passed to this call
        /// </summary>
        /// <param name="mainData">a copy of the main program data</param>
        void PostComputeStats(object mainData);

        /// <summary>
        /// called when saving the scenario - an XMLTextWriter is passed to this call and the plugin has to write the information to this object
        /// </summary>
        /// <param name="writer">the save object</param>
        void Save(System.Xml.XmlTextWriter writer);

        /// <summary>
        /// called when loading up the scenario - an XMLTextReader is passed to this call and the plugin has to read the information from this object
        /// </summary>
        /// <param name="reader">the save object</param>
        void Load(System.Xml.XmlTextReader reader);
        
        /// <summary>
        /// This event is fired to inform the main program that a value associated with the plugin has changed.
        /// </summary>
        event EventHandler ValueChanged;
        
        /// <summary>
        /// This event is fired to inform the main program that the user is calling the Tools or required the current tool to be changed
        /// </summary>
        event EventHandler ToolChanged;

        /// <summary>
        /// Generate a Summary Report from the plugin datastructure - the main program calls this - and passes the file name and a copy of the city data.
        /// When writing the report the plugin should use any data from the plugin datastructure and the city data. 
        /// This function returns a bool to indicate whether the report generation was successful or not.
        /// </summary>
        /// <param name="FileName">the report file name</param>
        /// <param name="data">the main program data</param>
        /// <returns>to indicate whether the report generation was successful</returns>
        bool GenerateSummaryReport(string FileName, Object data);

        /// <summary>
        /// Generate a Detailed Report from the plugin datastructure - the main program calls this - and passes the file name and a copy of the city data.
        /// When writing the report the plugin should use any data from the plugin datastructure and the city data.
        /// This function returns a bool to indicate whether the report generation was successful or not.
        /// </summary>
        /// <param name="FileName">the report file name</param>
        /// <param name="data">the main program data</param>
        /// <returns>to indicate whether the report generation was successful</returns>
        bool GenerateDetailedReport(string FileName, Object data);
    }
    
    /// <summary>
    /// This is the interface to be used when implementing plugins for version 2 and above 
    /// </summary>
    public interface ITorraViaPlugInInterfaceExtended : ITorraViaPlugInInterface
    {
        /// <summary>
        /// Fired when the toolbars from the plugin have changed.
        /// </summary>
        event EventHandler ToolbarsChanged;

        /// <summary>
        /// Fired to inform the main program that a file has been loaded in the plugin
        /// </summary>
        event EventHandler FileLoadedInPlugin;

        /// <summary>
        /// Fired to inform the main program that a file is about to be saved by the plugin
        /// </summary>
        event EventHandler FileSavingInPlugin;

        /// <summary>
        /// Fires when the plugin wants the main program to go to a particular part of the program e.g. to a floor in the city grid 
        /// </summary>
        event EventHandler GoToRequested;

        /// <summary>
        /// fires when the plugin wants to get the path for the report directory
        /// </summary>
        event Func<string> RequestReportDirectory;

        /// <summary>
        /// fires when the plugin wants to get a render it the main 3d window
        /// </summary>
        event Func<int, int, Bitmap> RequestRenderBitmap;

        /// <summary>
        /// Called by the main program to get the plugin to read the relevant data from the plugin data structure for the output panel. The call extends changeEventArgs to ValueChangedArguments, containing a 
        /// Geometry Changed, Appearance Change, Stats Change, Network Reparse - which can allow the plugin in some conditions need to carry out less processing.
        /// </summary>
        /// <param name="data">the plugin data</param>
        /// <param name="ParentControl">the parent panel</param>
        /// <param name="ChangeEventArgs">additional arguments</param>
        void ReadFromDataStructureOutput(object data, Control ParentControl, object ChangeEventArgs);

        /// <summary>
        /// Called by the main program to get the plugin to read the relevant data from the plugin data structure for the main tabs
        /// </summary>
        /// <param name="data">the plugin data</param>
        void ReadFromDataStructureMainForm(object data);
        
        /// <summary>
        /// Called after the input has been loaded.
        /// </summary>
        /// <param name="data">the plugin data</param>
        void PostLoadInput(object data);

        /// <summary>
        /// This allows the plugin to request that the main program hide a UI element
        /// </summary>
        /// <param name="parentControlName">the overall control id - name to determine whether the shown/hidden UI information should be given</param>
        /// <param name="data">the plugin data</param>
        /// <returns>a list of controls that should be hidden</returns>
        List<string> GetHideUIElementInformation(string parentControlName, object data);

        /// <summary>
        /// Returns a list of input panels that can be displayed for a Block - Block in this case refers to a sub type of PluginMainDataStructure.City
        /// </summary>
        /// <returns></returns>
        List<IInputPanelInterfaceExtended> GetBlockInputPanels();

        /// <summary>
        /// Used when Reading the Options Settings to retrieve Configuration Settings in Plugin
        /// </summary>
        /// <returns>Configuration Settings</returns>
        Dictionary<string, object> GetConfigurationSettings();

        /// <summary>
        /// Used when Saving the Options Settings to save Configuration Settings in Plugin
        /// </summary>
        /// <param name="settings">Configuration Settings</param>
        void SetConfigurationSettings(Dictionary<string, object> settings);

        /// <summary>
        /// This is used to return a dictionary of name substitutions for each of the fields in the City Control
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> GetOverrideDisplayNames();

        /// <summary>
        /// Requests menu modifications
        /// </summary>
        /// <returns>Menu Modifiers</returns>
        List<MenuModifierItem> GetMenuModifiers();

        /// <summary>
        /// Can return the default webpage for the plugin which will become visible on program startup
        /// </summary>
        /// <returns>the webpage</returns>
        string GetDefaultWebpage();

        /// <summary>
        /// Can process web page document title changes to return the user to the plugins start up screen
        /// </summary>
        /// <param name="newDocumentTitle"></param>
        /// <returns></returns>
        string ProcessWebPageDocumentTitleChanged(string newDocumentTitle);

        /// <summary>
        /// Indicate to the plugin to carry out a load
        /// </summary>
        /// <param name="reader">the reader</param>
        /// <param name="pluginData">the plugin data</param>
        void Load(System.Xml.XmlTextReader reader, IPluginDataStructure pluginData);
    }

    /// <summary>
    /// This is the interface used to let the plugin handle the copying of floors
    /// </summary>
    public interface ITorraViaPluginCopySettings
    {
        /// <summary>
        /// Called when a floor is copied so that the plugin can carry out its own copy handling
        /// </summary>
        /// <param name="mainData">the main program data</param>
        /// <param name="block">the block holding the floor</param>
        /// <param name="floorSubdivIndex">the index of the floor subdivision</param>
        /// <returns>true if the plugin handled the copy</returns>
        bool HandleCustomFloorCopy(object mainData, object block, int floorSubdivIndex);
    }

    /// <summary>
    /// This is the interface used for to manage the modern movie functionality
    /// </summary>
    public interface ITorraViaPluginMovie
    {
        /// <summary>
        /// requests a movie intialisation from the main program
        /// </summary>
        event Action<MovieSettings> RequestInitialiseMovie;

        /// <summary>
        /// the movie creation process is finalised
        /// The overlay items are retrieved by the main program
        /// </summary>
        event Action RequestFinaliseMovie;

        /// <summary>
        /// requests a transition
        /// </summary>
        event Action<IViewPoint, float, object, MovieTransitions> RequestMovieAddTransitionView;

        /// <summary>
        /// requests a pause
        /// </summary>
        event Action<float, object> RequestMovieAddPause;

        /// <summary>
        /// requests the movie generation progress
        /// </summary>
        event Func<int> GetMovieGenerationProgress;

        /// <summary>
        /// cancels the movie generation process
        /// </summary>
        event Action RequestMovieGenerationCancel;

        /// <summary>
        /// sets a background image for the movie
        /// </summary>
        event Action<Bitmap> SetMovieBackground;

        /// <summary>
        /// event to show or hide the 3d view in the main program
        /// </summary>
        event Action<bool> SetShow3DView;

        /// <summary>
        /// requests a view point for the zoom extends to group of city with given ID
        /// </summary>
        event Func<long, IViewPoint> RequestGroupZoomExtendsViewPoint;

        /// <summary>
        /// requests a single 3D frame that will be faded into the movie
        /// </summary>
        event Action<float, object> FadeInNext3DFrame;

        /// <summary>
        /// request to toggle the main renderer active or inactive at the start of the frame
        /// </summary>
        event Action<bool> RequestToggleMainRenderer;

        /// <summary>
        /// geometric information for a 3D polygon view given a view point
        /// </summary>
        event Func<IViewPoint, MoviePolygon3D> RequestWorldBoundsFromViewPoint;

        /// <summary>
        /// retrieves screen coords for points in the 3D view that can be used for overlays
        /// </summary>
        event Func<MovieVector3, Point> RequestWorldToScreenCoords; 

        /// <summary>
        /// gets the frame for the movie overlay items
        /// </summary>
        /// <returns></returns>
        List<IMovieOverlayItem> GetMovieOverlayItems(int frameNumber, int currentActionStartFrame, int currentActionEndFrame, object ID);
    }
}
