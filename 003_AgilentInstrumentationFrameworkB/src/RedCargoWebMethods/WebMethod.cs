/*
 * Talks to the Red Cargo server for this instrument. On construction it looks up the store id,
 * which it then uses to query the latest official protocol packages and the latest firmware. It
 * also streams protocol, firmware and release-note files to disk. Every request first calls
 * GetWebRequestHelper, which builds a fresh helper carrying timestamp, serial, MAC and hashed
 * product-key headers. Failures are logged and returned as a RedCargoWebResponse with status 400
 * or 500. Downloads signal DownloadEvent, and ProtocolAlert publishes a broker event when the
 * server lists any protocol.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.IO;
using System.Threading;

using Newtonsoft.Json;

using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Instrumentation.Framework.Core.RedCargoServices;
using Agilent.Instrumentation.Framework.Core.Utility;
using Agilent.Instrumentation.Framework.Core.DateAndTime;
using Agilent.Instrumentation.Framework.EventBroker;

using Agilent.Instrumentation.Framework.Bluejay.SystemSettings;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Enums;



namespace Agilent.Instrumentation.Framework.Bluejay.RedCargoWebMethods
{
    internal class WebMethod
    {
        /// <summary>
        /// Passed to Cryptography in GetWebRequestHelper to hash the product-key header on every
        /// request.
        /// </summary>
        private const string SECRET_KEY = "<SECRET_KEY>";

        #region REQUEST HEADERS
        //Headers operators
        private const string XA_TIMESTAMP = "xa-timestamp";
        /// <summary>
        /// Header names sent with every request; the product-key header carries the hash of the
        /// MAC, serial and timestamp values joined by colons.
        /// </summary>
        private const string XA_SERIAL_NUMBER = "xa-serialNumber";
        private const string XA_MAC_ADDRESS = "xa-macAddress";
        private const string XA_PRODUCT_KEY = "xa-productKey";
        #endregion

        #region ADDTIONAL REQUEST URI 
        // Additional request URI 
        private const string QUERY_STRING_VERSION_LATEST = "version=latest";

        /// <summary>
        /// Together with the latest-version filter, this restricts GetLatestProtocol to the newest
        /// official package; both are appended after any version parameters.
        /// </summary>
        private const string QUERY_STRING_TAG_OFFICIAL = "tag=official";

        /// <summary>
        /// Prefixes completed with the PowerMisc module's firmware and hardware versions, for
        /// example myHwVersion=2.
        /// </summary>
        private const string QUERY_STRING_FIRMWARE_VERSION = "myFwVersion=";
        private const string QUERY_STRING_HARDWARE_VERSION = "myHwVersion=";

        /// <summary>
        /// Fixed operation parameter that opens every firmware query in GetLatestFirmware, followed
        /// by the zip flag.
        /// </summary>
        private const string QUERY_STRING_OPERATION = "operation=0d674837-b191-44bc-b6e0-6154eb65eecd";

        private const string QUERY_STRING_USE_ZIP = "useZip=true";
        #endregion

        #region ERROR MESSAGE
        /// <summary>
        /// Logged at debug level rather than as an error when a stream download ends in a thread
        /// abort whose state is UserAbort.
        /// </summary>
        private const string CANCEL_FIRMWARE_DOWNLOAD = "Firmware download has been canceled.";
        #endregion

        /// <summary>
        /// GetWebRequestHelper replaces this on every request, so it refers to the helper of the
        /// most recent call; all calls on one instance share it.
        /// </summary>
        public WebRequestHelper m_webRequestHelper;

        #region PROTOCOL ALERT
        /// <summary>
        /// Raised from ProtocolAlert with a true flag when the server lists at least one protocol;
        /// ProtocolAlert registers and unregisters it with the event broker around each check.
        /// </summary>
        public event EventHandler ProtocolAlertChangedEvent;

        #endregion

        /// <summary>
        /// Auto-reset: each Set releases one waiting thread and then resets. If no thread is
        /// waiting, the signal stays until the next wait consumes it. The download methods set it
        /// on completion and on the failures they handle themselves.
        /// </summary>
        public AutoResetEvent DownloadEvent
        {
            get
            {
                return m_webMethodDownloadEvent;
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this server path is already set
        /// when the constructor calls GetStoreId.
        /// </summary>
        private string RED_CARGO_SERVER = Agilent.Instrumentation.Framework.Core.Settings.RedCargoServer.Path;

        /// <summary>
        /// Stays empty unless the store query returned exactly one store; GetLatestProtocol and
        /// GetLatestFirmware then stop early with status 500.
        /// </summary>
        private string m_storeId = string.Empty;


        private AutoResetEvent m_webMethodDownloadEvent = new AutoResetEvent(false);

        public WebMethod()
        {
            // Makes a network call during construction. GetWebResponse catches transport errors,
            // so a failed lookup is only logged and leaves m_storeId empty instead of failing
            // construction.
            GetStoreId(out m_storeId);
        }

        private void GetWebRequestHelper(string uri)
        {
            // The product key is the hash of "mac:serial:timestamp", built from the same timestamp
            // that goes into the timestamp header. For MAC M, serial S and timestamp T the hashed
            // text is "M:S:T", so the key changes with every timestamp.
            string currentTimestamp = DateTimeHelper.GetInstrumentTimestamp();
            string serialNumber = InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.InstrumentSerialNumber);
            string macAddress = Agilent.Instrumentation.Framework.Core.Utility.InstrumentInfo.GetInstrumentMacAddress();

            string concatStr = string.Format("{0}:{1}:{2}", macAddress, serialNumber, currentTimestamp);

            Cryptography cryptography = new Cryptography(SECRET_KEY);
            string productKey = cryptography.ComputeHash(concatStr);

            m_webRequestHelper = new WebRequestHelper(uri);
            m_webRequestHelper.SendHttpWebRequestHeader(XA_TIMESTAMP, currentTimestamp);
            m_webRequestHelper.SendHttpWebRequestHeader(XA_SERIAL_NUMBER, serialNumber);
            m_webRequestHelper.SendHttpWebRequestHeader(XA_MAC_ADDRESS, macAddress);
            m_webRequestHelper.SendHttpWebRequestHeader(XA_PRODUCT_KEY, productKey);

            // Logs the URI and three of the header values; the product key is not written to the
            // debug log.
            DebugLogger.Instance.AddDebug("WebMethod", "GetWebRequestHelper()", string.Format("URI Sent: {0}, Request Headers: {1}|{2}|{3}", uri, currentTimestamp, serialNumber, macAddress));
        }

        private void GetStoreId(out string storeId)
        {
            // Takes the id only when the server answers 200 with exactly one store. Zero or
            // several stores, a non-200 status, null content or a parse error all leave storeId
            // empty.
            storeId = string.Empty;
            string uri = string.Format("{0}/{1}", RED_CARGO_SERVER, RedCargoRequestUri.RequestUri("store"));
            RedCargoWebResponse webResponse = GetWebResponse(uri);

            DebugLogger.Instance.AddDebug("WebMethod", "GetStoreId()", string.Format("Status Code: {0}, Code Desc: {1}", webResponse.statusCode, webResponse.statusCodeDescription));

            if (webResponse.statusCode == 200)
            {
                try
                {
                    byte[] byteArray = webResponse.content;
                    if (byteArray != null)
                    {
                        string registry = Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);

                        List<ProjectStoreModel> storeModels = JsonConvert.DeserializeObject<List<ProjectStoreModel>>(registry);
                        // A JSON null body gives a null list, whose Count throws and is caught
                        // below as a general exception.
                        if (storeModels.Count == 1)
                        {
                            storeId = storeModels[0].Store_id;
                            DebugLogger.Instance.AddDebug("WebMethod", "GetStoreId()", string.Format("URI: {0}, Status: {1}, StoreId: {2}", uri, webResponse.statusCode, storeId));
                        }

                    }
                }
                catch (ArgumentNullException ex)
                {
                    ErrorLogger.Instance.AddError(string.Empty, "WebMethod.GetStoreId()", ex.ToString());
                }
                catch (Exception ex)
                {
                    ErrorLogger.Instance.AddError(string.Empty, "WebMethod.GetStoreId()", ex.ToString());
                }
            }
        }

        /// <summary>
        /// To get the latest protocol from Red Cargo
        /// </summary>
        /// <param name="protocols">It is the resultant protocols received from Red Cargo.</param>
        /// <returns>An Red Cargo response parameters</returns>
        public RedCargoWebResponse GetLatestProtocol(out List<ProtocolModel> protocols)
        {
            // Reads firmware and hardware versions from the PowerMisc module, builds the query and
            // fetches the package list for the store. It returns 500 with an empty list when the
            // store id is missing, the module read fails or the body cannot be parsed. A non-200
            // from the server is returned as is, with the list empty.
            RedCargoWebResponse webResponse = new RedCargoWebResponse();
            protocols = new List<ProtocolModel>();
            string resultStrings = string.Empty;

            if (string.IsNullOrEmpty(m_storeId))
            {
                ErrorLogger.Instance.AddError(string.Empty, "WebMethod.GetLatestProtocol()", "m_storeId is null");
                webResponse.statusCode = (int)StatusCodeEnum.INTERNAL_SERVER_ERROR;
                webResponse.statusCodeDescription = StatusCodeEnum.INTERNAL_SERVER_ERROR.ToString();
                webResponse.content = null;

                return webResponse;
            }

            string firmwareVersion = string.Empty;
            string hardware = string.Empty;

            try
            {
                CoreIntergration.Instance.ModuleController.PowerMiscModule.GetFirmwareVersion((byte)Agilent.Instrumentation.Framework.Bluejay.FirmwareUpgrade.PowerMiscID.PowerMisc, out firmwareVersion);
                // The hardware version is the first four bytes of the module's reply read as an
                // Int32 in machine byte order; bytes 02 00 00 00 give "2" on a little-endian
                // machine.
                hardware = BitConverter.ToInt32(CoreIntergration.Instance.ModuleController.PowerMiscModule.GetHardwareVersion((byte)Agilent.Instrumentation.Framework.Bluejay.FirmwareUpgrade.PowerMiscID.PowerMisc), 0).ToString();
                DebugLogger.Instance.AddDebug("WebMethod", "GetLatestProtocol()", string.Format("HW Ver: {0}, FW Version: {1}", hardware, firmwareVersion));

            }
            catch (Exception ex)
            {
                ErrorLogger.Instance.AddError(string.Empty, "WebMethod.GetLatestProtocol()", ex.ToString());
                webResponse.statusCode = (int)StatusCodeEnum.INTERNAL_SERVER_ERROR;
                webResponse.statusCodeDescription = StatusCodeEnum.INTERNAL_SERVER_ERROR.ToString();
                webResponse.content = null;

                return webResponse;
            }


            string addtionalRequest = string.Empty;
            // Int32.ToString is never empty, so after a successful read this branch always adds
            // the hardware parameter; only the firmware version can be empty.
            if (!string.IsNullOrEmpty(hardware))
            {
                string hardwareTemp = QUERY_STRING_HARDWARE_VERSION + hardware;
                addtionalRequest = hardwareTemp;
            }

            if (!string.IsNullOrEmpty(firmwareVersion))
            {
                string firmwareVersionTemp = QUERY_STRING_FIRMWARE_VERSION + firmwareVersion;

                // Joins with & only when a parameter is already present, giving for example
                // "myHwVersion=2&myFwVersion=1.0".
                if (!string.IsNullOrEmpty(addtionalRequest))
                {
                    addtionalRequest = string.Format("{0}&{1}", addtionalRequest, firmwareVersionTemp);
                }
                else
                {
                    addtionalRequest = firmwareVersionTemp;
                }
            }

            // Get latest and official protocol
            if (!string.IsNullOrEmpty(addtionalRequest))
            {
                // Full example: "myHwVersion=2&myFwVersion=1.0&tag=official&version=latest". With
                // no version parameters, only the tag and version filters are sent.
                addtionalRequest = string.Format("{0}&{1}&{2}", addtionalRequest, QUERY_STRING_TAG_OFFICIAL, QUERY_STRING_VERSION_LATEST);
            }
            else
            {
                addtionalRequest = string.Format("{0}&{1}", QUERY_STRING_TAG_OFFICIAL, QUERY_STRING_VERSION_LATEST);
            }

            // Send request to Red Cargo to get the latest protocol
            string uri = string.Format("{0}/{1}", RED_CARGO_SERVER, 
                                                    RedCargoRequestUri.RequestUri("protocolpackage", "store", m_storeId, addtionalRequest));

            // GetWebResponse does not throw; a transport failure comes back as status 500 and
            // skips the parsing below.
            webResponse = GetWebResponse(uri);

            if (webResponse.statusCode == 200)
            {
                try
                {
                    byte[] byteArray = webResponse.content;
                    // A 200 with no body leaves protocols as the empty list created above.
                    if (byteArray != null)
                    {
                        resultStrings = Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
                        // A JSON null body makes protocols null rather than empty.
                        protocols = JsonConvert.DeserializeObject<List<ProtocolModel>>(resultStrings);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Instance.AddError(string.Empty, "WebMethod.GetLatestProtocol()", ex.ToString());
                    webResponse.statusCode = (int)StatusCodeEnum.INTERNAL_SERVER_ERROR;
                    webResponse.statusCodeDescription = StatusCodeEnum.INTERNAL_SERVER_ERROR.ToString();
                    webResponse.content = null;

                    return webResponse;
                }
            }

            // Also reached for non-200 responses, which are returned unchanged.
            DebugLogger.Instance.AddDebug("WebMethod", "GetLatestProtocol()", string.Format("URI: {0}, Protocols: {1}", uri, resultStrings));

            return webResponse;
        }

        /// <summary>
        /// To get the web response from Red Cargo 
        /// </summary>
        /// <param name="uri"></param>
        /// <returns>An Red Cargo response parameters</returns>
        private RedCargoWebResponse GetWebResponse(string uri)
        {
            // Builds a fresh helper for the URI and runs the request. Any exception, including one
            // raised while building the headers, is logged and turned into a 500 with null
            // content, so callers only check statusCode.
            RedCargoWebResponse webResponse = new RedCargoWebResponse();

            try
            {
                GetWebRequestHelper(uri);
                webResponse = m_webRequestHelper.GetWebRequest();

            }
            catch (Exception ex)
            {
                webResponse.statusCode = (int)StatusCodeEnum.INTERNAL_SERVER_ERROR;
                webResponse.statusCodeDescription = StatusCodeEnum.INTERNAL_SERVER_ERROR.ToString();
                webResponse.content = null;

                ErrorLogger.Instance.AddError(string.Empty, "WebMethod.GetWebResponse()", ex.ToString());
            }
            return webResponse;
        }

        /// <summary>
        /// Streams the protocol package with the given id to path. A missing id or path returns 400
        /// and signals DownloadEvent at once, so a waiting thread is released on this early exit.
        /// </summary>
        public RedCargoWebResponse DownloadProtocol(string protocolId, string path)
        {
            RedCargoWebResponse webResponse = new RedCargoWebResponse();
            bool bIsDone = false;

            if (string.IsNullOrEmpty(protocolId) || string.IsNullOrEmpty(path))
            {
                ErrorLogger.Instance.AddError(string.Empty, "WebMethod.DownloadProtocol()", string.Format("ProtocolID or path is null. Protocol id: {0}, download to: {1}", protocolId, path));

                webResponse.statusCode = (int)StatusCodeEnum.BAD_REQUEST;
                webResponse.statusCodeDescription = "Protocol Id and download path are required for downloading.";
                webResponse.content = null;
                DownloadEvent.Set();
                return webResponse;
            }

            string uri = string.Format("{0}/{1}", RED_CARGO_SERVER, RedCargoRequestUri.RequestUri("protocolpackage", protocolId));

            // As the protocol file is zip file, so also need to get the file writen stream for unzipping it.
            // GetWebResponse to get stream is needed
            try
            {
                // GetStreamWebResponse catches its own exceptions, so the event is set here only
                // when the helper reports the file as done. A stream that fails or does not finish
                // returns without setting it.
                webResponse = GetStreamWebResponse(uri, path, out bIsDone);
                if (bIsDone)
                {
                    DownloadEvent.Set();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Instance.AddError(string.Empty, "WebMethod.DownloadProtocol()", ex.ToString());
                webResponse.statusCode = (int)StatusCodeEnum.INTERNAL_SERVER_ERROR;
                webResponse.statusCodeDescription = StatusCodeEnum.INTERNAL_SERVER_ERROR.ToString();
                webResponse.content = null;
                DownloadEvent.Set();
            }

            return webResponse;
        }

        /// <summary>
        ///  To get the web response from Red Cargo and also return a writen stream to file specified.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="path"></param>
        /// <param name="isDone"></param>
        /// <returns>An Red Cargo response parameters</returns>
        private RedCargoWebResponse GetStreamWebResponse(string uri, string path,  out bool isDone)
        {
            // Shared by all three downloads: it checks the inputs, builds a fresh helper and has
            // it write the response stream to path, reporting completion through isDone. Every
            // failure gives isDone false and a status of 400 or 500 instead of an exception.
            RedCargoWebResponse webResponse = new RedCargoWebResponse();
            isDone = false;

            if (string.IsNullOrEmpty(uri) || string.IsNullOrEmpty(path))
            {
                ErrorLogger.Instance.AddError(string.Empty, "WebMethod.GetStreamWebResponse()", string.Format("Download URI or save path is null. Download URI: {0}, Save path: {1}", uri, path));

                webResponse.statusCode = (int)StatusCodeEnum.BAD_REQUEST;
                webResponse.statusCodeDescription = "Download URI and save path cannot be null.";
                webResponse.content = null;
                return webResponse;
            }

            try
            {
                GetWebRequestHelper(uri);
                webResponse = m_webRequestHelper.GetStreamWebRequest(path, out isDone);
            }
            catch (Exception ex)
            {
                isDone = false;
                webResponse.statusCode = (int)StatusCodeEnum.INTERNAL_SERVER_ERROR;
                webResponse.statusCodeDescription = StatusCodeEnum.INTERNAL_SERVER_ERROR.ToString();
                webResponse.content = null;

                // Thread abort
                if (ex is ThreadAbortException)
                {
                    ThreadAbortException threadEx = (ThreadAbortException)ex;
                    if ((ResultState)threadEx.ExceptionState == ResultState.UserAbort)
                    {
                        DebugLogger.Instance.AddDebug("WebMethod.cs", "GetStreamWebResponse()", CANCEL_FIRMWARE_DOWNLOAD);
                    }
                    else
                    {
                        ErrorLogger.Instance.AddError(string.Empty, "WebMethod.GetStreamWebResponse()", threadEx.ToString());
                    }
                }
                else
                {
                    ErrorLogger.Instance.AddError(string.Empty, "WebMethod.GetStreamWebResponse()", ex.ToString());
                }                
            }

            return webResponse;
        }

        /// <summary>
        /// To get the latest fireware from Red Cargo
        /// </summary>
        /// <param name="firmware">It is the resultant firmware received from Red Cargo.</param>
        /// <returns>An Red Cargo response parameters</returns>
        public RedCargoWebResponse GetLatestFirmware(out List<FirmwareModel> firmware)
        {
            // Same flow as GetLatestProtocol but for firmware. The query always starts with the
            // operation and zip parameters and then adds the versions, as in
            // "operation=…&useZip=true&myHwVersion=2&myFwVersion=1.0".
            RedCargoWebResponse webResponse = new RedCargoWebResponse();
            firmware = new List<FirmwareModel>();
            string resultStrings = string.Empty;

            if (string.IsNullOrEmpty(m_storeId))
            {
                ErrorLogger.Instance.AddError(string.Empty, "WebMethod.GetLatestFirmware()", "m_storeId is null");
                webResponse.statusCode = (int)StatusCodeEnum.INTERNAL_SERVER_ERROR;
                webResponse.statusCodeDescription = StatusCodeEnum.INTERNAL_SERVER_ERROR.ToString();
                webResponse.content = null;

                return webResponse;
            }

            // Get firmware with zip file 
            string addtionalRequest = string.Format("{0}&{1}", QUERY_STRING_OPERATION, QUERY_STRING_USE_ZIP);

            string firmwareVersion = string.Empty;
            string hardware = string.Empty;
            
            try
            {
                CoreIntergration.Instance.ModuleController.PowerMiscModule.GetFirmwareVersion((byte)Agilent.Instrumentation.Framework.Bluejay.FirmwareUpgrade.PowerMiscID.PowerMisc, out firmwareVersion);
                hardware = BitConverter.ToInt32(CoreIntergration.Instance.ModuleController.PowerMiscModule.GetHardwareVersion((byte)Agilent.Instrumentation.Framework.Bluejay.FirmwareUpgrade.PowerMiscID.PowerMisc), 0).ToString();
                DebugLogger.Instance.AddDebug("WebMethod", "GetLatestFirmware()", string.Format("HW Ver: {0}, FW Version: {1}", hardware, firmwareVersion));

            }
            catch (Exception ex)
            {
                ErrorLogger.Instance.AddError(string.Empty, "WebMethod.GetLatestFirmware()", ex.ToString());
                webResponse.statusCode = (int)StatusCodeEnum.INTERNAL_SERVER_ERROR;
                webResponse.statusCodeDescription = StatusCodeEnum.INTERNAL_SERVER_ERROR.ToString();
                webResponse.content = null;

                return webResponse;
            }


            if (!string.IsNullOrEmpty(hardware))
            {
                string hardwareVersion = QUERY_STRING_HARDWARE_VERSION + hardware;
                addtionalRequest = string.Format("{0}&{1}", addtionalRequest, hardwareVersion); ;
            }

            if (!string.IsNullOrEmpty(firmwareVersion))
            {
                string firmwareVersionTemp = QUERY_STRING_FIRMWARE_VERSION + firmwareVersion;

                // addtionalRequest already holds the operation and zip parameters here, so this
                // test is always true and the else branch is not reached.
                if (!string.IsNullOrEmpty(addtionalRequest))
                {
                    addtionalRequest = string.Format("{0}&{1}", addtionalRequest, firmwareVersionTemp);
                }
                else
                {
                    addtionalRequest = firmwareVersionTemp;
                }
            }

            // Unlike GetLatestProtocol, no tag filter or latest-version filter is added to this
            // query.
            string uri = string.Format("{0}/{1}", RED_CARGO_SERVER, RedCargoRequestUri.RequestUri("Firmware", "Lobster", m_storeId, addtionalRequest));
            webResponse = GetWebResponse(uri);

            if (webResponse.statusCode == 200)
            {
                try
                {
                    byte[] byteArray = webResponse.content;
                    if (byteArray != null)
                    {
                        resultStrings = Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
                        // As with protocols, a 200 without a body leaves the empty list, while a
                        // JSON null body gives null.
                        firmware = JsonConvert.DeserializeObject<List<FirmwareModel>>(resultStrings);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Instance.AddError(string.Empty, "WebMethod.GetLatestFirmware()", ex.ToString());
                    webResponse.statusCode = (int)StatusCodeEnum.INTERNAL_SERVER_ERROR;
                    webResponse.statusCodeDescription = StatusCodeEnum.INTERNAL_SERVER_ERROR.ToString();
                    webResponse.content = null;

                    return webResponse;
                }
            }

            DebugLogger.Instance.AddDebug("WebMethod", "GetLatestFirmware()", string.Format("URI: {0}, Protocols: {1}", uri, resultStrings));

            return webResponse;
        }


        /// <summary>
        /// To download the firmware from Red Cargo
        /// </summary>
        /// <param name="source">It is the url to get the firmware package.</param>
        /// <param name="path">It is the path to write the file to client.</param>
        /// <returns>An Red Cargo response parameters</returns>
        public RedCargoWebResponse DownloadFirmware(string source, string path)
        {
            // Downloads from a full URL supplied by the caller, not one built from the server
            // path. It follows the same event and status rules as DownloadProtocol, plus the
            // user-abort check, because a thread abort raised again from GetStreamWebResponse
            // reaches this catch.
            RedCargoWebResponse webResponse = new RedCargoWebResponse();
            bool bIsDone = false;

            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(path))
            {
                ErrorLogger.Instance.AddError(string.Empty, "WebMethod.DownloadFirmware()", string.Format("source : {0}, download to: {1}", source, path));

                webResponse.statusCode = (int)StatusCodeEnum.BAD_REQUEST;
                webResponse.statusCodeDescription = "Firmware source and download path are required for downloading.";
                webResponse.content = null;
                DownloadEvent.Set();
                return webResponse;
            }

            // As the firmware file is zip file, so also need to get the file writen stream for unzipping it.
            // GetWebResponse to get stream is needed
            try
            {
                webResponse = GetStreamWebResponse(source, path, out bIsDone);
                if (bIsDone)
                {
                    DownloadEvent.Set();
                }
            }
            catch (Exception ex)
            {
                // Thread abort
                if (ex is ThreadAbortException)
                {
                    ThreadAbortException threadEx = (ThreadAbortException)ex;
                    if ((ResultState)threadEx.ExceptionState == ResultState.UserAbort)
                    {
                        DebugLogger.Instance.AddDebug("WebMethod.cs", "DownloadFirmware()", CANCEL_FIRMWARE_DOWNLOAD);
                    }
                    else
                    {
                        ErrorLogger.Instance.AddError(string.Empty, "WebMethod.DownloadFirmware()", threadEx.ToString());
                    }
                }
                else
                {
                    ErrorLogger.Instance.AddError(string.Empty, "WebMethod.DownloadFirmware()", ex.ToString());
                }                
                // Every exception, including a user abort, ends with 500 and a signalled event, so
                // a waiting thread is released.
                webResponse.statusCode = (int)StatusCodeEnum.INTERNAL_SERVER_ERROR;
                webResponse.statusCodeDescription = StatusCodeEnum.INTERNAL_SERVER_ERROR.ToString();
                webResponse.content = null;
                DownloadEvent.Set();
            }

            return webResponse;
        }


        /// <summary>
        /// To download the release note from Red Cargo
        /// </summary>
        /// <param name="source">It is the url to get the release note.</param>
        /// <param name="path">It is the path to write the file to client.</param>
        /// <returns>An Red Cargo response parameters</returns>
        public RedCargoWebResponse DownloadReleaseNote(string source, string path)
        {
            // Same as DownloadFirmware but for a release note, without the separate user-abort
            // logging.
            RedCargoWebResponse webResponse = new RedCargoWebResponse();
            bool bIsDone = false;

            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(path))
            {
                ErrorLogger.Instance.AddError(string.Empty, "WebMethod.DownloadReleaseNote()", string.Format("source : {0}, download to: {1}", source, path));

                webResponse.statusCode = (int)StatusCodeEnum.BAD_REQUEST;
                webResponse.statusCodeDescription = "Release note source and download path are required for downloading.";
                webResponse.content = null;
                DownloadEvent.Set();
                return webResponse;
            }

            // As the release note file is pdf file, need to get the file writen stream for writing it to file.
            // GetWebResponse to get stream is needed
            try
            {
                webResponse = GetStreamWebResponse(source, path, out bIsDone);
                if (bIsDone)
                {
                    DownloadEvent.Set();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Instance.AddError(string.Empty, "WebMethod.DownloadReleaseNote()", ex.ToString());
                webResponse.statusCode = (int)StatusCodeEnum.INTERNAL_SERVER_ERROR;
                webResponse.statusCodeDescription = StatusCodeEnum.INTERNAL_SERVER_ERROR.ToString();
                webResponse.content = null;
                DownloadEvent.Set();
            }

            return webResponse;
        }

        /// <summary>
        /// Checks the server for official protocols and publishes ProtocolAlertChanged through the
        /// broker when at least one is listed. It returns true for a 200 answer whether or not any
        /// protocol was listed, and false for other statuses or any exception.
        /// </summary>
        public bool ProtocolAlert()
        {
            try
            {
                RedCargoWebResponse webResponse = new RedCargoWebResponse();
                List<ProtocolModel> protocols = new List<ProtocolModel>();

                // Registers the publication only when nothing is attached yet, so a registration
                // is not stacked on an existing one.
                if (ProtocolAlertChangedEvent == null)
                {
                    CEventBroker.getInstance().AddPublication("ProtocolAlertChanged", this, ref this.ProtocolAlertChangedEvent);
                }

                // Get the latest and officical protocol
                webResponse = GetLatestProtocol(out protocols);

                DebugLogger.Instance.AddDebug("WebMethod", "ProtocolAlert()", string.Format("Get Latest Protocol. Status code: {0}, Desc: {1}", webResponse.statusCode, webResponse.statusCodeDescription));

                if ((webResponse != null) && (webResponse.statusCode == (int)StatusCodeEnum.OK))
                {
                    if (protocols.Count > 0)
                    {
                        // The event only ever carries true; nothing is raised when the list is
                        // empty.
                        ProtocolAlertChangedEvent(this, new ProtocolAlertChangedEvent(true));
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Instance.AddError(string.Empty, "WebMethod.ProtocolAlert()", ex.ToString());
                return false;
            }

            finally
            {
                // Runs on every exit, including the returns above. It removes the publication
                // whenever a handler is attached, whether or not this call added it.
                if (ProtocolAlertChangedEvent != null)
                {
                    CEventBroker.getInstance().RemovePublication("ProtocolAlertChanged", this, ref this.ProtocolAlertChangedEvent);
                }
            }

        }
    }
}
