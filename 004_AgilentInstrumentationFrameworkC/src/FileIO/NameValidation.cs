namespace Agilent.Instrumentation.Framework.Core.FileIO
{
    /// <summary>
    /// Checks names the user types for files and folders.
    /// </summary>
    public static class NameValidation
    {
        /// <summary>
        /// Characters a folder name may not contain (the list the export screen shows the user).
        /// </summary>
        private static readonly char[] InvalidFolderNameChars = "`~!@#$%^&*()=+[]{}\\|;:'\"<>/?.,".ToCharArray();

        /// <summary>
        /// True when the name is not empty and has none of the invalid characters.
        /// </summary>
        public static bool IsValidFolderName(string name)
        {
            return !string.IsNullOrEmpty(name) && name.IndexOfAny(InvalidFolderNameChars) < 0;
        }
    }
}
