namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    /// <summary>
    /// Formats text for the application's screens.
    /// </summary>
    internal static class StringFormatter
    {
        /// <summary>
        /// Returns a message that lists special characters (such as the characters an instrument
        /// name may not contain) in the form the message box shows each of them as typed. The
        /// message box draws its text with no mnemonic prefix, so '&amp;' and every other character
        /// stand for themselves and the text is returned as it is.
        /// </summary>
        /// <param name="text">message listing the characters</param>
        /// <returns>the message to show</returns>
        public static string DisplaySpecialCharacters(string text)
        {
            return text;
        }
    }
}
