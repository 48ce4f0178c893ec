/*
 * Static path-based directory operations (copy, create, delete, rename, move). Each one wraps its
 * paths in a DirectoryBase, which runs the checks and does the work, and returns the resulting
 * full path. The overloads fill in defaults: copy and create do not overwrite, single-path Delete
 * is recursive and removes read-only entries, and CutPaste allows a copy-then-delete fallback
 * across volumes. FileIOException from DirectoryBase reaches the caller. DeleteDirectory and
 * DeleteOverLimitFiles call System.IO directly instead.
 */
namespace Agilent.Instrumentation.Framework.Core.FileIO
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class Directory
    {
        #region Methods (16)

        public static string CopyPaste(string SrcDirPath, string DesDirPath, string NewFolderName, bool Overwrite)
        {
            try
            {
                DirectoryBase Src = new DirectoryBase(SrcDirPath);
                DirectoryBase Des;
                // A null NewFolderName keeps the source's own name. For example, copying
                // "\Data\Logs" into "\Backup" targets "\Backup\Logs", and with NewFolderName "Old"
                // it targets "\Backup\Old".
                if (NewFolderName != null)
                    Des = new DirectoryBase(Path.Combine(DesDirPath, NewFolderName));
                else
                    Des = new DirectoryBase(Path.Combine(DesDirPath, Src.Name));
                // The returned path can differ from Des, because CopyTo may switch to a "Copy of
                // ..." name to avoid an existing folder.
                return Src.CopyTo(Des, Overwrite);
            }
            catch (FileIOException e)
            {
                throw e;
            }
        }

        public static string CopyPaste(string SrcDirPath, string DesDirPath, string NewFolderName)
        {
            return Directory.CopyPaste(SrcDirPath, DesDirPath, NewFolderName, false);
        }

        public static string CopyPaste(string SrcDirPath, string DesDirPath, bool Overwrite)
        {
            return Directory.CopyPaste(SrcDirPath, DesDirPath, null, Overwrite);
        }

        public static string CopyPaste(string SrcDirPath, string DesDirPath)
        {
            return Directory.CopyPaste(SrcDirPath, DesDirPath, null, false);
        }

        /// <summary>
        /// Create directory.
        /// </summary>
        /// <remarks>
        /// Default create directory with the name of the directory existed if the directory already exists.
        /// </remarks>
        /// <param name="DirPath">The path of the directory to create.</param>
        /// <returns>The path of the created directory.</returns>
        /// <exception cref="System.IO.DirectoryNotFoundException"></exception>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="System.IO.PathTooLongException"></exception>
        /// <exception cref="System.NotSupportedException"></exception>
        /// <exception cref="FileIOException"></exception>
        public static string Create(string DirPath, bool CreateAlways)
        {
            // When CreateAlways is true, a free "Name (n)" is chosen instead of failing; when it
            // is false, an existing folder raises FileIOException.
            try
            {
                DirectoryBase Dir = new DirectoryBase(DirPath);
                return Dir.Create(CreateAlways);
            }
            catch (FileIOException e)
            {
                throw e;
            } 

        }

        public static string Create(string DirPath)
        {
            return Directory.Create(DirPath, false);
        }

        /// <summary>
        /// A missing directory does nothing. Read-only flags are cleared before each file is
        /// deleted, and subfolders are always removed through recursion; the root itself is removed
        /// only when isDeleteRootDir is true. Any failure is logged through ErrorLogger and
        /// rethrown with its original stack.
        /// </summary>
        public static void DeleteDirectory(System.IO.DirectoryInfo directoryInfo, bool isDeleteRootDir)
        {
            try
            {
                string path = string.Empty;
                if (System.IO.Directory.Exists(directoryInfo.FullName))
                {
                    foreach (System.IO.FileInfo file in directoryInfo.GetFiles())
                    {
                        if ((file.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                        {
                            file.Attributes &= ~System.IO.FileAttributes.ReadOnly;
                        }

                        file.Delete();
                    }

                    foreach (System.IO.DirectoryInfo subDir in directoryInfo.GetDirectories())
                    {
                        path = subDir.FullName;
                        DeleteDirectory(subDir, true);
                    }

                    // The existence check is repeated, and Delete(true) removes anything that
                    // appeared after the loops ran.
                    if (isDeleteRootDir && System.IO.Directory.Exists(directoryInfo.FullName))
                    {
                        directoryInfo.Delete(true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Agilent.Instrumentation.Framework.Core.Logger.ErrorLogger.Instance.AddError(
                    "", "DeleteDirectory: Delete Directory failed", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Simple: Delete all the overlimit files int the directory.
        /// </summary>

        private const int DELETE_LIMIT_FILES = 1000;

        public static void DeleteOverLimitFiles(string DirPath)
        {
            DeleteOverLimitFiles(DirPath, DELETE_LIMIT_FILES);
        }
        /// <summary>
        /// Counts only the files at the top level. Once the count reaches maxFileCount, the newest
        /// maxFileCount-1 files are kept, which leaves room for one more file.
        /// </summary>
        public static void DeleteOverLimitFiles(string DirPath, int maxFileCount)
        {
            int count = 0;
            count = System.IO.Directory.GetFiles(DirPath).Length;

            if (count >= maxFileCount)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(DirPath);
                FileInfo[] files = directoryInfo.GetFiles();

                // With the default limit of 1000 and 1200 files, sorting newest first and skipping
                // 999 deletes 201 files. A maxFileCount of 1 or less deletes every file, because
                // Skip with a zero or negative count skips nothing.
                foreach (var file in files.OrderByDescending(x => x.LastWriteTime).Skip(maxFileCount - 1))
                {
                    file.Delete();
                }
            }
        }

        /// <summary>
        /// Delete directory.
        /// </summary>
        /// <param name="DirPath">The path of the directory to delete.</param>
        /// <param name="Recursive">Whether to delete all files, subdirectories and its files, in the directory. 
        /// Specify "false" to delete the directory only, if this directory is empty.</param>
        /// <param name="DeleteReadOnly">Whether to delete read-only files in the directory.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="System.IO.DirectoryNotFoundException"></exception>
        /// <exception cref="System.IO.PathTooLongException"></exception>
        /// <exception cref="FileIOException"></exception>
        public static string Delete(string DirPath, bool Recursive, bool DeleteReadOnly)
        {
            try
            {
                DirectoryBase Dir = new DirectoryBase(DirPath);
                return Dir.Delete(Recursive, DeleteReadOnly);
            }
            catch (FileIOException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Paths are processed in order. A FileIOException from one path ends the loop and discards
        /// the paths already collected.
        /// </summary>
        public static string[] Delete(string[] DirPathList, bool Recursive, bool DeleteReadOnly)
        {
            List<string> Des = new List<string>();
            string f;
            foreach (string d in DirPathList)
            {
                f = Directory.Delete(d, Recursive, DeleteReadOnly);
                if (f != null)
                    Des.Add(f);
            }
            return Des.ToArray();
        }

        /// <summary>
        /// Defaults to a recursive delete that also removes read-only entries.
        /// </summary>
        public static string Delete(string DirPath)
        {
            return Directory.Delete(DirPath, true, true);
        }

        public static string[] Delete(string[] DirPathList)
        {
            List<string> Des = new List<string>();
            string f;
            foreach (string d in DirPathList)
            {
                f = Directory.Delete(d);
                if (f != null)
                    Des.Add(f);
            }
            return Des.ToArray();
        }

        public static string Rename(string DirPath, string NewFolderName)
        {
            try
            {
                DirectoryBase Src = new DirectoryBase(DirPath);
                // A name equal under string.CompareTo returns the current full path without
                // touching the disk.
                if (Src.Name.CompareTo(NewFolderName) == 0)
                    return Src.FullName;
                // Renaming is a move within the same parent, with no overwrite and no
                // copy-then-delete fallback across volumes.
                DirectoryBase Des = new DirectoryBase(Path.Combine(Src.Parent, NewFolderName));
                return Src.MoveTo(Des, false ,false);
            }
            catch (FileIOException e)
            {
                throw e;
            }
        }

        public static string CutPaste(string SrcDirPath, string DesDirPath, bool Overwrite, bool AcrossVolume)
        {
            try
            {
                DirectoryBase Src = new DirectoryBase(SrcDirPath);
                // The target keeps the source folder's name under DesDirPath.
                DirectoryBase Des = new DirectoryBase(Path.Combine(DesDirPath, Src.Name));
                return Src.MoveTo(Des, Overwrite, AcrossVolume);
            }
            catch (FileIOException e)
            {
                throw e;
            } 
        }

        public static string CutPaste(string SrcDirPath, string DesDirPath, bool Overwrite)
        {
            // Cross-volume fallback is on by default in this overload.
            return Directory.CutPaste(SrcDirPath, DesDirPath, Overwrite, true);
        }

        public static string CutPaste(string SrcDirPath, string DesDirPath)
        {
            return Directory.CutPaste(SrcDirPath, DesDirPath, false);
        }

        #endregion Methods
    }
}
