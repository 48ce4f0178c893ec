using System;


namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    /// <summary>
    /// Describes one firmware package. Every field is kept as a string, so sizes and versions are
    /// not parsed or compared here.
    /// </summary>
    public class FirmwareModel
    {
        /// <summary>
        /// Gets or sets the Source.
        /// </summary>
        public string Source { get; set; }
        /// <summary>
        /// Gets or sets the ReleaseNoteUrl.
        /// </summary>
        public string ReleaseNoteUrl { get; set; }
        /// <summary>
        /// Gets or sets the Type.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the Version.
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Gets or sets the Dependency.
        /// </summary>
        public string Dependency { get; set; }
        /// <summary>
        /// Gets or sets the Size.
        /// </summary>
        public string Size { get; set; }
        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Gets or sets the MinHWVersion.
        /// </summary>
        public string MinHwVersion { get; set; }
        /// <summary>
        /// Gets or sets the MinFWVersion.
        /// </summary>
        public string MinFwVersion { get; set; }
        /// <summary>
        /// Gets or sets the Checksum.
        /// </summary>
        public string Checksum { get; set; }
    }

    /// <summary>
    /// Records one upgrade operation: the device, its version before and after, and the outcome.
    /// </summary>
    public class FirmwareTrackingModel
    {
        public string VersionBefore { get; set; }
        public string VersionAfter { get; set; }
        public string StoreId { get; set; }
        public string SerialNumber { get; set; }
        public string Operation { get; set; }
        public string OperationStatus { get; set; }
        public string Source { get; set; }
    }

    /// <summary>
    /// Every value is a string, including UseZip, so the text is sent exactly as stored.
    /// </summary>
    public class FirmwareQueryStringModel
    {
        /// <summary>
        /// Gets or sets the Operation.
        /// </summary>
        public string Operation { get; set; }
        /// <summary>
        /// Gets or sets UseZip. True: Use zip format, False: Use json format
        /// </summary>
        public string UseZip { get; set; }
        /// <summary>
        /// Hardware Version of the request Hardware Model.
        /// </summary>
        public string MyHwVersion { get; set; }
        /// <summary>
        /// Gets or sets FwVersion. Combination of software version and firmware version.
        /// </summary>
        public string MyFwVersion { get; set; }
    }
}
