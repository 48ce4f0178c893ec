/*
 * Builds IImage objects from an embedded resource, a file or an in-memory stream; the resource
 * path reads the resource and passes it on to the stream path. Each method reports any exception
 * through HandleException.Process and returns null instead of throwing.
 */
using System;
using System.IO;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using System.Reflection;
using Agilent.Instrumentation.Framework.Core.UIImaging;

namespace Agilent.Instrumentation.Framework.Core.UIImagingFactory
{
    public static class UIImagingFactory
    {
        public static IImage CreateFromResource(Assembly _assembly, string imageResourceName)
        {
            try
            {
                // The cast requires the resource stream to be a MemoryStream; another stream type
                // or a missing resource ends in the catch and a null result.
                using (MemoryStream stream = (MemoryStream)_assembly.GetManifestResourceStream(imageResourceName))
                {
                    IImage img = CreateFromStream(stream);
                    stream.Close();
                    stream.Dispose();
                    return img;
                }
            }
            catch (Exception e)
            {
                HandleException.Process("UIImagingFactory.cs - CreateFromResource() : " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns null when the file cannot be read. The caller owns the image.
        /// </summary>
        public static IImage CreateFromFile(string imageFileName)
        {
            try
            {
                return new UIImage(imageFileName);
            }
            catch (Exception e)
            {
                HandleException.Process("UIImagingFactory.cs - CreateFromFile() : " + e.Message);
                return null;
            }
            
        }

        /// <summary>
        /// Decodes the image from the start of the stream.
        /// </summary>
        public static IImage CreateFromStream(MemoryStream stream)
        {
            try
            {
                // Rewinding lets a stream that was just written or partly read decode from its
                // first byte; the temporary Bitmap is disposed when the using block ends.
                stream.Position = 0;
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream))
                {
                    return new UIImage(bitmap);
                }
            }
            catch (Exception e)
            {
                HandleException.Process("UIImagingFactory.cs - CreateFromStream() : " + e.Message);
                return null;
            }
        }
    }
}
