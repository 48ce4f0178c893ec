using System.Xml;

namespace Agilent.Instrumentation.Framework.UI.UIFileExplorer
{
    /// <summary>
    /// Reads "explorer.root" (a folder to show at start), "explorer.folderonly" and
    /// "explorer.fileonly", plus the list settings of UIScrollListBoxProperties for its rows.
    /// </summary>
    public class UIFileExplorerProperties : UIControlProperties<UIFileExplorer>
    {
        internal UIScrollListBox.UIScrollListBoxProperties ListProperties = new UIScrollListBox.UIScrollListBoxProperties();
        internal string Root = string.Empty;
        internal bool FolderOnly = false;
        internal bool FileOnly = false;

        public override void InitializerThis(XmlNode node, string Handle)
        {
            base.InitializerThis(node, Handle);
            ListProperties.InitializerThis(node, Handle);
            Root = UIAttributes.GetString(node, "explorer.root", Root);
            FolderOnly = UIAttributes.GetBool(node, "explorer.folderonly", FolderOnly);
            FileOnly = UIAttributes.GetBool(node, "explorer.fileonly", FileOnly);
        }

        protected override UIFileExplorer Create()
        {
            return new UIFileExplorer(this);
        }
    }
}
