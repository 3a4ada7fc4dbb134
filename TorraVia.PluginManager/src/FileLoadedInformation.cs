using System;

namespace TorraVia.PluginManager
{
    /// <summary>
    /// Indicates that a file was loaded
    /// </summary>
    public class FileLoadedInformation : EventArgs
    {
        /// <summary>
        /// Constructor to set file name
        /// </summary>
        /// <param name="fileName">the name of the file</param>
        /// <param name="isAddToRecentFileList">should the file name to be in the recent file list? true or false</param>
        public FileLoadedInformation(string fileName, bool isAddToRecentFileList)
        {
            // Field initialisers run before this body, so the "" and false defaults are always
            // replaced by the arguments. A null fileName is stored as null.
            this.fileName = fileName;
            this.isAddToRecentFileList = isAddToRecentFileList;
        }

        /// <summary>
        /// Should the filename be added to the recent file listed
        /// </summary>
        public bool isAddToRecentFileList = false;

        /// <summary>
        /// the name of the file being loaded
        /// </summary>
        public string fileName = "";
    }
}
