/*
 * Reads and writes objects of type T as XML files through XmlSerializer. Every Write and Load
 * overload ends in one of three workers that pick a serializer the same way. With no extra types a
 * fresh serializer for T is built; otherwise one is fetched from CachingXmlSerializerManager by
 * the extraTypes array, and created and stored there on first use. Failures are logged through
 * Logger and rethrown, so callers still see the exception.
 */
using System;
using System.IO;
using System.Xml.XPath;
using Agilent.Common.Compact.Logging;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
    public class FileManager<T> where T : class
    {
        public void Write(T targetObject, string fileName)
        {
            // The null binds to the Type[] overload, so no extra types are used and the default
            // namespace declarations are written.
            Write(targetObject, null, fileName);
        }

        public void Write(T targetObject, string fileName, bool omitXmlDeclaration)
        {
            Write(targetObject, null, fileName, true);
        }

        public void Write(T targetObject, Type[] extraTypes, string fileName)
        {
            Write(targetObject, extraTypes, fileName, false);
        }

        public void Write(T targetObject, Type[] extraTypes, string fileName, bool omitXmlDeclaration)
        {
            XmlSerializer Serializer;
            StreamWriter outputStream = null;
            try
            {
                // Extra types let the serializer handle derived types stored in members declared
                // as a base type.
                if (extraTypes == null)
                {
                    Serializer = new XmlSerializer(typeof(T));
                }
                else if (CachingXmlSerializerManager.Get(extraTypes) == null)
                {
                    Serializer = CachingXmlSerializerManager.Create(extraTypes, new XmlSerializer(typeof(T), extraTypes));
                }
                else
                {
                    Serializer = CachingXmlSerializerManager.Get(extraTypes);
                }
                // StreamWriter creates the file, or truncates an existing one, before any XML is
                // written.
                outputStream = new StreamWriter(fileName);

                if (omitXmlDeclaration)
                {
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    // Registering only an empty prefix and namespace stops XmlSerializer from
                    // adding its default xmlns:xsi and xmlns:xsd attributes to the root element.
                    ns.Add("", "");
                    Serializer.Serialize(outputStream, targetObject, ns);
                }
                else
                {
                    Serializer.Serialize(outputStream, targetObject);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e);
                throw;
            }
            finally
            {
                // The writer is still null if building the serializer failed. Closing it in
                // finally flushes buffered output even when Serialize throws.
                if (outputStream != null)
                {
                    outputStream.Close();
                }
            }
        }

        public T Load(string fileName)
        {
            return Load(null, fileName);
        }

        public T Load(Type[] extraTypes,string fileName)
        {
            XmlSerializer Reader = null;
            StreamReader inputStream = null;
            T targetObject = default(T);
            try
            {
                if (extraTypes == null)
                {
                    Reader = new XmlSerializer(typeof(T));
                }
                else if (CachingXmlSerializerManager.Get(extraTypes) == null)
                {
                    Reader = CachingXmlSerializerManager.Create(extraTypes, new XmlSerializer(typeof(T), extraTypes));
                }
                else
                {
                    Reader = CachingXmlSerializerManager.Get(extraTypes);
                }
                inputStream = new StreamReader(fileName);
                // The as cast yields null rather than throwing when the document deserializes to
                // an object that is not a T.
                targetObject = Reader.Deserialize(inputStream) as T;
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e);
                throw;
            }
            finally
            {
                if (inputStream != null)
                {
                    inputStream.Close();
                }
            }
            return targetObject;
        }

        /// <summary>
        /// The caller owns streamReader: it is read from its current position and left open here.
        /// </summary>
        public T Load(Type[] extraTypes, StreamReader streamReader)
        {
            XmlSerializer Reader;
            T targetObject = default(T);
            
            try
            {
                if (extraTypes == null)
                {
                    Reader = new XmlSerializer(typeof(T));
                }
                else if (CachingXmlSerializerManager.Get(extraTypes) == null)
                {
                    Reader = CachingXmlSerializerManager.Create(extraTypes, new XmlSerializer(typeof(T), extraTypes));
                }
                else
                {
                    Reader = CachingXmlSerializerManager.Get(extraTypes);
                }
                targetObject = Reader.Deserialize(streamReader) as T;
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e);
                throw;
            }

            return targetObject;
        }
    }
}
