using System;
using System.IO;
using System.Collections.Generic;        
        
namespace Agilent.Instrumentation.Framework.Core.FileIO
{
    public class File
    {
        /// <summary>
        /// Create a new File
        /// </summary>
        /// <param name="FilePath">File path to be created.</param>
        /// <param name="CreateAlways">Overwrite action.</param>
        /// <returns>File stream of created file.</returns>        
        public static FileStream Create(string FilePath, bool CreateAlways)
        {
            try
            {
                FileBase File = new FileBase(FilePath);
                return File.Create(CreateAlways);
            }
            catch (Exception e)
            {
                Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm.LoadDialog(e.Message, "Create File Error", "", Agilent.Instrumentation.Framework.Core.Forms.ButtonType.OK, false);
                return null;
            }
        }
        
        /// <summary>
        /// Create a new File
        /// </summary> 
        public static FileStream Create(string FilePath) { return Create(FilePath, false); }

        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="FilePath">File path to be deleted.</param>
        /// <param name="DeleteReadOnly">Delete action on read-only file.</param>
        /// <returns> Deleted File path </returns>
        public static string Delete(string FilePath, bool DeleteReadOnly)
        {
            try
            {
                FileBase File = new FileBase(FilePath);
                return File.Delete(DeleteReadOnly);
            }
            catch (FileIOException e)
            {
                Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm.LoadDialog(e.Message, "Delete File Error", "", Agilent.Instrumentation.Framework.Core.Forms.ButtonType.OK, false);
                return null;
            }
        }

        /// <summary>
        /// Delete a list of files
        /// </summary>
        /// <param name="FilePathList">File paths to be deleted</param>
        /// <param name="DeleteReadOnly">Delete action on read-only file.</param>
        /// <returns>List of string containing File paths</returns>
        public static string[] Delete(string[] FilePathList, bool DeleteReadOnly)
        {
            List<string> RecursiveDelete = new List<string>();
            string flPath;
            // Paths that fail are shown in a dialog and left out, so the result can be shorter
            // than the input and holds only deleted paths.
            foreach (string path in FilePathList)
            {
                flPath = Delete(path, DeleteReadOnly);
                if (flPath != null) RecursiveDelete.Add(flPath);
            }
            return RecursiveDelete.ToArray();
        }

        /// <summary>
        /// Delete a file with read-only action
        /// </summary>
        /// <param name="FilePath">File path to be deleted.</param>
        public static string Delete(string FilePath) { return File.Delete(FilePath, true); }

        /// <summary>
        /// Delete a list of file with read-only action
        /// </summary>
        /// <param name="FilePathList">File paths to be deleted.</param>
        public static string[] Delete(string[] FilePathList) { return Delete(FilePathList, true); }
        
        /// <summary>
        /// Rename File
        /// </summary>
        /// <param name="FilePath">File path which path will be renamed.</param>        
        /// <param name="NewFileName">New file name to be used as renamed.</param>
        /// <returns>New file path which already renamed.</returns>        
        public static string Rename(string FilePath, string NewFileName)
        {
            try
            {
                FileBase File = new FileBase(FilePath);
                // A name equal to the current one, compared by culture, returns the current path
                // without touching the file.
                if (File.Name.CompareTo(NewFileName) == 0) return File.FullName;
                // The new name is placed in the file's own directory, so Rename never moves the
                // file to another folder.
                FileBase RenamedFile = new FileBase(Path.Combine(File.Directory, NewFileName));
                return File.MoveTo(RenamedFile, false);
            }
            catch (FileIOException e)
            {
                Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm.LoadDialog(e.Message, "Rename File Error", "", Agilent.Instrumentation.Framework.Core.Forms.ButtonType.OK, false);
                return null;
            }
        }
        
        /// <summary>
        /// Move a File
        /// </summary>
        /// <param name="SrcFilePath">File path to be moved.</param>
        /// <param name="DesFilePath">Destination path.</param>
        /// <param name="Overwrite">Overwrite action.</param>
        /// <returns>New file path which already moved.</returns>
        public static string CutPaste(string SrcFilePath, string DesFilePath, bool Overwrite)
        {
            try
            {
                FileBase SrcFile = new FileBase(SrcFilePath);
                // DesFilePath is a directory; the source file name is kept.
                FileBase DesFile = new FileBase(Path.Combine(DesFilePath, SrcFile.Name));
                return SrcFile.MoveTo(DesFile, Overwrite);
            }
            catch (FileIOException e)
            {
                Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm.LoadDialog(e.Message, "Move File Error", "", Agilent.Instrumentation.Framework.Core.Forms.ButtonType.OK, false);
                return null;
            }
        }

        /// <summary>
        /// Move File
        /// </summary>
        /// <param name="SrcFilePath">File path to be moved.</param>
        /// <param name="DesFilePath">Destination directory path.</param>        
        public static string CutPaste(string SrcFilePath, string DesFilePath) { return CutPaste(SrcFilePath, DesFilePath, false); }

        /// <summary>
        /// Copy a file
        /// </summary>
        /// <param name="SrcFilePath">File path to be copied.</param>
        /// <param name="DesFilePath">Destination directory path.</param>
        /// <param name="NewFileName">New name to be used when copy.</param>
        /// <param name="Overwrite">Overwrite action.</param>
        /// <returns>New file path which already copied.</returns>
        public static string CopyPaste(string SrcFilePath, string DesFilePath, string NewFileName, bool Overwrite)
        {
            try
            {
                FileBase SrcFile = new FileBase(SrcFilePath);
                FileBase DesFile = null;
                // A null NewFileName keeps the source file name.
                if (NewFileName != null) DesFile = new FileBase(Path.Combine(DesFilePath, NewFileName));
                else DesFile = new FileBase(Path.Combine(DesFilePath, SrcFile.Name));
                return SrcFile.CopyTo(DesFile, Overwrite);
            }
            catch (FileIOException e)
            {
                Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm.LoadDialog(e.Message, "Copy File Error", "", Agilent.Instrumentation.Framework.Core.Forms.ButtonType.OK, false);
                return null;
            }
        }

        /// <summary>
        /// Copy a file
        /// </summary>
        /// <param name="SrcFilePath">File path to be copied.</param>
        /// <param name="DesFilePath">Destination directory path.</param>
        /// <param name="NewFileName">New name to be used when copy.</param>        
        public static string CopyPaste(string SrcFilePath, string DesFilePath, string NewFileName)
        {
            return CopyPaste(SrcFilePath, DesFilePath, NewFileName, false);
        }

        /// <summary>
        /// Copy a file
        /// </summary>
        /// <param name="SrcFilePath">File path to be copied.</param>
        /// <param name="DesFilePath">Destination directory path.</param>
        /// <param name="Overwrite">Overwrite action.</param>
        public static string CopyPaste(string SrcFilePath, string DesFilePath, bool Overwrite)
        {
            return CopyPaste(SrcFilePath, DesFilePath, null, Overwrite);
        }

        /// <summary>
        /// Copy a file
        /// </summary>
        /// <param name="SrcFilePath">File path to be copied.</param>
        /// <param name="DesFilePath">Destination directory.</param>        
        public static string CopyPaste(string SrcFilePath, string DesFilePath)
        {
            return CopyPaste(SrcFilePath, DesFilePath, null, false);
        }

        /// <summary>
        /// Remove a file attribute
        /// </summary>
        public static void RemoveFileAttributes(String filePath, FileAttributes fileAttribute)
        {
            // The attributes are cleared only when every requested flag is set; if only some of a
            // combined set are present, nothing changes.
            FileInfo fileInfo = new FileInfo(filePath);
            FileAttributes attribute = fileInfo.Attributes;
            if ((attribute & fileAttribute) == fileAttribute)
                fileInfo.Attributes &= ~fileAttribute;
        }
    }
    #region In-Class use only

    #region FileBase

    /// <summary>
    /// FileBase class for internal use.
    /// </summary>
    internal class FileBase
    {
        #region Parameters

        /// <summary>
        /// Regex pattern for hard disk paths
        /// </summary>
        private static readonly string HardDiskPattern = "^\\\\" + Agilent.Instrumentation.Framework.Core.Settings.AppSetting.AppRootFolder.ToUpper() + "\\d*$|^\\\\" + Agilent.Instrumentation.Framework.Core.Settings.AppSetting.AppRootFolder.ToUpper() + "\\d*\\\\";

        /// <summary>
        /// Regex pattern for USB disk paths
        /// </summary>
        private static readonly string USBDiskPattern = "^\\\\" + Agilent.Instrumentation.Framework.Core.Settings.AppSetting.USBRootFolder.ToUpper() + "\\d*$|^\\\\" + Agilent.Instrumentation.Framework.Core.Settings.AppSetting.USBRootFolder.ToUpper() + "\\d*\\\\";

        private FileInfo _FileInfo;

        #endregion

        #region Properties

        /// <summary>
        /// Check file existance
        /// </summary>
        public bool Exists
        {
            get { return _FileInfo.Exists; }
        }

        /// <summary>
        /// Get file path
        /// </summary>
        public string FullName
        {
            get { return _FileInfo.FullName; }
        }

        /// <summary>
        /// Get filename including extension
        /// </summary>
        public string Name
        {
            get
            { return _FileInfo.Name; }
            set
            {
                try
                {
                    // Replacing the name rebuilds the FileInfo in the same directory, so Exists
                    // and FullName then describe the new path.
                    _FileInfo = new FileInfo(Path.Combine(this.Directory, value));
                }
                catch (IOException)
                {
                    // 259 characters is the path length limit used here for reporting a name that
                    // is too long.
                    if (Path.Combine(this.Directory, value).Length > 259)
                    {
                        throw new PathTooLongException("File name too long. Please use a shorter file name.");
                    }
                }
                
            }
        }

        /// <summary>
        /// Get directory name
        /// </summary>
        public string Directory
        {
            get
            {                                 
                return _FileInfo.DirectoryName;
            }
        }

        /// <summary>
        /// Gets or sets the System.IO.FileAttributes of the current System.IO.FileInfo.
        /// </summary>
        public FileAttributes Attributes
        {
            get { return _FileInfo.Attributes; }
            set { _FileInfo.Attributes = value; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// FileBase class constructor
        /// </summary>
        /// <param name="FilePath">File path of the variable.</param>
        public FileBase(string FilePath)
        {
            try
            {
                // A null path is turned into an exception here so that it reaches the
                // ArgumentNullException handler and is reported as a null path.
                if (FilePath == null) throw new System.ArgumentNullException();                

                // The path is made absolute so that Directory, FullName and the device pattern all
                // see a rooted path.
                _FileInfo = new FileInfo(Path.GetFullPath(FilePath));
            }
            catch (ArgumentNullException e)
            {
                throw new FileIOException("File path is null.", e);
            }
            catch (ArgumentException e)
            {
                throw new FileIOException("File path contains invalid characters.", e);
            }
            catch (NotSupportedException e)
            {
                throw new FileIOException("File path contains a colon (\":\") that is not part of a volume identifier.", e);
            }
            catch (IOException e)
            {
                throw new FileIOException("File path exceeds the system-defined maximum length.", e);
            }
            catch (Exception e)
            {
                throw new FileIOException("File path is invalid.", e);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Create a new File
        /// </summary>
        /// <param name="CreateAlways">File overwritten.</param>
        /// <returns>Created File Stream.</returns>        
        public FileStream Create(bool CreateAlways)
        {
            Assert_DeviceNotFound(this);
            // Without CreateAlways an existing file is an error rather than being overwritten.
            if (!CreateAlways) Assert_AlreadyExist(this);
            else
            {
                string ReplacedName = Name;
                int iter = 2;
                // With CreateAlways the existing file is kept and a new name is searched for
                // instead. The suffix goes after the full name including extension, so "log.txt"
                // becomes "log.txt (2)", then "log.txt (3)", until no such file exists.
                while (Exists)
                {
                    Name = ReplacedName + " (" + iter.ToString() + ")";
                    iter++;
                }
            }
            try
            {                
                return _FileInfo.Create();
            }
            catch (Exception e)
            {
                throw new FileIOException("File \"" + FullName + "\" cannot be created.", e);
            }
        }
        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="DeleteReadOnly">Delete a read-only file.</param>
        /// <returns>Deleted File Path</returns>
        public string Delete(bool DeleteReadOnly)
        {
            Assert_DeviceNotFound(this);
            Assert_NotExists(this);
            // Hidden, system and device files are refused before any delete is tried, whatever
            // DeleteReadOnly says.
            Assert_ProtectedFile(this);
            try
            {                
                _FileInfo.Delete();
            }
            catch (UnauthorizedAccessException e)
            {
                if (!DeleteReadOnly) throw new FileIOException("File \"" + FullName + "\" is read-only file.", e);
                // Setting Normal replaces every attribute, not only ReadOnly.
                try
                {
                    Attributes = FileAttributes.Normal;
                    _FileInfo.Delete();
                }
                catch (Exception ex)
                {
                    throw new FileIOException("File \"" + FullName + "\" cannot be deleted.", ex);
                }
            } 
            catch (Exception e)
            {
                throw new FileIOException("File \"" + FullName + "\" cannot be deleted.", e);
            }
            return _FileInfo.FullName;            
        }
        /// <summary>
        /// Move file to destination path
        /// </summary>
        /// <param name="DesFilePath">Destination file path.</param>
        /// <param name="Overwrite">Overwrite action.</param>
        /// <returns>New Path</returns>
        public string MoveTo(FileBase DesFilePath, bool Overwrite)
        {
            Assert_DeviceNotFound(this);
            Assert_NotExists(this);
            Assert_ProtectedFile(this);
            Assert_DeviceNotFound(DesFilePath);
            // The destination folder must already exist; a move or copy never creates it.
            Assert_DirectoryNotExists(new FileBase(DesFilePath.Directory));
            // The comparison ignores case, so moving a file onto its own path with only different
            // letter case skips the overwrite delete, which would otherwise remove the source
            // itself.
            if (string.Compare(this.FullName,DesFilePath.FullName, StringComparison.CurrentCultureIgnoreCase) != 0)
            {
                //Source and destination paths differ.
                if (Overwrite) { if (DesFilePath.Exists) DesFilePath.Delete(true); }
                else Assert_AlreadyExist(DesFilePath);
            }
            
            try { _FileInfo.MoveTo(DesFilePath.FullName); }
            catch (Exception e)
            {
                throw new FileIOException("File \"" + FullName + "\" cannot be moved to \"" + DesFilePath.FullName + "\".", e);
            }
            return DesFilePath.FullName;           
        }
        /// <summary>
        /// Copy this file to destination path
        /// </summary>
        /// <param name="DesFilePath">Destination file path.</param>
        /// <param name="Overwrite">Overwrite action.</param>
        /// <returns>New Path</returns>
        public string CopyTo(FileBase DesFilePath, bool Overwrite)
        {
            Assert_DeviceNotFound(this);
            Assert_NotExists(this);
            Assert_DeviceNotFound(DesFilePath);
            Assert_DirectoryNotExists(new FileBase(DesFilePath.Directory));
            // Copying a file onto its own path with Overwrite returns the path without copying
            // anything.
            if (string.Compare(FullName, DesFilePath.FullName, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                if (Overwrite) return DesFilePath.FullName;
                string CopyOf = DesFilePath.Name;
                int iter = 1;
                // The first free name is "Copy of x", then "Copy (2) of x", "Copy (3) of x",
                // always built from the original name rather than the previous attempt.
                while (DesFilePath.Exists)
                {
                    DesFilePath.Name = "Copy " + ((iter == 1) ? "" : "(" + iter.ToString() + ") ") + "of " + CopyOf;
                    iter++;
                }
            }
            else {
                // With Overwrite the existing destination is replaced by CopyTo; otherwise a free
                // "Copy of" name is chosen instead of failing.
                if (!Overwrite)
                {
                    string CopyOf = DesFilePath.Name;
                    int iter = 1;
                    while (DesFilePath.Exists)
                    {
                        DesFilePath.Name = "Copy " + ((iter == 1) ? "" : "(" + iter.ToString() + ") ") + "of " + CopyOf;
                        iter++;
                    }
                }
            }
            // Exceptions from the copy itself are not wrapped, so only the assertion failures
            // arrive as FileIOException.
            _FileInfo.CopyTo(DesFilePath.FullName, Overwrite);
            return DesFilePath.FullName;
        }
        #endregion

        #region Error Handler

        /// <summary>
        /// Throws when the given path is not an existing directory.
        /// </summary>
        private static void Assert_DirectoryNotExists(FileBase FilePath)
        {
            if (!System.IO.Directory.Exists(FilePath.FullName))
                throw new FileIOException("Directory \"" + FilePath.FullName + "\" does not exist.");

        }

        /// <summary>
        /// Throws when the file does not exist.
        /// </summary>
        private static void Assert_NotExists(FileBase FilePath)
        {
            if (!FilePath.Exists)
                throw new FileIOException("File \"" + FilePath.FullName + "\" does not exist.");
        }

        /// <summary>
        /// Throws when the file already exists.
        /// </summary>
        private static void Assert_AlreadyExist(FileBase FilePath)
        {
            if (FilePath.Exists)
                throw new FileIOException("File \"" + FilePath.FullName + "\" already exists.");
        }

        private static void Assert_DeviceNotFound(FileBase FilePath)
        {
            // The pattern matches the root folder name with optional trailing digits, either as
            // the whole path or followed by a backslash, so "\USB" and "\USB2\data" match but
            // "\USBX" does not. Paths outside these roots skip the device check entirely.
            if (System.Text.RegularExpressions.Regex.IsMatch(FilePath.FullName, HardDiskPattern + '|' + USBDiskPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                // For a full path such as "\USB2\data\a.txt", splitting on the separator gives "",
                // "USB2", "data", "a.txt", so index 1 is the device folder.
                string DeviceName = FilePath.FullName.Split(Path.DirectorySeparatorChar)[1]; // Deviceinfo = [0]\..\[1]\..\..\..
                // Default path before notification
                if (string.Compare(DeviceName, Agilent.Instrumentation.Framework.Core.Settings.AppSetting.AppRootFolder.ToUpper(), StringComparison.CurrentCultureIgnoreCase) == 0) return;
                // A device passes only if a storage notification has been recorded under the same
                // name, compared case-insensitively.
                foreach (Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification.NotificationBase notify in Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification.StorageNotification.Loader.List)
                {
                    if (string.Compare(DeviceName, notify.DeviceName, StringComparison.CurrentCultureIgnoreCase) == 0) return;                    
                }
                throw new FileIOException("Device \"" + DeviceName + "\" not found or cannot be created.");
            }
        }

        /// <summary>
        /// A file is protected if any of the System, Device or Hidden attributes is set.
        /// </summary>
        private static void Assert_ProtectedFile(FileBase FilePath)
        {
            if ((FilePath.Attributes & FileAttributes.System) == FileAttributes.System ||
                (FilePath.Attributes & FileAttributes.Device) == FileAttributes.Device ||
                (FilePath.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                throw new FileIOException("File \"" + FilePath.FullName + "\" is protected file or system file.");            
        }

        #endregion
    }
    #endregion
    /// <summary>
    /// Custom FileIOException class.
    /// </summary>
    public class FileIOException : System.Exception
    {
        #region Constructors
        /// <summary>
        /// Default FileIOException class constructor
        /// </summary>
        public FileIOException() { }
        /// <summary>
        /// Default FileIOException class constructor
        /// </summary>
        /// <param name="Message">String value of the exception message.</param>
        public FileIOException(string Message) : base(Message) { }
        /// <summary>
        /// Default FileIOException class constructor
        /// </summary>
        /// <param name="Message">String value of the exception message.</param>
        /// <param name="InnerException">Actual exception. (Inner Exception)</param>
        public FileIOException(string Message, Exception InnerException) : base(Message, InnerException) { }
        #endregion
    }
    #endregion
}
