using System;
using System.IO;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using System.Reflection;
using Microsoft.WindowsCE.Forms;

namespace Agilent.Instrumentation.Framework.Core.UIImagingFactory
{
    public static class UIImagingFactory
    {
        /// <summary>
        /// The resource must come back as a MemoryStream, or the cast throws and null is returned;
        /// a missing resource also ends in null.
        /// </summary>
        public static IImage CreateFromResource(Assembly _assembly, string imageResourceName)
        {
            try
            {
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
        /// Returns null when the factory cannot be created or the file cannot be read. The factory
        /// is released after use, and the caller owns the image.
        /// </summary>
        public static IImage CreateFromFile(string imageFileName)
        {
            try
            {
                IImagingFactory pImgFactory = CreateFactory();
                IImage pImage;
                pImgFactory.CreateImageFromFile(imageFileName, out pImage);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(pImgFactory);
                return pImage;
            }
            catch (Exception e)
            {
                HandleException.Process("UIImagingFactory.cs - CreateFromFile() : " + e.Message);
                return null;
            }
            
        }

        private static IImagingFactory CreateFactory()
        {
            try
            {
                // Makes the Windows CE imaging factory COM object from its class id.
                IImagingFactory imgFactory = (IImagingFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("327ABDA8-072B-11D3-9D7B-0000F81EF32E")));
                return imgFactory;
            }
            catch (Exception e)
            {
                HandleException.Process("UIImagingFactory.cs - CreateFactory() : " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// GetBuffer can be longer than the data, so only stream.Length bytes are passed on. With
        /// BufferDisposalFlagNone the native side does not free the buffer.
        /// </summary>
        public static IImage CreateFromStream(MemoryStream stream)
        {
            try
            {
                IImagingFactory imgFactory = CreateFactory();
                IImage bitmapImg;
                byte[] buffer = stream.GetBuffer();
                uint size = (uint)stream.Length;
                imgFactory.CreateImageFromBuffer(buffer, size, BufferDisposalFlag.BufferDisposalFlagNone, out bitmapImg);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(imgFactory);
                return bitmapImg;
            }
            catch (Exception e)
            {
                HandleException.Process("UIImagingFactory.cs - CreateFromStream() : " + e.Message);
                return null;
            }
        }
    }
}
