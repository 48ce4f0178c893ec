/*
 * Bundles the options for a file or folder browser: what may be picked, which storage to browse, a
 * filter list, an optional copy-paste action with its destination, and title and icon names.
 */
namespace Agilent.Instrumentation.Framework.Bluejay
{
    public enum BrowseSelectionType
    {
        File = 0,
        Folder = 1,
        UserSelection =2
    }

    public enum PathSelectionType
    {
        USB = 0,
        Harddisk = 1,
        USBHarddisk = 2
    }

    public enum actionType { 
        None = 0,
        CopyPaste = 1
    }

    /// <summary>
    /// A plain mutable struct, so unset fields stay null or take the zero enum values File, USB and
    /// None.
    /// </summary>
    public struct FileFolderBrowserArguments
    {
        
        public string IconName;
        public string TitleName;
        public BrowseSelectionType BrowseSelectionType;
        public PathSelectionType PathSelectionType;
        public string FilterList;
        public actionType ActionType;
        public string DestinationPath;
        
    }
}
