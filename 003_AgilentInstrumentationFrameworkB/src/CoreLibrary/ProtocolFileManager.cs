/*
 * Keeps a supported-protocol list in step with the protocol package files on disk and answers
 * lookups against it. The constructor loads the list from the writable settings path, seeding it
 * from the application's default copy if it is absent. It then reads the protocol-to-application
 * map from an embedded resource and starts a background thread running CheckProtocolList. That
 * check drops versions whose .bjp file is in neither the protocol folder nor the template folder,
 * and copies template files in where needed. If anything was dropped, it calls LoadDefaultProtocol
 * to unpack each template package and add its version back. GetApplicationList and GetProtocolList
 * join that thread before reading, and unpacking writes each package entry under the folder last
 * passed to DecryptProtocolFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager;
using Agilent.Instrumentation.Framework.Bluejay.PGP;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using FileIO = Agilent.Instrumentation.Framework.Core.FileIO;

namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    internal class ProtocolFileManager
    {
        /// <summary>
        /// Relative to CurrentAppPath; the file there is the default list copied in when the
        /// writable list file does not exist yet.
        /// </summary>
        const string APP_SETTING_XML_PATH = "/Settings/SupportedProtocolsList.xml";
        /// <summary>
        /// Package extension, used both to find template packages and to build file names of the
        /// form "{name}_v{version}.bjp".
        /// </summary>
        const string BJP_EXTENSION = ".bjp";
        /// <summary>
        /// Correct protocol name, used to rename list entries that carry the misspelled legacy
        /// name.
        /// </summary>
        const string XTHS_PROTOCOL_NAME = "SureSelectXT HS-Illumina";
        /// <summary>
        /// Resource name suffix; the constructor prefixes it with the assembly file name and
        /// ".Settings." to locate the embedded mapping of protocols to applications.
        /// </summary>
        const string PROTOCOL_APPLICATION_FILE = "ProtocolApplication.xml";
        /// <summary>
        /// Bucket name that GetApplicationList reports, and GetProtocolList accepts, for protocols
        /// with no application.
        /// </summary>
        const string OTHER = "Other";
        #region Members
        /// <summary>
        /// Live only during DecryptProtocolFile; that method replaces it and releases it again
        /// after unpacking.
        /// </summary>
        private PGPHelper m_PGPHelper;
        /// <summary>
        /// The in-memory supported-protocol list, mutated by the check thread and by
        /// GetApplicationList and written back to SupportedProtocolListFilePath.
        /// </summary>
        private ProtocolDetails m_protocolDetails;
        /// <summary>
        /// True while CheckProtocolList runs on the background thread.
        /// </summary>
        private bool m_isChecking = false;
        /// <summary>
        /// Mapping loaded from the embedded resource, used to fill in Protocol.Application when the
        /// list entry has none.
        /// </summary>
        private ProtocolApplications m_protocolApplications;
        /// <summary>
        /// Started once by the constructor; null if construction failed before it was created, in
        /// which case the null-conditional Join calls skip waiting.
        /// </summary>
        private Thread m_checkThread;
        #endregion

        #region Properties
        /// <summary>
        /// Assigning a new object replaces the list that the getters and the check work on.
        /// </summary>
        public ProtocolDetails ProtocolDetails { get => m_protocolDetails; set => m_protocolDetails = value; }
        public ProtocolApplications ProtocolApplications { get => m_protocolApplications; set => m_protocolApplications = value; }
        /// <summary>
        /// Read-only view of the flag CheckProtocolList sets and clears.
        /// </summary>
        public bool IsChecking { get => m_isChecking; }
        #endregion

        /// <summary>
        /// Destination folder shared between DecryptProtocolFile and the output-stream handler, so
        /// it must be set before Unpack is called.
        /// </summary>
        private string m_destinatinFilePath = string.Empty;

        /// <summary> Class constructor. </summary>
        public ProtocolFileManager()
        {
            // Any failure in these steps is passed to HandleException and stops the rest of
            // construction, so the list, the mapping or the check thread may be left unset.
            try
            {
                // make sure protocol directory existed
                if (!Directory.Exists(BluejaySettings.PathCollection.ProtocolFilesPath))
                    Directory.CreateDirectory(BluejaySettings.PathCollection.ProtocolFilesPath);
                // check SupportedProtocolListFile exist, if not then copy from Settings folder(ie. default SupportedProtocolListFile)
                if (!File.Exists(BluejaySettings.PathCollection.SupportedProtocolListFilePath))
                {
                    // Seeds the writable list from the default shipped with the application, so
                    // the deserialize below always has a file to read on first run.
                    File.Copy(BluejaySettings.PathCollection.CurrentAppPath + APP_SETTING_XML_PATH,
                        BluejaySettings.PathCollection.SupportedProtocolListFilePath);
                }

                // read SupportedProtocolList
                m_protocolDetails = new ProtocolDetails();
                // Deserializer returns a new object, which replaces the empty instance created
                // just above.
                m_protocolDetails = m_protocolDetails.Deserializer(
                    BluejaySettings.PathCollection.SupportedProtocolListFilePath);

                // read content from ProtocolApplication.xml
                Assembly thisExe;
                // The mapping is read from a resource inside this assembly rather than from disk.
                thisExe = System.Reflection.Assembly.GetExecutingAssembly();
                // Builds the resource name from the assembly's file name without extension; for a
                // CodeBase ending in "Core.dll" the name would be
                // "Core.Settings.ProtocolApplication.xml".
                string file = string.Format("{0}.Settings.{1}",
                    System.IO.Path.GetFileNameWithoutExtension(thisExe.GetName().CodeBase),
                    PROTOCOL_APPLICATION_FILE);

                // If no resource has this name, GetManifestResourceStream returns null and the
                // StreamReader constructor throws, which lands in the catch below.
                XmlSerializer sr;
                using (Stream resource = thisExe.GetManifestResourceStream(file))
                {
                    using (StreamReader reader = new StreamReader(resource))
                    {
                        sr = new XmlSerializer(typeof(ProtocolApplications));
                        // The "as" cast yields null if the deserialized object is not a
                        // ProtocolApplications.
                        m_protocolApplications = sr.Deserialize(reader)
                            as ProtocolApplications;
                    }
                }

                // The list check runs on a separate thread, so the constructor returns before the
                // list is repaired. IsChecking reports progress, and the list getters wait for
                // the check to finish.
                m_checkThread = new Thread(CheckProtocolList);
                // Started last, so the thread sees the loaded list and mapping.
                m_checkThread.Start();
            }
            catch (Exception ex)
            {
                // Only the message text is passed on; the exception itself is not rethrown, so
                // callers still get an instance.
                HandleException.Process("ProtocolFileManager.ProtocolFileManager(): " + ex.Message);
            }
        }

        /// <summary>
        /// Releases the PGP helper only if one is still held, for example after Unpack threw inside
        /// DecryptProtocolFile.
        /// </summary>
        public void Dispose()
        {
            if (m_PGPHelper != null)
            {
                // The handler is removed before disposal so the helper no longer holds a reference
                // back to this instance.
                m_PGPHelper.ReaderOnCreateOutputStream -= new SBPGP.TSBPGPCreateOutputStreamEvent(this.PgpHelper_ReaderOnCreateOutputStream);
                m_PGPHelper.Dispose();
                m_PGPHelper = null;
            }
        }

        #region Public Method
        /// <summary>
        /// Returns the distinct application names of all listed protocols in list order, or null
        /// when no list was loaded. For example, protocols with applications "A", "A", an empty one
        /// and "B" give ["A", "Other", "B"].
        /// </summary>
        public List<string> GetApplicationList()
        {
            // Waits for the background check so the list is not read while it is being repaired.
            m_checkThread?.Join();
            if (m_protocolDetails == null || m_protocolDetails.Protocols == null) return null;

            //add application name
            List<string> appList = new List<string>();

            // Each protocol without an application takes the first matching entry from the
            // embedded mapping; this writes into the shared list, so GetProtocolList sees the
            // filled-in names only after this method has run.
            foreach (Protocol p in m_protocolDetails.Protocols)
            {
                if (string.IsNullOrEmpty(p.Application))
                {
                    // Assumes the mapping was loaded; a null mapping would throw here.
                    foreach (ProtocolApplication pa in m_protocolApplications.ProtocolApplicationList)
                    {
                        if (p.ProtocolName == pa.Protocol)
                        {
                            p.Application = pa.Application;
                            // The first mapping with the same protocol name wins.
                            break;
                        }
                    }
                }

                // A protocol still lacking an application after the lookup is counted under
                // "Other".
                if (!string.IsNullOrEmpty(p.Application))
                {
                    if (!appList.Contains(p.Application))
                        appList.Add(p.Application);
                }
                else
                {
                    if (!appList.Contains(OTHER))//if application is missing, put Application name "Other"
                        appList.Add(OTHER);
                }
            }
            return appList;
        }

        /// <summary>
        /// Returns, in list order, the names of protocols whose application equals the argument, or
        /// null when no list was loaded. Passing "Other" returns the protocols whose application is
        /// empty.
        /// </summary>
        public List<string> GetProtocolList(string application)
        {
            // Joins the check thread for the same reason as GetApplicationList.
            m_checkThread?.Join();
            if (m_protocolDetails == null || m_protocolDetails.Protocols == null) return null;

            List<string> protocolNamelist = new List<string>();

            foreach (Protocol p in m_protocolDetails.Protocols)
            {
                // Entries with an empty name are never returned.
                if (!string.IsNullOrEmpty(p.ProtocolName))
                {
                    // A protocol with an empty application matches only when "Other" is asked for;
                    // one with an application matches only on an exact, case-sensitive comparison.
                    if ((!string.IsNullOrEmpty(p.Application) && p.Application == application) ||
                        (string.IsNullOrEmpty(p.Application) && application == OTHER))
                        protocolNamelist.Add(p.ProtocolName);
                }
            }
            return protocolNamelist;
        }

        /// <summary> Get the Selected Protocol Version </summary>
        /// <param name="selectedProtocolName"></param>
        /// <returns></returns>
        public ProtocolVersion GetSelectedProtocolVersion(string selectedProtocolName)
        {
            // Null list means nothing to look up; a null Protocols collection would still throw in
            // the loop.
            if (m_protocolDetails == null) return null;

            // Scans every protocol with the given name and returns the first version flagged
            // Selected; if a same-named entry has no selected version, later entries are still
            // searched.
            foreach (Protocol p in m_protocolDetails.Protocols)
            {
                if (p.ProtocolName == selectedProtocolName)
                {
                    foreach (ProtocolVersion v in p.Version)
                    {
                        if (v.Selected == true)
                        {
                            return v;
                        }

                    }
                }
            }

            // Reached when the name is not listed or none of its versions is selected.
            return null;
        }

        ///<summary> Decrypt the protocol packager file</summary>
        ///<param name="sourceFile"> source file </param>
        ///<param name="destinationFile"> destination file </param>
        public void DecryptProtocolFile(string sourceFile, string destinationFile)
        {
            // Clears out any earlier unpack output so files from a previous package do not mix
            // with this one.
            if (Directory.Exists(destinationFile))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(destinationFile);
                // The second argument differs from the true passed elsewhere; the recursive
                // Directory.Delete below then removes the folder itself.
                FileIO.Directory.DeleteDirectory(dirInfo, false);
                Directory.Delete(destinationFile, true);
            }

            Directory.CreateDirectory(destinationFile);
            // Recorded for PgpHelper_ReaderOnCreateOutputStream, which runs during Unpack and
            // resolves every entry against this folder.
            m_destinatinFilePath = destinationFile;

            // A helper left over from an earlier failed call is detached and released before a new
            // one is made.
            if (m_PGPHelper != null)
            {
                m_PGPHelper.ReaderOnCreateOutputStream -= new SBPGP.TSBPGPCreateOutputStreamEvent(this.PgpHelper_ReaderOnCreateOutputStream);
                m_PGPHelper.Dispose();
                m_PGPHelper = null;
            }

            m_PGPHelper = new PGPHelper();
            m_PGPHelper.ReaderOnCreateOutputStream += this.PgpHelper_ReaderOnCreateOutputStream;
            // Unpacking raises ReaderOnCreateOutputStream once per entry; exceptions from Unpack
            // or the handler propagate to the caller and skip the cleanup below.
            m_PGPHelper.Unpack(sourceFile);
            // Detaches and releases the helper straight after unpacking, so m_PGPHelper is null
            // again on success.
            m_PGPHelper.ReaderOnCreateOutputStream -= new SBPGP.TSBPGPCreateOutputStreamEvent(this.PgpHelper_ReaderOnCreateOutputStream);
            m_PGPHelper.Dispose();
            m_PGPHelper = null;
        }

        /// <summary>
        /// Supplies the output stream for each unpacked entry, creating the destination folder if
        /// it was removed meanwhile.
        /// </summary>
        public void PgpHelper_ReaderOnCreateOutputStream(object Sender, string Filename, DateTime TimeStamp, ref Stream Stream, ref Boolean FreeOnExit)
        {
            if (!Directory.Exists(m_destinatinFilePath))
                Directory.CreateDirectory(m_destinatinFilePath);

            // Normalizes the destination and appends a separator so the prefix check cannot be
            // satisfied by a sibling folder, e.g. base "C:\out\" does not prefix "C:\out2\x".
            string baseDir = Path.GetFullPath(m_destinatinFilePath);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;

            // Resolves the entry name against the base; a name such as "..\x.xml" resolves to the
            // parent folder and fails the check below.
            string targetPath = Path.GetFullPath(Path.Combine(baseDir, Filename));
            // The prefix test ignores case, so paths differing only in letter case are treated as
            // inside the folder.
            if (!targetPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException(string.Format("Package entry is outside the destination folder. Filename = {0}", Filename));

            // FileMode.Create overwrites an existing file with the same name.
            Stream = new FileStream(targetPath, FileMode.Create);
            // Hands the stream over to the reader so it is freed when the entry is finished.
            FreeOnExit = true;
        }

        /// <summary>
        /// Check SupportedProtocolList if installed protocol is missing and update SupportedProtocolList</summary>
        /// <returns> return True if default protocol update needed</returns>
        public Boolean CheckMissingProtocolList()
        {
            // Set only when a version is removed from the list; it is the return value and tells
            // CheckProtocolList to reload defaults.
            Boolean bPathUpdate = false;
            // Set when the list changed in a way that needs saving but no version was removed.
            Boolean bProtocolUpdate = false;

            try
            {
                // An empty or missing list only logs a message and returns false.
                if (m_protocolDetails != null && m_protocolDetails.Protocols != null && m_protocolDetails.Protocols.Count > 0)
                {
                    String sFile;
                    String tFilePath = string.Empty;
                    String pFolderPath = string.Empty;
                    String uFolderPath = string.Empty;

                    // Iterates backwards so removing a protocol or version does not shift the
                    // entries still to be visited.
                    for (int i = m_protocolDetails.Protocols.Count - 1; i >= 0; i--)
                    {
                        // for version before 1.6, FileInfo.ProtocolName was incorrectly named as "SureSelectXT HS-Illumuina"
                        // Need to correct naming
                        if (m_protocolDetails.Protocols[i].ProtocolName == "SureSelectXT HS-Illumuina")
                        {
                            // Deletes the legacy-named protocol and unzip folders before renaming,
                            // so only folders under the correct name remain in use.
                            DebugLogger.Instance.AddDebug("Found incorrect naming of protocol");
                            pFolderPath = string.Format("{0}/{1}",
                                BluejaySettings.PathCollection.ProtocolFilesPath,
                                m_protocolDetails.Protocols[i].ProtocolName);

                            if (Directory.Exists(pFolderPath))
                            {
                                DirectoryInfo sInfo = new DirectoryInfo(pFolderPath);
                                FileIO.Directory.DeleteDirectory(sInfo, true);
                            }

                            uFolderPath = string.Format("{0}/{1}",
                                BluejaySettings.PathCollection.ProtocolUnzipPath,
                                m_protocolDetails.Protocols[i].ProtocolName);

                            if (Directory.Exists(uFolderPath))
                            {
                                DirectoryInfo destInfo = new DirectoryInfo(uFolderPath);
                                FileIO.Directory.DeleteDirectory(destInfo, true);
                            }

                            // The rename or removal below changes the list, so it must be saved.
                            bProtocolUpdate = true;

                            // rename it unless the correctly named protocol is already in the list
                            if (!m_protocolDetails.Protocols.Any(d => d.ProtocolName == XTHS_PROTOCOL_NAME))
                                m_protocolDetails.Protocols[i].ProtocolName = XTHS_PROTOCOL_NAME;
                            else
                            {
                                // remove from list as it is already existed
                                m_protocolDetails.Protocols.Remove(m_protocolDetails.Protocols[i]);
                                // The removed entry has no versions left to check, so the version
                                // loop is skipped.
                                continue;
                            }
                        }

                        // Backwards for the same reason as the outer loop, since versions may be
                        // removed.
                        for (int j = m_protocolDetails.Protocols[i].Version.Count - 1; j >= 0; j--)
                        {
                            // File name for one version, e.g. protocol "P" version "1.2" gives
                            // "P_v1.2.bjp".
                            sFile = string.Format("{0}_v{1}{2}",
                                m_protocolDetails.Protocols[i].ProtocolName,
                                m_protocolDetails.Protocols[i].Version[j].Version, BJP_EXTENSION);

                            // Absolute location of that version's package under ProtocolFilesPath.
                            pFolderPath = string.Format("{0}/{1}/{2}",
                                BluejaySettings.PathCollection.ProtocolFilesPath,
                                m_protocolDetails.Protocols[i].ProtocolName, sFile);

                            // When the package is present, only the stored Path may need changing.
                            if (File.Exists(pFolderPath))
                            {
                                //check Path if not matched then mark path change
                                if (pFolderPath != m_protocolDetails.Protocols[i].Version[j].Path)
                                {
                                    // Runs whenever the stored Path differs from the absolute path
                                    // built above.
                                    DebugLogger.Instance.AddDebug("ProtocolFileManager", "CheckMissingProtocol",
                                        string.Format("Update path in SupportedProtocolList. Protocol = {0}, Version = {1}",
                                        m_protocolDetails.Protocols[i].ProtocolName,
                                            m_protocolDetails.Protocols[i].Version[j].Version));

                                    // Stores the path in the relative "/Files/Protocols/..." form
                                    // rather than the absolute one just compared.
                                    m_protocolDetails.Protocols[i].Version[j].Path = string.Format("/Files/Protocols/{0}/{1}",
                                        m_protocolDetails.Protocols[i].ProtocolName, sFile);
                                    bProtocolUpdate = true;
                                }
                            }
                            else
                            {
                                // Fallback location: the same file name in the template folder.
                                tFilePath = string.Format("{0}/{1}",
                                    BluejaySettings.PathCollection.TemplateFolderPath, sFile);

                                // in case of file is missing then check from template folder
                                if (!File.Exists(tFilePath))
                                {
                                    // if protocol file is not found in both Protocol folder and Template folder, 
                                    // then remove it from list
                                    string removedVersion = m_protocolDetails.Protocols[i].Version[j].Version;
                                    // Removal sets bPathUpdate, which makes this method skip
                                    // saving and lets LoadDefaultProtocol rebuild and save the
                                    // list instead.
                                    m_protocolDetails.Protocols[i].Version.RemoveAt(j);
                                    bPathUpdate = true;
                                    DebugLogger.Instance.AddDebug("ProtocolFileManager", "CheckMissingProtocolList",
                                        string.Format("Cannot find protocol in Protocol folder and template folder. Name ={0}, Version = {1}",
                                        m_protocolDetails.Protocols[i].ProtocolName,
                                        removedVersion));
                                }
                                else
                                {
                                    // check Protocol Directory existed
                                    if (!Directory.Exists(Path.Combine(BluejaySettings.PathCollection.ProtocolFilesPath,
                                        m_protocolDetails.Protocols[i].ProtocolName)))
                                    {
                                        // Creates the per-protocol folder so the copy below has a
                                        // target.
                                        Directory.CreateDirectory(Path.Combine(BluejaySettings.PathCollection.ProtocolFilesPath,
                                        m_protocolDetails.Protocols[i].ProtocolName));
                                    }

                                    // copy from Template folder to Protocol folder(do not encrypt)
                                    DebugLogger.Instance.AddDebug("ProtocolFileManager", "CheckMissingProtocolList",
                                        string.Format("Copy protocol from Template folder to Protocol folder and update path inside SupportedProtocolList. Name ={0}, Version = {1}",
                                        m_protocolDetails.Protocols[i].ProtocolName,
                                        m_protocolDetails.Protocols[i].Version[j].Version));
                                    // Overwrites any existing file; the read-only flag copied from
                                    // the template is then cleared so later writes or deletes
                                    // succeed.
                                    File.Copy(tFilePath, pFolderPath, true);
                                    FileIO.File.RemoveFileAttributes(pFolderPath, FileAttributes.ReadOnly);

                                    // update supportedProtocolList
                                    m_protocolDetails.Protocols[i].Version[j].Path =
                                        string.Format("/Files/Protocols/{0}/{1}",
                                        m_protocolDetails.Protocols[i].ProtocolName, sFile);
                                    // The file now exists in the protocol folder, so only a save
                                    // is needed, not a reload.
                                    bProtocolUpdate = true;
                                }
                            }
                        }

                        // A protocol left with exactly one version gets it marked selected so
                        // GetSelectedProtocolVersion can find it.
                        if (m_protocolDetails.Protocols[i].Version.Count == 1)
                        {
                            m_protocolDetails.Protocols[i].Version[0].Selected = true;
                        }
                    }

                    // Saves only when changes were made and no version was removed; after a
                    // removal the save is left to LoadDefaultProtocol.
                    if (!bPathUpdate && bProtocolUpdate)
                    {
                        // Read-only is cleared first so Serialize can overwrite the file.
                        FileIO.File.RemoveFileAttributes(BluejaySettings.PathCollection.SupportedProtocolListFilePath,
                            FileAttributes.ReadOnly);
                        m_protocolDetails.Serialize(m_protocolDetails,
                            BluejaySettings.PathCollection.SupportedProtocolListFilePath);
                    }
                }
                else
                {
                    // Nothing is saved in this case.
                    DebugLogger.Instance.AddDebug("ProtocolFileManager", "CheckSupportedProtocolList",
                        "No protocol available");
                }
            }
            catch (Exception ex)
            {
                // On failure the flag reached so far is still returned, so a removal made before
                // the error still triggers LoadDefaultProtocol.
                HandleException.Process("ProtocolFileManager.CheckMissingProtocolList", ex);
            }

            // True means at least one version was dropped for having no package in either folder.
            return bPathUpdate;
        }

        /// <summary> 
        /// Extract default protocols from Template folder, then check whether
        /// protocol file is already existed inside supportedProtocolList,
        /// If not, then add/update protocol version value</summary>
        public void LoadDefaultProtocol()
        {
            // Any unhandled failure is logged and skips the final save, and the finally block
            // still deletes TempPath.
            try
            {
                string protocolFolder = string.Empty;
                string protocolFilename = string.Empty;
                string templateFile = string.Empty;
                // Every package is unpacked into this same folder, which DecryptProtocolFile
                // empties before each package.
                string protocolPath = Path.Combine(BluejaySettings.PathCollection.TempPath, "Unzip");
                string protocolUnzipPath = string.Empty;
                string xmlFile = string.Empty;
                Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager.FileInfo fileInfo =
                    new Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager.FileInfo();

                // Only .bjp files directly in the template folder are considered.
                string[] tFiles = Directory.GetFiles(BluejaySettings.PathCollection.TemplateFolderPath,
                    string.Format("*{0}", BJP_EXTENSION));

                if (tFiles != null && tFiles.Count() > 0)
                {
                    foreach (string filename in tFiles)
                    {
                        // Each template is copied into TempPath first, so it is unpacked from a
                        // private, writable copy.
                        protocolFilename = Path.GetFileName(filename);
                        if (!Directory.Exists(BluejaySettings.PathCollection.TempPath))
                            Directory.CreateDirectory(BluejaySettings.PathCollection.TempPath);

                        templateFile = Path.Combine(BluejaySettings.PathCollection.TempPath, protocolFilename);
                        // Clears read-only on any earlier copy so File.Delete succeeds.
                        if (File.Exists(templateFile))
                        {
                            FileIO.File.RemoveFileAttributes(templateFile, FileAttributes.ReadOnly);
                            File.Delete(templateFile);
                        }

                        // File.Copy would throw if the target still existed, hence the delete
                        // above.
                        File.Copy(filename, templateFile);
                        // Set the option so that the file is read-write
                        FileIO.File.RemoveFileAttributes(templateFile, FileAttributes.ReadOnly);

                        // A package that cannot be unpacked is logged and skipped; the remaining
                        // templates are still processed.
                        try
                        {
                            DecryptProtocolFile(templateFile, protocolPath);
                        }
                        catch (Exception ex)
                        {
                            HandleException.Process(
                                string.Format("ProtocolFileManager.LoadDefaultProtcol:DecryptProtocolFile({0})", templateFile), ex);
                            continue;
                        }


                        // FileInfo.xml in the package gives the protocol name and version that the
                        // package belongs to.
                        xmlFile = Path.Combine(protocolPath, "FileInfo.xml");
                        if (!File.Exists(xmlFile))
                        {
                            DebugLogger.Instance.AddDebug("ProtocolFileManager", "ProtocolFileManager",
                                string.Format("Cannot find FileInfo.xml. Filename = {0}", protocolFilename));
                            continue;
                        }

                        try
                        {
                            // A package whose FileInfo.xml cannot be parsed is skipped like the
                            // other bad cases below.
                            fileInfo = Core.XMLSerialization.Deserialize<Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager.FileInfo>(xmlFile);
                        }
                        catch (Exception ex)
                        {
                            HandleException.Process(
                                string.Format("ProtocolFileManager.ProtocolFileManager:Deserialize({0})", protocolFilename), ex);
                            continue;
                        }

                        if (fileInfo == null)
                        {
                            DebugLogger.Instance.AddDebug("ProtocolFileManager", "LoadDefaultProtocol",
                                string.Format("fileInfo is null. Filename = {0}", protocolFilename));
                            continue;
                        }

                        // A name is needed to find the list entry and a version to name the files.
                        if (string.IsNullOrEmpty(fileInfo.ProtocolName))
                        {
                            DebugLogger.Instance.AddDebug("ProtocolFileManager", "LoadDefaultProtocol",
                                string.Format("Protocol name is empty. Filename = {0}", protocolFilename));
                            continue;
                        }
                        if (string.IsNullOrEmpty(fileInfo.Version))
                        {
                            DebugLogger.Instance.AddDebug("ProtocolFileManager", "LoadDefaultProtocol",
                               string.Format("Version is empty. Filename = {0}", protocolFilename));
                            continue;
                        }

                        // SingleOrDefault throws if two list entries share this name, which ends
                        // the whole load in the outer catch without saving.
                        Protocol protocol = m_protocolDetails.Protocols.SingleOrDefault(d => d.ProtocolName == fileInfo.ProtocolName);
                        // Templates only add versions to protocols already in the list; unknown
                        // protocols are skipped.
                        if (protocol == null)
                        {
                            DebugLogger.Instance.AddDebug("ProtocolFileManager", "LoadDefaultProtocol",
                                  string.Format("The protocol is not available inside SupportedProtocolList. Filename = {0}",
                                  protocolFilename));
                            continue;
                        }
                        //check Version
                        else
                        {
                            //if version if existed then don't need to update
                            if (protocol.Version.Any(d => d.Version == fileInfo.Version))
                            {
                                // A version already listed is left unchanged, so an existing entry
                                // is never replaced by the template.
                                DebugLogger.Instance.AddDebug("ProtocolFileManager", "LoadDefaultProtocol",
                                      string.Format("The protocol version is not available inside SupportedProtocolList. Filename = {0}. Versio = {1}",
                                      protocolFilename, fileInfo.Version));
                                continue;
                            }

                            // check Protocol Directory existed
                            protocolFolder = Path.Combine(BluejaySettings.PathCollection.ProtocolFilesPath, fileInfo.ProtocolName);
                            // Creates the per-protocol folder before copying into it.
                            if (!Directory.Exists(protocolFolder))
                                Directory.CreateDirectory(protocolFolder);

                            // copy template file(bjp) to protocol folder                           
                            File.Copy(templateFile, string.Format("{0}/{1}_v{2}{3}",
                                protocolFolder, fileInfo.ProtocolName, fileInfo.Version, BJP_EXTENSION), true);

                            //copy unzip file to destination folder
                            protocolUnzipPath = string.Format("{0}/{1}/{2}",
                                BluejaySettings.PathCollection.ProtocolUnzipPath,
                                fileInfo.ProtocolName, fileInfo.Version);

                            // Unpacked files go to ProtocolUnzipPath/{name}/{version}, one folder
                            // per version.
                            if (!Directory.Exists(protocolUnzipPath))
                                Directory.CreateDirectory(protocolUnzipPath);


                            // Copies only the top-level files of the unpack folder, overwriting
                            // any earlier copies.
                            string[] protocolTempFiles = Directory.GetFiles(protocolPath);
                            foreach (string fn in protocolTempFiles)
                            {
                                File.Copy(fn, Path.Combine(protocolUnzipPath, Path.GetFileName(fn)), true);
                            }

                            // The stored path uses the same relative form and file name pattern as
                            // CheckMissingProtocolList, so the next check finds the file.
                            ProtocolVersion pv = new ProtocolVersion
                            {
                                Version = fileInfo.Version,
                                Path = string.Format("/Files/Protocols/{0}/{0}_v{1}{2}",
                                fileInfo.ProtocolName, fileInfo.Version, BJP_EXTENSION)
                            };

                            // if no version of the protocol is selected yet,
                            // set this item as default selected value;
                            if (protocol.Version == null)
                            {
                                // A new version list starts with this version selected.
                                protocol.Version = new List<ProtocolVersion>();
                                pv.Selected = true;
                            }
                            else
                            {
                                // The new version becomes selected only if none already is, so an
                                // existing user selection is kept.
                                if (!protocol.Version.Any(d => d.Selected))
                                {
                                    pv.Selected = true;
                                }
                            }

                            protocol.Version.Add(pv);
                        }
                    }
                }

                //remove protocols without any version from supportedProtocollist
                for (int i = m_protocolDetails.Protocols.Count - 1; i >= 0; i--)
                {
                    // Protocols that end up with no version, for example all removed by the check
                    // and none supplied by a template, are dropped.
                    if (m_protocolDetails.Protocols[i].Version.Count == 0)
                        m_protocolDetails.Protocols.RemoveAt(i);
                }

                // Set the option so that the file is read-write
                FileIO.File.RemoveFileAttributes(BluejaySettings.PathCollection.SupportedProtocolListFilePath, FileAttributes.ReadOnly);

                //write supportedProtocol file here
                m_protocolDetails.Serialize(m_protocolDetails, BluejaySettings.PathCollection.SupportedProtocolListFilePath);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown.
                HandleException.Process("ProtocolFileManager.LoadDefaultProtocol", ex);
            }
            finally
            {
                // Removes the template copies and the Unzip folder whether or not the load
                // succeeded.
                if (Directory.Exists(BluejaySettings.PathCollection.TempPath))
                    Directory.Delete(BluejaySettings.PathCollection.TempPath, true);
            }
        }

        /// <summary> 
        ///  if any protocol is missing, load default protocol and update protocol list </summary>
        public void CheckProtocolList()
        {
            try
            {
                // Set for the whole check so IsChecking reports true while the list is being
                // repaired.
                m_isChecking = true;

                //check missing protocol in supportedProtocolList
                if (CheckMissingProtocolList())
                    LoadDefaultProtocol();
            }
            catch (Exception ex)
            {
                // Exceptions are logged only; the thread ends normally and the getters' Join still
                // returns.
                HandleException.Process("ProtocolFileManager.CheckProtocolList", ex);
            }
            finally
            {
                // Cleared even when the check failed.
                m_isChecking = false;
            }
        }
        #endregion
    }
}
