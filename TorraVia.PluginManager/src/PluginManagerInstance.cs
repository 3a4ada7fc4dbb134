using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace TorraVia.PluginManager
{
    /// <summary>
    /// TorraVia Plugin Singleton
    /// This Contains the loaded Plugin Managers
    /// It Also contains the Plugin Names
    /// </summary>
    public class PluginManagerInstance
    {
        //Plugin Singleton
        private static PluginManagerInstance instance = null;

        /// <summary>
        /// This Static Property returns the Plugin Singleton
        /// </summary>
        public static PluginManagerInstance Instance
        {
            get
            {
                if (instance == null)
                {
                    // Created on first access. The constructor scans PlugInPath, so any change to
                    // that static field must come before the first call to Instance.
                    instance = new PluginManagerInstance();
                }
                return instance;
            }
        }

        /// <summary>
        /// List of Plugin Names
        /// </summary>
        public List<string> PluginNames = new List<string>();

        //PlugIn Directory
        /// <summary>
        /// The Plugin Directory
        /// This is set to the PlugIns folder in the startup directory
        /// </summary>
        public static string PlugInPath = Path.Combine(Application.StartupPath, "PlugIns");

        /// <summary>
        /// Default Constructor
        /// </summary>
        public PluginManagerInstance()
        {

            //Create Plugin Manager
            pluginmanager = new PlugInManager<ITorraViaPlugInInterface, PlugInAttribute>(PlugInPath);

            //Populate Names List
            PluginNames.Clear();
            // GetSupportedTypes builds a new list on every call. A plugin registered under several
            // type strings is visited once per string, so PluginNames can hold the same class name
            // more than once.
            for (int i = 0; i < pluginmanager.GetSupportedTypes().Count; i++)
			{
                //Add Descriptions to NamesList
                ITorraViaPlugInInterface plugin = pluginmanager.GetInstance(pluginmanager.GetSupportedTypes()[i]);
                // GetType().ToString() gives the namespace-qualified class name, not the supported
                // type string used as the key.
                PluginNames.Add(plugin.GetType().ToString());
			}
        }

        //Local plugin Manager
        private IPluginManager<ITorraViaPlugInInterface> pluginmanager;

        /// <summary>
        /// This Property returns the ITorraViaPluginInterface Plugin Manager
        /// </summary>
        public IPluginManager<ITorraViaPlugInInterface> Manager
        {
            get { return pluginmanager; }
        }
    }
}
