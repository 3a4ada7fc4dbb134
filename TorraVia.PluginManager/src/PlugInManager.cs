using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace TorraVia.PluginManager
{
    /// <summary>
    /// This class manages Plugins
    /// This class is a template class where:
    /// T1 is the pluginbase type
    /// T2 is the plugintype class in PlugInAttribute type
    /// 
    /// Example: PlugInManager<IPlugIn, PlugInAttribute> pluginmanager = new PlugInManager<IPlugIn, PlugInAttribute>(directory);
    /// 
    /// Instances of this class have a directory they monitor
    /// When they receive a message from the directory, they automatically load it and update the supported dictory.
    /// A copy of this class watches the plugins directory. Each class should verify that an assembly implementing it's interface correctly before using it.
    /// That way new versions of IPlugin's or IPluginDataStructure's can be introduced, but old versions will continue to work as long as they conform to 
    /// previous plugin managing standards.
    /// </summary>
    /// <typeparam name="T1">the pluginbase type</typeparam>
    /// <typeparam name="T2">the plugintype class in PlugInAttribute type</typeparam>
    public class PlugInManager<T1, T2>: IPluginManager<T1> where T1:IPluginInterface where T2:PlugInAttribute
    {
        /// <summary>
        /// Keyed by the type strings each plugin reports. One plugin object can sit under several
        /// keys.
        /// </summary>
        private Dictionary<string, T1> instances;
        private string plugindirectory;
        FileSystemWatcher plugindirectorywatcher;

        /// <summary>
        /// Default Constructor of Plugin Manager
        /// 
        /// Here the instance is created from a target plugin directory - 1) the plugin instance sets up its dependent libraries, loads any initial plugin files and sets up the
        /// watcher for the plugin directory.
        /// </summary>
        /// <param name="plugindirectory">plugin directory that this plugin manager will be monitoring</param>
        public PlugInManager(string plugindirectory)
        {
            this.instances = new Dictionary<string,T1>();
            this.plugindirectory = plugindirectory;

            // A missing or unreadable folder throws here and is caught. The manager then stays
            // empty and has no watcher.
            try
            {
                DirectoryInfo info = new DirectoryInfo(plugindirectory);
                foreach (FileInfo f in info.GetFiles())
                {
                    try
                    {
                        // The comparison is case-sensitive, so a file ending in ".DLL" is not
                        // loaded by this scan.
                        if (Path.GetExtension(f.FullName) == ".dll")
                        {
                            // Any failure in loading, listing types or constructing a plugin skips
                            // the rest of this file, and the scan goes on with the next file.
                            AddNewAssembly(Assembly.LoadFile(f.FullName));
                        }
                    }
                    catch
                    {
                    }
                }

                // The watcher starts only after the scan. Only files created from here on raise
                // Created.
                plugindirectorywatcher = new FileSystemWatcher(plugindirectory, "*.dll");
                plugindirectorywatcher.Created += new FileSystemEventHandler(AssemblyCreatedHandler);
                plugindirectorywatcher.Changed += new FileSystemEventHandler(AssemblyChangedHandler);
                plugindirectorywatcher.Deleted += new FileSystemEventHandler(AssemblyDeletedHandler);
                // FileSystemWatcher raises its events on thread-pool threads, not the UI thread.
                plugindirectorywatcher.EnableRaisingEvents = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Public Member function to return the types of plugins the manager supports
        /// </summary>
        /// <returns>Return a list of the supported types as string descriptions</returns>
        public List<string> GetSupportedTypes()
        {
            // Returns a copy of the keys. Changing the list does not affect the manager.
            List<string> types = new List<string>();
            lock (instances)
            {
                foreach (KeyValuePair<string, T1> pair in instances)
                {
                    types.Add(pair.Key);
                }
            }
            return types;
        }

        /// <summary>
        /// Public Member function to retrieve a static instance of a class which implements a Plugin based on a string description
        /// </summary>
        /// <param name="type">the string description of the Plugin type to create</param>
        /// <returns>an instance of a class which implements the Plugin</returns>
        public T1 GetInstance(string type)
        {
            // An unknown type string returns default(T1), which is null for interface and class
            // types.
            lock (instances)
            {
                if (instances.ContainsKey(type))
                {
                    return instances[type];
                }
            }
            return default(T1);
        }

        /// <summary>
        /// Event handler that fires when a plugin Assembly is created and then loads it
        /// </summary>
        /// <param name="sender">the calling object</param>
        /// <param name="e">details of the file system event</param>
        private void AssemblyCreatedHandler(object sender, System.IO.FileSystemEventArgs e)
        {
            try
            {
                // Created can fire while the file is still being written. LoadFile then fails, and
                // the Changed events of the writes that follow try it again.
                AddNewAssembly(Assembly.LoadFile(e.FullPath));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Event Handler for changes to assembles with in the plugin directory
        /// </summary>
        /// <param name="sender">the calling object</param>
        /// <param name="e">details of the file system event</param>
        private void AssemblyChangedHandler(object sender, System.IO.FileSystemEventArgs e)
        {
            AssemblyCreatedHandler(sender, e);
        }

        /// <summary>
        /// This events handler fires when an assembly in the plugin directory is deleted
        /// </summary>
        /// <param name="sender">the calling object</param>
        /// <param name="e">details of the file system event</param>
        private void AssemblyDeletedHandler(object sender, System.IO.FileSystemEventArgs e)
        {
        }

        /// <summary>
        /// This fires when a plugin assembly is created in the plugin directory and adds the plugin to the plugin list
        /// </summary>
        /// <param name="assembly">a reference to the newly loaded plugin assembly</param>
        private void AddNewAssembly(Assembly assembly)
        {
            List<Type> types = new List<Type>();
            // GetTypes throws ReflectionTypeLoadException if any type cannot load. The caller's
            // catch then drops the whole assembly.
            types.AddRange(assembly.GetTypes());
            foreach (Type type in types)
            {
                //This is carried out to get around compatibility problems between .net framework 2/3.5; this is also required to get us around the condition
                //where we need to have types that have identical class names and that are in different namespaces.; the application needs access to both types without namespaces
                //conflicting.
                object[] myAttributes = type.GetCustomAttributes(typeof(T2), true);
                Type[] myInterfaces = type.GetInterfaces();

                // A type is taken only if it carries T2 (inherited attributes count) and can be
                // assigned to T1. Activator.CreateInstance then needs a public parameterless
                // constructor, or it throws.
                if (myAttributes != null && myAttributes.Length > 0 && (typeof(T1).IsAssignableFrom(type)==true))
                {
                    // Add plugin to manager
                    T1 plugin = (T1)Activator.CreateInstance(type);
                    foreach (string typeString in plugin.GetSupportedTypes())
                    {
                        // A type string that is already registered makes Add throw. Plugins added
                        // before it stay, and the rest of the assembly is skipped.
                        lock (instances)
                        {
                            instances.Add(typeString, plugin);
                        }
                    }
                }
            }
        }
    }
}
