using System;
using System.Diagnostics;

namespace Agilent.Instrumentation.Framework.Core.NativeMethod
{
    /// <summary>
    /// Reads the version resource of an installed file (executable or library).
    /// </summary>
    public class NativeInfo
    {
        /// <summary>
        /// Version information of one file.
        /// </summary>
        public class NativeFileInfo
        {
            private readonly Version m_version;

            public NativeFileInfo(Version version)
            {
                m_version = version;
            }

            /// <summary>
            /// The file version, all four parts.
            /// </summary>
            public Version Version
            {
                get { return m_version; }
            }
        }

        /// <summary>
        /// Version of the file at path; throws FileNotFoundException when it does not exist.
        /// </summary>
        public NativeFileInfo GetFileInfo(string path)
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
            return new NativeFileInfo(new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart));
        }
    }
}
