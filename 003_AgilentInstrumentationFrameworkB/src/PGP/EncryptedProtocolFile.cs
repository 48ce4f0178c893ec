/*
 * Gives protocol files a file-path entry point to the PGP routines inherited from PGPHelper, whose
 * constructor loads the embedded keyrings before any method here can run. Both decryptFile
 * overloads pass the source path to the single-path Unpack, and encryptFile signs the source into
 * the destination through Pack with detached set to false. Any exception is reported to
 * HandleException.Process with the method name in front and is not rethrown.
 */
using System;
using Agilent.Instrumentation.Framework.Core.Exceptions;

namespace Agilent.Instrumentation.Framework.Bluejay.PGP
{
    public class EncryptedProtocolFile:PGPHelper
    {
        private string m_unzipFilePath;

        public EncryptedProtocolFile(string unzipFilePath)
        {
            m_unzipFilePath = unzipFilePath;           
        }      
        
        public void decryptFile(string sourceFilePath, string destFilePath, bool removeTempFile)
        {
            try
            {
                this.Unpack(sourceFilePath);
            }
            catch (Exception ex)
            {
                HandleException.Process("EncryptIndexFile.decryptFile(): "+ ex.Message);
            }
        }

        public void decryptFile(string sourceFilePath)
        {
            try
            {
                this.Unpack(sourceFilePath);
            }
            catch (Exception ex)
            {
                HandleException.Process("EncryptIndexFile.decryptFile(): " + ex.Message);
            }
        }

        public void encryptFile(string sourceFilePath, string destFilePath, bool detached)
        {
            try
            {
                this.Pack(sourceFilePath, destFilePath, false);
            }
            catch (Exception ex)
            {
                HandleException.Process("EncryptIndexFile.encryptFile(): " + ex.Message);
            }
        }
    }
}
