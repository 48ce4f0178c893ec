// Stand-in for SecureBlackbox's SBUtils unit: the library-wide licence key registration.
// The key is only recorded here; nothing is checked, made up or bypassed.
namespace SBUtils
{
    /// <summary>
    /// Library-wide settings.
    /// </summary>
    public static class __Global
    {
        private static string m_LicenseKey;

        /// <summary>
        /// Registers the licence key the application was given.
        /// </summary>
        public static void SetLicenseKey(string key)
        {
            m_LicenseKey = key;
        }

        /// <summary>
        /// The key last registered through SetLicenseKey, or null.
        /// </summary>
        public static string LicenseKey
        {
            get { return m_LicenseKey; }
        }
    }
}
