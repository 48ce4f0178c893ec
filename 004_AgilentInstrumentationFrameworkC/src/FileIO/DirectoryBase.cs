/*
 * Wraps a DirectoryInfo with guarded create, delete, move and copy operations, and reports every
 * failure as FileIOException. The static constructor builds regex patterns for the hard-disk and
 * USB root folders, and a list of protected path prefixes taken from the registry plus \Network
 * and \Temp; the Assert_ helpers check against these before each operation. MoveTo falls back to
 * CopyTo followed by a recursive Delete when a plain move raises IOException and AcrossVolume is
 * set. The Name setter rebinds the wrapper to a sibling path, which Create and CopyTo use to step
 * through candidate names until one is free.
 */
namespace Agilent.Instrumentation.Framework.Core.FileIO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using Agilent.Instrumentation.Framework.Core.Settings;
    using Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification;
    using Microsoft.Win32;

    internal class DirectoryBase
    {
        #region Fields (5)

        /// <summary>
        /// For a root folder R, this matches \R, \R2 and \R\sub (case is ignored at use), but not
        /// \Rx.
        /// </summary>
        private static readonly string HardDiskPattern;

        private static readonly string USBDiskPattern;

        private static string[] SpecialFolderList;

        /// <summary>
        /// Matched as path prefixes by Assert_ProtectedFolder; the list does not change after the
        /// static constructor.
        /// </summary>
        private static List<String> ProtectedPathList;

        private DirectoryInfo _DirInfo;

        #endregion Fields

        #region Constructors (2)

        static DirectoryBase()
        {
            HardDiskPattern = @"^\\" + AppSetting.AppRootFolder.ToUpper() + @"\d*$|^\\" + AppSetting.AppRootFolder.ToUpper() + @"\d*\\";
            USBDiskPattern = @"^\\" + AppSetting.USBRootFolder.ToUpper() + @"\d*$|^\\" + AppSetting.USBRootFolder.ToUpper() + @"\d*\\";

            SpecialFolderList = new string[] {
				"\\Network",
				"\\Temp"
			};

            // Get Windows path constant
            ProtectedPathList = new List<string>();
            // If the key is absent, OpenSubKey returns null and the static constructor throws,
            // which makes every later use of DirectoryBase raise TypeInitializationException.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"System\Explorer\Shell Folders");
            foreach (string item in regKey.GetValueNames())
            {
                ProtectedPathList.Add((string)regKey.GetValue(item));
            }
            regKey.Close();

            // Add all protected path list where the program will confict if the folder is accessed/locked
            ProtectedPathList.AddRange(SpecialFolderList);
            ProtectedPathList.TrimExcess(); ;
        }

        /// <summary>
        /// The path is normalised with Path.GetFullPath, and each failure becomes a FileIOException
        /// whose message depends on the exception type. The ArgumentNullException catch must come
        /// before ArgumentException because it derives from it, and PathTooLongException is caught
        /// as an IOException.
        /// </summary>
        public DirectoryBase(string DirPath)
        {
            try
            {
                if (DirPath == null)
                {
                    throw new ArgumentNullException();
                }
                this._DirInfo = new DirectoryInfo(Path.GetFullPath(DirPath));
            }
            catch (ArgumentNullException e)
            {
                throw new FileIOException("Directory is null.", e);
            }
            catch (ArgumentException e)
            {
                throw new FileIOException("Directory contains invalid characters.", e);
            }
            catch (NotSupportedException e)
            {
                throw new FileIOException("Directory contains a colon (\":\") that is not part of a volume identifier.", e);
            }
            catch (IOException e)
            {
                throw new FileIOException("Directory exceeds the system-defined maximum length.", e);
            }
            catch (Exception e)
            {
                throw new FileIOException("Directory is invalid.", e);
            }
        }

        #endregion Constructors

        #region Properties (5)

        public FileAttributes Attributes
        {
            get
            {
                return this._DirInfo.Attributes;
            }
            set
            {
                this._DirInfo.Attributes = value;
            }
        }

        public bool Exists
        {
            get
            {
                return this._DirInfo.Exists;
            }
        }

        public string FullName
        {
            get
            {
                return this._DirInfo.FullName;
            }
        }

        public string Name
        {
            get
            {
                return this._DirInfo.Name;
            }
            set
            {
                // Only the wrapper points at the new path; nothing is renamed on disk.
                this._DirInfo = new DirectoryInfo(Path.Combine(this.Parent, value));
            }
        }

        public string Parent
        {
            get
            {
                // DirectoryInfo.Parent is null for a root, so reading this at a root throws
                // NullReferenceException.
                return this._DirInfo.Parent.FullName;
            }
        }

        #endregion Properties

        #region Methods (7)

        public string Create(bool CreateAlways)
        {
            Assert_DeviceNotFound(this);
            // When CreateAlways is set, an existing "New Folder" leads to "New Folder (2)", then
            // "New Folder (3)", and so on until a name is free.
            if (!CreateAlways)
            {
                Assert_AlreadyExist(this);
            }
            else
            {
                // Purpose: Do not use if not necessary
                string strCurrentName = this.Name;
                int cc = 2;
                while (this.Exists)
                {
                    this.Name = strCurrentName + " (" + cc.ToString() + ")";
                    ++cc;
                }

            }

            try
            {
                // DirectoryInfo.Create also creates any missing parent folders.
                this._DirInfo.Create();
            }
            catch (PathTooLongException e)
            {
                throw new FileIOException("Directory path too long.", e);
            }
            catch (Exception e)
            {
                throw new FileIOException("Directory \"" + this.FullName + "\" cannot be created.", e);
            }
            return this._DirInfo.FullName;
        }

        public string Delete(bool Recursive, bool DeleteReadOnly)
        {
            // The device, existence and protected-folder checks all run before anything is
            // removed.
            Assert_DeviceNotFound(this);
            Assert_NotExists(this);
            Assert_ProtectedFolder(this);
            if (Recursive)
            {
                // Only the recursive branch needs this check; a non-recursive delete requires an
                // empty folder, and an empty folder cannot hold the running assembly.
                Assert_CurrentWorkingDirectory(this);
                try
                {
                    this._DirInfo.Delete(Recursive);
                }
                catch (IOException e)
                {
                    // After an IOException, DeleteReadOnly resets attributes on every entry,
                    // bottom-up, and then retries the deletion.
                    if (DeleteReadOnly)
                        this.DeleteReadOnly();
                    else
                        throw new FileIOException("Directory \"" + this.FullName + "\" contains read-only file(s).", e);
                }
                catch (Exception cause)
                {
                    throw new FileIOException("Directory \"" + this.FullName + "\" cannot be deleted.", cause);
                }
            }
            else
            {
                Assert_NotEmpty(this);
                try
                {
                    this._DirInfo.Delete();
                }
                catch (Exception cause)
                {
                    throw new FileIOException("Directory \"" + this.FullName + "\" cannot be deleted.", cause);
                }
            }
            return this._DirInfo.FullName;
        }

        public string MoveTo(DirectoryBase DesDirPath, bool Overwrite, bool AcrossVolume)
        {
            Assert_DeviceNotFound(this);
            Assert_NotExists(this);
            Assert_CurrentWorkingDirectory(this);
            Assert_ProtectedFolder(this);
            Assert_DeviceNotFound(DesDirPath);
            // The destination's parent folder must already exist.
            Assert_NotExists(new DirectoryBase(DesDirPath.Parent));
            // When the paths differ ignoring case, Overwrite deletes an existing destination first
            // (recursively, read-only entries included); otherwise an existing destination throws.
            // When the paths differ only in case, both checks are skipped, so a case-only rename
            // goes through.
            if (String.Compare(this.FullName, DesDirPath.FullName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                if (Overwrite && DesDirPath.Exists)
                {
                    DesDirPath.Delete(true, true);
                }
                else
                {
                    Assert_AlreadyExist(DesDirPath);
                }
            }
            try
            {
                this._DirInfo.MoveTo(DesDirPath.FullName);
            }
            catch (IOException e)
            {
                // CopyTo silently skips hidden, offline and system entries, so the following
                // Delete would lose them. The fallback is therefore refused when any such entry
                // exists.
                if (AcrossVolume && String.Compare(this.FullName, DesDirPath.FullName, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    if (this.ContainsSkippedEntries())
                    {
                        throw new FileIOException("Directory \"" + this.FullName + "\" contains hidden, offline or system entries and cannot be moved to \"" + DesDirPath.FullName + "\".", e);
                    }
                    this.CopyTo(DesDirPath, Overwrite);
                    this.Delete(true, true);
                }
                else
                {
                    throw new FileIOException("Destination directory \"" + DesDirPath.FullName + "\" is on a different volume.", e);
                }
            }
            catch (Exception cause)
            {
                throw new FileIOException("Directory \"" + this.FullName + "\" cannot be moved to \"" + DesDirPath.FullName + "\".", cause);
            }
            return DesDirPath.FullName;
        }

        public string CopyTo(DirectoryBase DesDirPath, bool Overwrite)
        {
            Assert_DeviceNotFound(this);
            Assert_NotExists(this);
            Assert_DeviceNotFound(DesDirPath);
            Assert_NotExists(new DirectoryBase(DesDirPath.Parent));
            // Copying onto the same path with Overwrite returns at once and copies nothing.
            // Without Overwrite it picks "Copy of Logs", then "Copy (2) of Logs", "Copy (3) of
            // Logs", and so on. These renames change the DesDirPath object the caller passed in.
            if (String.Compare(this.FullName, DesDirPath.FullName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (Overwrite)
                {
                    return DesDirPath.FullName;
                }

                // Do this to ensure nothing will overwritten (Default Windows copy behaviour)
                {
                    string baseName = DesDirPath.Name;
                    int count = 1;
                    while (DesDirPath.Exists)
                    {
                        DesDirPath.Name = "Copy " + ((count == 1) ? "" : ("(" + count.ToString() + ") ")) + "of " + baseName;
                        ++count;
                    }
                }
            }
            else
            {
                // Do this to ensure nothing will overwritten (Default Windows copy behaviour)
                if (!Overwrite)
                {
                    string baseName = DesDirPath.Name;
                    int count = 1;
                    while (DesDirPath.Exists)
                    {
                        DesDirPath.Name = "Copy " + ((count == 1) ? "" : ("(" + count.ToString() + ") ")) + "of " + baseName;
                        ++count;
                    }
                }
            }
            if (!DesDirPath.Exists)
            {
                try
                {
                    DesDirPath.Create(false);
                }
                catch (FileIOException)
                {
                    throw;
                }
            }
            foreach (string item in System.IO.Directory.GetFileSystemEntries(this.FullName))
            {
                // Files are wrapped as DirectoryBase as well. Attributes still reads the file's
                // attributes, while Exists is true only for directories, and that is what
                // separates the two branches below.
                DirectoryBase Item = new DirectoryBase(item);
                if (((Item.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) ||
                    ((Item.Attributes & FileAttributes.Offline) == FileAttributes.Offline) ||
                    ((Item.Attributes & FileAttributes.System) == FileAttributes.System))
                {
                    continue;
                }
                if (Item.Exists)
                    Item.CopyTo(new DirectoryBase(Path.Combine(DesDirPath.FullName, Path.GetFileName(Item.FullName))), Overwrite);
                else
                {
                    try
                    {
                        // Without Overwrite, File.Copy throws when the target file already exists,
                        // and the error is wrapped in FileIOException.
                        System.IO.File.Copy(Item.FullName, Path.Combine(DesDirPath.FullName, Path.GetFileName(Item.FullName)), Overwrite);
                    }
                    catch (Exception cause)
                    {
                        throw new FileIOException("Error occurs in copy \"" + this.FullName + "\" to \"" + DesDirPath.FullName + "\".", cause);
                    }
                }
            }
            return DesDirPath.FullName;
        }

        private static void Assert_AlreadyExist(DirectoryBase DirPath)
        {
            if (DirPath.Exists)
            {
                throw new FileIOException("Directory \"" + DirPath.FullName + "\" already exist.");
            }
        }

        private static void Assert_CurrentWorkingDirectory(DirectoryBase DirPath)
        {
            // Prefix match against the assembly location, so a sibling whose name starts with this folder's
            // name is also rejected.
            if (Assembly.GetExecutingAssembly().Location.StartsWith(DirPath.FullName, StringComparison.OrdinalIgnoreCase))
            {
                throw new FileIOException("Directory \"" + DirPath.FullName + "\" contains current working directory.");
            }
        }

        private static void Assert_DeviceNotFound(DirectoryBase DirPath)
        {
            if (Regex.IsMatch(DirPath.FullName, HardDiskPattern + '|' + USBDiskPattern, RegexOptions.IgnoreCase))
            {
                // Splitting "\R2\Logs" gives ["", "R2", "Logs"], so the device name is element 1.
                string DeviceName = DirPath.FullName.Split(Path.DirectorySeparatorChar)[1];
                // Allow access to itself Hard Disk / USB Storage
                if (String.Compare(DeviceName, AppSetting.AppRootFolder.ToUpper(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return;
                }
                foreach (NotificationBase notification in StorageNotification.Loader.List)
                {
                    if (String.Compare(DeviceName, notification.DeviceName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return;
                    }
                }
                throw new FileIOException("Device \"" + DeviceName + "\" not found or cannot be created.");
            }
        }

        private static void Assert_NotEmpty(DirectoryBase DirPath)
        {
            if (DirPath._DirInfo.GetDirectories().Length != 0 || DirPath._DirInfo.GetFiles().Length != 0)
            {
                throw new FileIOException("Directory \"" + DirPath.FullName + "\" is not empty.");
            }
        }

        private static void Assert_NotExists(DirectoryBase DirPath)
        {
            if (!DirPath.Exists)
            {
                throw new FileIOException("Directory \"" + DirPath.FullName + "\" does not exist.");
            }
        }

        private static void Assert_ProtectedFolder(DirectoryBase DirPath)
        {
            foreach (string item in ProtectedPathList)
            {
                // The test is a case-insensitive prefix match, so "\Temp" also rejects
                // "\Temporary".
                if (DirPath.FullName.StartsWith(item, StringComparison.OrdinalIgnoreCase))
                {
                    throw new FileIOException("Directory \"" + DirPath.FullName + "\" is protected folder or system folder.");
                }
            }
            
        }

        private bool ContainsSkippedEntries()
        {
            // Uses the same skip rule as CopyTo, applied recursively, so MoveTo can tell whether a
            // copy would leave entries behind.
            foreach (string item in System.IO.Directory.GetFileSystemEntries(this.FullName))
            {
                DirectoryBase Item = new DirectoryBase(item);
                if (((Item.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) ||
                    ((Item.Attributes & FileAttributes.Offline) == FileAttributes.Offline) ||
                    ((Item.Attributes & FileAttributes.System) == FileAttributes.System))
                {
                    return true;
                }
                if (Item.Exists && Item.ContainsSkippedEntries())
                {
                    return true;
                }
            }
            return false;
        }

        private void DeleteReadOnly()
        {
            // File children also pass through here. Their _DirInfo.Exists is false, so only their
            // attributes are reset, and the parent's Delete(true) removes them.
            this.Attributes = FileAttributes.Normal;
            if (this._DirInfo.Exists)
            {
                FileSystemInfo[] subs = this._DirInfo.GetFileSystemInfos();
                foreach (FileSystemInfo item in subs)
                {
                    DirectoryBase Item = new DirectoryBase(item.FullName);
                    Item.DeleteReadOnly();
                }
                this._DirInfo.Delete(true);
            }
        }

        #endregion Methods
    }
}
