/*
 * Describes a protocol package as an XML document: its file sets per category, run order, settings
 * and run setup. DefaultFileInfo builds a ready-made template, and CheckFileExists tests that each
 * named file is present in a package folder. The check runs in a fixed order: file sets, then
 * settings, then run setup information, then the deck setup file. It stops at the first missing
 * file. Dispose clears and drops the collections afterwards.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager
{
    /// <summary>
    /// File info xml file.
    /// </summary>
    public class FileInfo
    {
		/// <summary>
		/// Version number.
		/// </summary>
        [XmlAttribute]
        public string Version { get; set; }

		/// <summary>
		/// Protocol name.
		/// </summary>
        [XmlAttribute]
        public string ProtocolName { get; set; }

        /// <summary>
        /// Description of the protocol.
        /// </summary>
        [XmlAttribute]
        public string Description { get; set; }

        /// <summary>
        /// List of protocol packaged file set.
        /// </summary>
        [XmlArray("Collection")]
        [XmlArrayItem("Files")]
        public List<PackagedProtocolFileSet> PackagedProtocolFileSets { get; set; }

		/// <summary>
		/// Run information.
		/// </summary>
        [XmlArray("RunOrder")]
        [XmlArrayItem("Run")]
        public List<RunInfo> RunInfos { get; set; }

		/// <summary>
		/// Protocol setting.
		/// </summary>
		public ProtocolSettings ProtocolSettings { get; set; }

		/// <summary>
		/// Run setup.
		/// </summary>
		public RunSetup RunSetup { get; set; }

        /// <summary>
        /// Default file info object.
        /// </summary>
        [XmlIgnore]
        public static FileInfo DefaultFileInfo
        {
            // A new object is built on every read, so callers can change the result without
            // affecting later reads.
            get
            {
                // Twelve file sets get IDs 1 to 12. Each category constructor adds six typed files
                // with no names. RunInfos and RunSetup are left null.
                FileInfo fileInfo = new FileInfo
                {
                    ProtocolName = "Default Protocol Name",
                    Description = "Default Description",
                    Version = "1.0",

                    PackagedProtocolFileSets = new List<PackagedProtocolFileSet>()
                    {
                        new PackagedProtocolFileSet(ProtocolCategory.S4C) { ID = 1 },
                        new PackagedProtocolFileSet(ProtocolCategory.S4Post) { ID = 2 },
                        new PackagedProtocolFileSet(ProtocolCategory.S4Pre) { ID = 3 },
                        new PackagedProtocolFileSet(ProtocolCategory.S4QC) { ID = 4 },
                        new PackagedProtocolFileSet(ProtocolCategory.S4QPost) { ID = 5 },
                        new PackagedProtocolFileSet(ProtocolCategory.S4QPre) { ID = 6 },
                        new PackagedProtocolFileSet(ProtocolCategory.S8C) { ID = 7 },
                        new PackagedProtocolFileSet(ProtocolCategory.S8Post) { ID = 8 },
                        new PackagedProtocolFileSet(ProtocolCategory.S8Pre) { ID = 9 },
                        new PackagedProtocolFileSet(ProtocolCategory.S8QC) { ID = 10 },
                        new PackagedProtocolFileSet(ProtocolCategory.S8QPost) { ID = 11 },
                        new PackagedProtocolFileSet(ProtocolCategory.S8QPre) { ID = 12 },
                    },
                    ProtocolSettings = new ProtocolSettings()
                    {
                        SettingCollection = new List<ProtocolSetting>()
                        {
                            new ProtocolSetting { FileName = "Default File Name", Version = "1.0", Category = SettingCategory.None.ToString() },
                        },
                    },
                };
                return fileInfo;
            }
        }

        /// <summary>
        /// Check that packaged file exists on protocol folder.
        /// </summary>
        /// <param name="protocolPackageFolder">Protocol folder containing files to be checked.</param>
        /// <returns>Error message if missing; otherwise, empty.</returns>
        public string CheckFileExists(string protocolPackageFolder)
        {
            // This stays empty unless a file is missing, so an empty result means every named file
            // was found.
            string errorMessage = string.Empty;

            if (PackagedProtocolFileSets != null)
            {
                foreach (PackagedProtocolFileSet packagedFileSet in PackagedProtocolFileSets)
                {
                    foreach (PackagedFile packagedFile in packagedFileSet.PackagedFiles)
                    {
                        // Entries without a file name are skipped, so the unnamed placeholders
                        // from the default template pass the check.
                        if (!string.IsNullOrEmpty(packagedFile.FileName))
                        {
                            // Names are joined to the folder with Path.Combine; a rooted file name
                            // would replace the folder path entirely.
                            if (!System.IO.File.Exists(System.IO.Path.Combine(protocolPackageFolder, packagedFile.FileName)))
                            {
                                // Only the first missing file is reported, prefixed with its set's
                                // category, and later files are not checked.
                                errorMessage = $"{packagedFileSet.Category} - {packagedFile.FileName} is missing in {protocolPackageFolder}.";
                                return errorMessage;
                            }
                        }
                    }
                }
            }

			if (ProtocolSettings != null)
			{
				foreach (ProtocolSetting item in ProtocolSettings.SettingCollection)
				{
					// For None Applicable Setting type No need to check file exists.
					if (!string.IsNullOrEmpty(item.FileName) && (item.Category != SettingCategory.None.ToString()))
					{
						//Skip default file check
						if (item.FileName == "Default Labware Table" || item.FileName == "Default Thermal Configuration")
						{
							// These two names are skipped even when a file with that name is
							// absent.
							continue;
						}
						if (!System.IO.File.Exists(System.IO.Path.Combine(protocolPackageFolder, item.FileName)))
						{
							errorMessage = $"{item.FileName} is missing in {protocolPackageFolder}.";
							return errorMessage;
						}
					}
				}
			}

            // Both the information list and the deck setup are optional, so each is checked only
            // when present and named.
            if (RunSetup != null)
            {
                if(RunSetup.RunSetupInformation != null)
                {
                    foreach (InformationPackagedFile runSetupPackagedFile in RunSetup.RunSetupInformation)
                    {
                        if (!string.IsNullOrEmpty(runSetupPackagedFile.FileName))
                        {
                            if (!System.IO.File.Exists(System.IO.Path.Combine(protocolPackageFolder, runSetupPackagedFile.FileName)))
                            {
                                errorMessage = $"{runSetupPackagedFile.Type} - {runSetupPackagedFile.FileName} is missing in {protocolPackageFolder}.";
                                return errorMessage;
                            }
                        }
                    }
                }

                if ((RunSetup.RunSetupDeckSetup != null) && !string.IsNullOrEmpty(RunSetup.RunSetupDeckSetup.FileName))
                {
                    if (!System.IO.File.Exists(System.IO.Path.Combine(protocolPackageFolder, RunSetup.RunSetupDeckSetup.FileName)))
                    {
                        // The "DeckSetup" prefix takes the place of the type label used for the
                        // information files.
                        errorMessage = $"DeckSetup - {RunSetup.RunSetupDeckSetup.FileName} is missing in {protocolPackageFolder}.";
                        return errorMessage;
                    }
                }

            }

            // Reaching this point means no named file was missing.
            return errorMessage;
        }

        /// <summary>
        /// Remove allocated collection objects.
        /// </summary>
        public void Dispose()
        {
            // Each file set's list is cleared and set to null before the outer list itself is
            // released.
            if (PackagedProtocolFileSets != null)
            {
                foreach (PackagedProtocolFileSet item in PackagedProtocolFileSets)
                {
                    if (item != null && item.PackagedFiles != null)
                    {
                        item.PackagedFiles.Clear();
                        item.PackagedFiles = null;
                    }
                }

                PackagedProtocolFileSets.Clear();
                PackagedProtocolFileSets = null;

                // These collections are released only inside the file-set branch, after the sets
                // have been cleared.
                if (RunInfos != null)
                {
                    RunInfos.Clear();
                    RunInfos = null;
                }

                if (ProtocolSettings != null && ProtocolSettings.SettingCollection != null)
                {
                    ProtocolSettings.SettingCollection.Clear();
                    ProtocolSettings.SettingCollection = null;
                }
            }
        }
    }
}
