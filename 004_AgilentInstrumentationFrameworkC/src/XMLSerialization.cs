using System;
using System.Xml.Serialization;
using System.IO;

namespace Agilent.Instrumentation.Framework.Core
{
    /// <summary>
    /// Reads and writes objects as XML files using XmlSerializer. T must be a public type that
    /// XmlSerializer can handle.
    /// </summary>
    public static class XMLSerialization
    {
        #region De-Serializer

        /// <summary>
        /// De-Serializes the given file location into a T type.
        /// </summary>
        /// <typeparam name="T">Type of object being deserialized</typeparam>
        /// <param name="xmlFilePath">Xml file path location</param>
        /// <returns>T object instantiated from the XML file provided.</returns>
        public static T Deserialize<T>(string xmlFilePath) where T : class
        {
            StreamReader r = null;

            try
            {
                XmlSerializer s = new XmlSerializer(typeof(T));
                // A StreamReader opened this way detects the encoding from a byte-order mark and
                // uses UTF-8 when there is none.
                r = new StreamReader(xmlFilePath);
                return s.Deserialize(r) as T;

            }
            catch (Exception ex)
            {
                // The exception thrown here carries only the original stack trace as its message.
                // The original type and message are not kept.
                throw new Exception(ex.StackTrace);
            }
            finally
            {
                if (r != null)
                {
                    r.Close();
                    r.Dispose();
                    r = null;
                }
            }

        }

        #endregion

        #region Serializer

        /// <summary>
        /// Serializes the given object type T into the 
        /// provided file system location.
        /// </summary>
        /// <param name="target">object of type T</param>
        /// <param name="fileName">file system path.</param>
        public static void Serialize<T>(T target, string fileName) where T : class
        {
            XmlSerializer s = null;
            StreamWriter w = null;

            try
            {
                s = new XmlSerializer(typeof(T));
                // An existing file is overwritten, and the output is written as UTF-8 without a
                // byte-order mark.
                w = new StreamWriter(fileName);
                s.Serialize(w, target);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.StackTrace);
            }
            finally
            {
                if (w != null)
                {
                    w.Close();
                    w.Dispose();
                    w = null;
                }
            }

            

        }



        #endregion
    }
}
