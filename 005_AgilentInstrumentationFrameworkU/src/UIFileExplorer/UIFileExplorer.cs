/*
 * Shows one or more root folders as an indented list: each expanded folder is followed by its sub
 * folders and then its files, sorted by name or newest first. The tree is kept as two parallel
 * lists, entries and depths, whose indexes match the rows of the inner scroll list. Rebuild
 * recreates both from disk, keeping the expanded folders and the selected path, and every change
 * of roots, sort type or disk content goes through it. Selecting a folder below a root flips its
 * expanded flag and rebuilds before the event is raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;

namespace Agilent.Instrumentation.Framework.UI.UIFileExplorer
{
    /// <summary>
    /// A folder tree shown as a list: the roots, and under each expanded folder its folders and
    /// the files whose extension is in Filter. Selecting a folder expands or collapses it;
    /// every selection raises UIFileExplorer_SelectedIndexChanged.
    /// </summary>
    public class UIFileExplorer : UIBase
    {
        public event EventHandler UIFileExplorer_SelectedIndexChanged;

        /// <summary>
        /// Four spaces per level; a file two levels below a root is shown with eight spaces before
        /// its name.
        /// </summary>
        private const string Indent = "    ";
        private UIScrollListBox.UIScrollListBox m_List;
        private List<string> m_Roots = new List<string>();
        /// <summary>
        /// m_Content and m_Depth always have the same length, and index i of each describes row i
        /// of m_List.
        /// </summary>
        private List<FileEntry> m_Content = new List<FileEntry>();
        private List<int> m_Depth = new List<int>();
        private string[] m_Filter = new string[0];
        private bool m_ShowFolderOnly;
        private bool m_ShowFileOnly;
        private bool m_FilterFolder = false;
        private List<string> m_FilterFolderList = new List<string>();
        private string m_SortType = string.Empty;
        /// <summary>
        /// Set while Rebuild refills the list, so the selection changes it causes are not handled
        /// as taps.
        /// </summary>
        private bool m_Rebuilding = false;

        public UIFileExplorer(UIFileExplorerProperties p)
            : base(p)
        {
            Name = p.Name;
            m_ShowFolderOnly = p.FolderOnly;
            m_ShowFileOnly = p.FileOnly;
            m_List = new UIScrollListBox.UIScrollListBox(p.ListProperties, true);
            m_List.Name = p.Name + "_List";
            m_List.Dock = DockStyle.Fill;
            m_List.SelectedIndexChanged += new EventHandler(List_SelectedIndexChanged);
            Controls.Add(m_List);
            // An empty root in the settings starts the explorer with no entries.
            if (p.Root != string.Empty)
            {
                AddRoot(new string[] { p.Root });
            }
        }

        #region Properties
        public List<FileEntry> CurrentDirectoryContent
        {
            get { return m_Content; }
        }

        public override int SelectedIndex
        {
            get { return m_List.SelectedIndex; }
            set { m_List.SelectedIndex = value; }
        }

        /// <summary>
        /// The first root; setting it shows that folder alone.
        /// </summary>
        public string Root
        {
            // Returns "" when no root has been added.
            get { return m_Roots.Count > 0 ? m_Roots[0] : string.Empty; }
            set
            {
                // Clears every root first, so the new value becomes the only one.
                Clear();
                AddRoot(new string[] { value });
            }
        }

        /// <summary>
        /// File extensions shown, without the dot ("xml").
        /// </summary>
        public string[] Filter
        {
            get { return m_Filter; }
            // Null becomes an empty array, which means every file is shown.
            set { m_Filter = value ?? new string[0]; }
        }

        public bool ShowFolderOnly
        {
            get { return m_ShowFolderOnly; }
            set { m_ShowFolderOnly = value; }
        }

        public bool ShowFileOnly
        {
            get { return m_ShowFileOnly; }
            set { m_ShowFileOnly = value; }
        }

        /// <summary>
        /// When set, folders whose path ends with an entry of FilterFolderList are left out.
        /// </summary>
        public bool FilterFolder
        {
            get { return m_FilterFolder; }
            set { m_FilterFolder = value; }
        }

        public List<string> FilterFolderList
        {
            get { return m_FilterFolderList; }
        }

        /// <summary>
        /// "Date" (in any case) lists newest first; anything else sorts by name.
        /// </summary>
        public string SortType
        {
            get { return m_SortType; }
            set
            {
                m_SortType = value ?? string.Empty;
                // The new order takes effect at once, keeping expanded folders and the selection.
                Rebuild();
            }
        }

        public override bool UIEnabled
        {
            get { return base.UIEnabled; }
            set
            {
                base.UIEnabled = value;
                // The inner list is enabled and disabled together with this control.
                m_List.UIEnabled = value;
            }
        }

        public override int getFileCount
        {
            get { return m_Content.Count; }
        }

        public override string getStrFileItems
        {
            get { return m_List.getStrFileItems; }
        }
        #endregion

        #region Public Methods
        public void AddRoot(params string[] rootPath)
        {
            foreach (string root in rootPath)
            {
                // Empty paths and roots already present are skipped, so adding the same folder
                // twice shows it once.
                if (!string.IsNullOrEmpty(root) && !m_Roots.Contains(root))
                {
                    m_Roots.Add(root);
                }
            }
            Rebuild();
        }

        public void Clear()
        {
            // Empties the roots, the tree and the rows without rebuilding.
            m_Roots.Clear();
            m_Content.Clear();
            m_Depth.Clear();
            m_List.ClearList();
        }

        /// <summary>
        /// Shows a folder or file created or deleted on disk; the expanded folders are read again.
        /// </summary>
        public void UpdateList(OperationType operation, string path)
        {
            // The whole tree is read again from disk, so the new or removed path appears wherever
            // it lies under an expanded folder.
            Rebuild();
        }

        public new bool Focus()
        {
            // Focus goes to the inner list, which receives the input.
            return m_List.Focus();
        }
        #endregion

        #region Tree
        /// <summary>
        /// Lists the roots again, and the content of every folder still expanded.
        /// </summary>
        private void Rebuild()
        {
            // Expanded flags live on the entries about to be discarded, so their paths are
            // collected first and passed into AddEntry.
            List<string> expanded = new List<string>();
            foreach (FileEntry entry in m_Content)
            {
                if (entry.isExpanded)
                {
                    expanded.Add(entry.Path);
                }
            }
            // The selection is remembered by path because rows shift when folders open or close.
            string selected = SelectedIndex >= 0 && SelectedIndex < m_Content.Count ? m_Content[SelectedIndex].Path : null;

            m_Content.Clear();
            m_Depth.Clear();
            foreach (string root in m_Roots)
            {
                AddEntry(root, 0, expanded);
            }

            m_Rebuilding = true;
            // Layout is held while rows are cleared and added one by one.
            m_List.UISuspendLayout = true;
            m_List.ClearList();
            for (int i = 0; i < m_Content.Count; i++)
            {
                // Only folders get an icon, and only when the image file exists; File.Exists(null)
                // is false, so files get none.
                string image = m_Content[i].isDirectory ? UIAttributes.AppPath + "Images/folder1.png" : null;
                m_List.AddItem(new UIScrollListBoxItem(File.Exists(image) ? image : null, Repeat(m_Depth[i]) + m_Content[i].Name));
            }
            // Selects the remembered path at its new row; FindIndex gives -1 when that path is
            // gone or nothing was selected.
            m_List.SelectedIndex = m_Content.FindIndex(delegate(FileEntry e) { return e.Path == selected; });
            m_List.UISuspendLayout = false;
            m_Rebuilding = false;
        }

        private static string Repeat(int depth)
        {
            string indent = string.Empty;
            // Depth 0 gives "", depth 3 gives twelve spaces.
            for (int i = 0; i < depth; i++)
            {
                indent += Indent;
            }
            return indent;
        }

        /// <summary>
        /// Adds the entry for path and, when it is an expanded folder, recursively adds its
        /// filtered folders and then its files, depth first, so children follow their folder
        /// directly.
        /// </summary>
        private void AddEntry(string path, int depth, List<string> expanded)
        {
            FileEntry entry = new FileEntry();
            entry.Path = path;
            entry.isDirectory = Directory.Exists(path);
            // Roots show their full path; entries below show just their file or folder name.
            entry.Name = depth == 0 ? path : System.IO.Path.GetFileName(path);
            entry.Extension = entry.isDirectory ? string.Empty : System.IO.Path.GetExtension(path).TrimStart('.');
            // Roots are always expanded; other folders only when their path was expanded before
            // the rebuild.
            entry.isExpanded = entry.isDirectory && (depth == 0 || expanded.Contains(path));
            m_Content.Add(entry);
            m_Depth.Add(depth);
            if (!entry.isExpanded)
            {
                return;
            }
            try
            {
                if (!m_ShowFileOnly)
                {
                    // Folders come before files within each folder, and both follow the sort
                    // order.
                    foreach (string folder in Sorted(Directory.GetDirectories(path)))
                    {
                        if (!IsFilteredFolder(folder))
                        {
                            AddEntry(folder, depth + 1, expanded);
                        }
                    }
                }
                if (!m_ShowFolderOnly)
                {
                    foreach (string file in Sorted(Directory.GetFiles(path)))
                    {
                        // The extension is lower-cased without its dot, so "a.XML" matches a
                        // Filter entry "xml", while an entry written "XML" matches no file.
                        if (m_Filter.Length == 0 || Array.IndexOf(m_Filter, System.IO.Path.GetExtension(file).TrimStart('.').ToLower()) >= 0)
                        {
                            AddEntry(file, depth + 1, expanded);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A folder that cannot be read is reported, and the entries added before the
                // failure stay in the tree.
                HandleException.Process("UIFileExplorer.cs - AddEntry() - (" + Name + "): " + path + " : " + ex.Message);
            }
        }

        private bool IsFilteredFolder(string folder)
        {
            if (!m_FilterFolder)
            {
                return false;
            }
            // Backslashes become slashes on both sides, so "C:\data\tmp" and an entry "data\tmp"
            // compare as "C:/data/tmp" and "data/tmp".
            string normalized = folder.Replace('\\', '/');
            // This is a plain suffix test: the entry "tmp" also matches "C:/data/mytmp".
            return m_FilterFolderList.Exists(delegate(string f) { return normalized.EndsWith(f.Replace('\\', '/')); });
        }

        private string[] Sorted(string[] paths)
        {
            // Any sort type containing "date" in any case, such as "ByDate", gives the date order.
            if (m_SortType.ToLower().Contains("date"))
            {
                // b is compared with a, so later write times come first.
                Array.Sort(paths, delegate(string a, string b) { return Directory.GetLastWriteTime(b).CompareTo(Directory.GetLastWriteTime(a)); });
            }
            else
            {
                // Sorts in place by name, ignoring case, and returns the same array.
                Array.Sort(paths, StringComparer.OrdinalIgnoreCase);
            }
            return paths;
        }

        private void List_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selection changes made by Rebuild itself are ignored here.
            if (m_Rebuilding)
            {
                return;
            }
            int index = m_List.SelectedIndex;
            // Roots are left out because AddEntry always expands them, so toggling their flag
            // would change nothing.
            if (index >= 0 && index < m_Content.Count && m_Content[index].isDirectory && m_Depth[index] > 0)
            {
                m_Content[index].isExpanded = !m_Content[index].isExpanded;
                // After the rebuild the same path is selected again, so the event below still
                // reports the tapped entry.
                Rebuild();
            }
            if (UIFileExplorer_SelectedIndexChanged != null)
            {
                UIFileExplorer_SelectedIndexChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        protected override void UIBaseDisposing()
        {
            // Detaches the handler before disposing the inner list.
            m_List.SelectedIndexChanged -= new EventHandler(List_SelectedIndexChanged);
            m_List.DisposeBase();
        }
    }
}
