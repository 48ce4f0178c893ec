/*
 * Configures the device's built-in FTP server through its registry key and manages its NTLM user
 * accounts. FTPInit creates the FTP folder, then forces the server settings to authenticated,
 * non-anonymous access with the root as default directory. It restarts the service through
 * services.exe when needed. FTPRequest adds or deletes an NTLM user. Both depend on the Comm\FTPD
 * key under HKEY_LOCAL_MACHINE existing.
 */
using System;
using System.IO;
using System.Diagnostics;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;
using Microsoft.Win32;

using System.Runtime.InteropServices; 

namespace Agilent.Instrumentation.Framework.Comm
{
    public class FTP
    {
        public static readonly string FTP_DIR = (AppSetting.AppRootFolder +  "/Ftp File/");
        public static readonly string HD_DIR = (AppSetting.AppRootFolder + "/");
        public const string ROOT_DIR = @"\"; //Root is Host directory.
        public const string machineKey = @"Comm\FTPD";

        /// <summary>
        /// Native functions from ntlmssp.dll that FTPRequest calls to set or delete a user's
        /// credentials.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ntlmssp.dll")]
        public static extern bool NTLMSetUserInfo(string pszUser, string pszPassword);
        [System.Runtime.InteropServices.DllImport("ntlmssp.dll")]
        public static extern bool NTLMDeleteUser(string pszUser);

        public static bool FTPInit()
        {
            // The FTP folder is created only inside an existing application root; a missing root
            // is passed to HandleException.Process instead.
            if (Directory.Exists(HD_DIR))
            {
                if ((!Directory.Exists(FTP_DIR)))
                    Directory.CreateDirectory(FTP_DIR);
            }
            else
            {
                HandleException.Process("FTPInit: \\\\" + AppSetting.AppRootFolder + "\\\\ is not EXIST!");
            }
            bool rt = true;

            bool Changed = false;
            bool Stopped = false;
            RegistryKey rootReg = Registry.LocalMachine;
            // The key is opened writable. If the key is missing, FTPInit returns false without
            // touching any setting or the service.
            RegistryKey FTPReg = rootReg.OpenSubKey(machineKey, true);
            RegistryValueKind vKind = new RegistryValueKind();
            if (FTPReg != null)
            {
                // Each of these values is read with a direct cast, so each must be present with
                // the matching type. A value that differs is rewritten with its existing registry
                // kind.
                if ((int)(FTPReg.GetValue("AllowAnonymous")) == 1)
                {
                    vKind = FTPReg.GetValueKind("AllowAnonymous");
                    FTPReg.SetValue("AllowAnonymous", 0, vKind);
                    Changed = true;
                }
                if ((int)(FTPReg.GetValue("AllowAnonymousUpload")) == 1)
                {
                    vKind = FTPReg.GetValueKind("AllowAnonymousUpload");
                    FTPReg.SetValue("AllowAnonymousUpload", 0, vKind);
                    Changed = true;
                }
                if ((int)(FTPReg.GetValue("AllowAnonymousVroots")) == 1)
                {
                    vKind = FTPReg.GetValueKind("AllowAnonymousVroots");
                    FTPReg.SetValue("AllowAnonymousVroots", 0, vKind);
                    Changed = true;
                }
                if ((int)(FTPReg.GetValue("UseAuthentication")) == 0)
                {
                    vKind = FTPReg.GetValueKind("UseAuthentication");
                    FTPReg.SetValue("UseAuthentication", 1, vKind);
                    Changed = true;
                }
                if ((string)(FTPReg.GetValue("DefaultDir")) != ROOT_DIR)
                {
                    vKind = FTPReg.GetValueKind("DefaultDir");
                    FTPReg.SetValue("DefaultDir", ROOT_DIR, vKind);
                    Changed = true;
                }
                // Restart rule: if settings changed while IsEnabled is 1, the service is stopped
                // here and started again below. If IsEnabled is 0, it is started whether or not
                // anything changed. If nothing changed and it is enabled, it is left alone.
                if (Changed)
                {
                    // Flush commits the changed values to the registry before the service is
                    // stopped and started.
                    FTPReg.Flush();
                    if ((int)(FTPReg.GetValue("IsEnabled")) == 1)
                    {
                        // FTP service is enabled, push disable.
                        Stopped = true;
                        using (System.Diagnostics.Process myProcess = Process.Start(new ProcessStartInfo
                        {
                            UseShellExecute = false,
                            FileName = @"services.exe",
                            WorkingDirectory = @"\windows",
                            Arguments = @"stop ftp0:"
                        }))
                        {
                            // WaitForExit blocks until services.exe finishes, so the stop
                            // completes before the start below is issued.
                            myProcess.WaitForExit();
                        }   
                    }
                }

                // IsEnabled is read again here, after any stop above.
                if (Stopped || (int)(FTPReg.GetValue("IsEnabled")) == 0)
                {
                    // FTP service is now disabled
                    using (System.Diagnostics.Process myProcess = Process.Start(new ProcessStartInfo
                    {
                        UseShellExecute = false,
                        FileName = @"services.exe",
                        WorkingDirectory = @"\windows",
                        Arguments = @"start ftp0:"
                    }))
                    {
                        myProcess.WaitForExit();
                    }   
                }
            }
            else
            {
                rt = false;
            }

            // The key is closed on every path that opened it. rt is false only when the key was
            // missing.
            if (FTPReg != null)
                FTPReg.Close();
            return rt;
        }

        /// <summary>
        /// Opens the FTPD key only to confirm it exists. If it does, enable calls NTLMSetUserInfo
        /// with the name and password; otherwise NTLMDeleteUser is called. Each native call is
        /// retried once if it returns false, and the last result is returned. An exception sets the
        /// result to false and is passed to HandleException.Process.
        /// </summary>
        public static bool FTPRequest(string username, string password, bool enable)
        {
            bool Response = false;
            RegistryKey rootReg = Registry.LocalMachine;
            
            try
            {
                RegistryKey FTPReg = rootReg.OpenSubKey(machineKey, true);
                if (FTPReg == null)
                {
                    Response = false;
                }
                else
                {
                    if (enable)
                    { 
                        Response = FTP.NTLMSetUserInfo(username, password);
                        if (!Response)
                            Response= FTP.NTLMSetUserInfo(username, password);
                    }
                    else
                    {
                        Response = FTP.NTLMDeleteUser(username);
                        if (!Response)
                            Response = FTP.NTLMDeleteUser(username);
                    }
                }
            }
            catch (Exception ex)
            {
                Response = false;
                HandleException.Process("Error - FTPRequest: " + ex.Message);
            }
            return Response;
            
        }   

    }
}
