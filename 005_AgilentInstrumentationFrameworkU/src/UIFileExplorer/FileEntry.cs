/*
 * Holds one file-system entry's name, path, extension and directory and expanded flags as freely
 * settable properties, with no validation or link between them.
 */
namespace Agilent.Instrumentation.Framework.UI.UIFileExplorer
{
    public class FileEntry
    {
        private string name;
        private string path;
        private bool directory;
        private bool expanded;
        private string extension;
        public string Name { get => name; set => name = value; }
        public string Path { get => path; set => path = value; }
        public bool isDirectory { get => directory; set => directory = value; }
        /// <summary>
        /// Set independently of isDirectory; nothing here keeps it false for plain files.
        /// </summary>
        public bool isExpanded { get => expanded; set => expanded = value; }
        public string Extension { get => extension; set => extension = value; }
    }
}
