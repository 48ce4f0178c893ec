using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;

using Agilent.Instrumentation.Framework.Bluejay;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.UI;
using Agilent.Instrumentation.Framework.UI.UITextBox;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.NativeMethod;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Attributes;
using Agilent.Instrumentation.Framework.EventBroker.EventArgs;
using Agilent.Instrumentation.Framework.EventBroker.Matchers;
using Agilent.Instrumentation.Framework.EventBroker.Matchers.Filters;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;

namespace Agilent.Instrumentation.Framework.Bluejay
{
    /*
    * Summary: This class is to display LAN setting.
    */
    partial class LANSetting : AppBase
    {
        /// <summary>
        /// Published on "OpenExperimentTab" to return to the experiment tab when it was the
        /// previous page and is inactive.
        /// </summary>
        private event EventHandler CloseConnectionSettingsEvent = null;
        bool m_isInit = true;
        bool m_isUpdateDisconnectReset = false;
        /// <summary>
        /// 3 means unknown, the same value GetEnableDHCP returns when the registry cannot be read.
        /// </summary>
        int dhcpEnable = 3;

        [EventPublicationAttribute("LANSetting.Changed")]
        public event EventHandler LANSettingChangedEvent;

        [EventPublicationAttribute("LANConnection.Renew")]
        public event EventHandler LANConnectionRenew;

        const int OPEN_EXISTING = 3;
        const int FILE_ATTRIBUTE_NORMAL = 0x00000080;
        const int INVALID_HANDLE_VALUE = -1;
        const int IOCTL_NDIS_REBIND_ADAPTER = 0x17002E;
        const int IOCTL_NDIS_GET_ADAPTER_NAMES = 0x17003A;
        const string IP_ADDRESS = "IP_ADDRESS";
        const string SUBNET = "SUBNET";
        const string GATEWAY = "GATEWAY";
        const string DHCP_SERVER = "DHCP_SERVER";
        /// <summary>
        /// Static cache of the adapter's TcpIp registry path under HKLM, filled by GetAdapterName.
        /// </summary>
        static string m_adapterKey = string.Empty;
        static string m_Adapter = string.Empty;
        string m_ipAddr = string.Empty;
        string m_Subnet = string.Empty;
        string m_Gateway = string.Empty;
        string m_DHCPServer = string.Empty;
        bool renew = false;
        /// <summary>
        /// The status bar's connection state (CoreIntergration.IsLANConnected) the boxes were last
        /// filled for.
        /// </summary>
        bool m_wasConnected = false;
        RegistryKey m_localhostKey = Registry.LocalMachine;
        UITextBox m_ipAdress1 = null;
        UITextBox m_ipAdress2 = null;
        UITextBox m_ipAdress3 = null;
        UITextBox m_ipAdress4 = null;
        UITextBox m_Subnet1 = null;
        UITextBox m_Subnet2 = null;
        UITextBox m_Subnet3 = null;
        UITextBox m_Subnet4 = null;
        UITextBox m_Gateway1 = null;
        UITextBox m_Gateway2 = null;
        UITextBox m_Gateway3 = null;
        UITextBox m_Gateway4 = null;
        UITextBox m_DHCPServer1 = null;
        UITextBox m_DHCPServer2 = null;
        UITextBox m_DHCPServer3 = null;
        UITextBox m_DHCPServer4 = null;

        /* 
         * Summary: This function is called when the form is loaded.
         * Parameter: None
         * Return: None
         */
        public override void OnLoad()
        {
            try
            {
                m_ipAdress1 = (UITextBox)colControls["txtIPAddr1"];
                m_ipAdress2 = (UITextBox)colControls["txtIPAddr2"];
                m_ipAdress3 = (UITextBox)colControls["txtIPAddr3"];
                m_ipAdress4 = (UITextBox)colControls["txtIPAddr4"];

                m_Subnet1 = (UITextBox)colControls["txtSubnet1"];
                m_Subnet2 = (UITextBox)colControls["txtSubnet2"];
                m_Subnet3 = (UITextBox)colControls["txtSubnet3"];
                m_Subnet4 = (UITextBox)colControls["txtSubnet4"];

                m_Gateway1 = (UITextBox)colControls["txtGateway1"];
                m_Gateway2 = (UITextBox)colControls["txtGateway2"];
                m_Gateway3 = (UITextBox)colControls["txtGateway3"];
                m_Gateway4 = (UITextBox)colControls["txtGateway4"];

                m_DHCPServer1 = (UITextBox)colControls["txtDHCPServer1"];
                m_DHCPServer2 = (UITextBox)colControls["txtDHCPServer2"];
                m_DHCPServer3 = (UITextBox)colControls["txtDHCPServer3"];
                m_DHCPServer4 = (UITextBox)colControls["txtDHCPServer4"];

                // Publishes "OpenExperimentTab" only once, so reloading the page does not register
                // a second publication.
                if (CloseConnectionSettingsEvent == null)
                {
                    CEventBroker.getInstance().AddPublication(
                    "OpenExperimentTab",
                    this,
                    ref CloseConnectionSettingsEvent
                    );
                }
                // Runs only after the control lookups above; if one of them throws, the base load
                // is skipped and the error is only logged.
                base.OnLoad();
            }
            catch (Exception err)
            {
                HandleException.Process(String.Format("{0}:{1}", "Error LANSetting.cs - OnLoad", err.Message));
            }
        }

        /* 
         * Summary: This function is called each time the page is shown; it fills the boxes from the adapter's settings.
         * Parameter: "objParams" is data from the previous page
         * Return: None
         */
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            DisconnectedReset();
            StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm(objParams);
        }

        /* 
         * Summary: This function is to apply the static IP address, subnet and gateway; an invalid value is refused.
         * Parameter: "sender" is payload object, "e" is payload event arguments
         * Return: None
         */
        [EventSubscription("LANSetting.Apply.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void Apply_OnClick(Object sender, EventArgs e)
        {
            try
            {
                string ipAddr = GetMainText(IP_ADDRESS);
                string subnet = GetMainText(SUBNET);
                string gateway = GetMainText(GATEWAY);
                if (!IsValidIP(ipAddr))
                    PromptErrorMessage(IP_ADDRESS);
                else if (!IsValidIP(subnet))
                    PromptErrorMessage(SUBNET);
                else if (!IsValidIP(gateway))
                    PromptErrorMessage(GATEWAY);
                else if (SetStaticIP(ipAddr, subnet, gateway, GetMainText(DHCP_SERVER)) && LANSettingChangedEvent != null)
                    LANSettingChangedEvent(this, null);
            }
            catch (Exception err)
            {
                HandleException.Process("Error LANSetting.cs - Apply_OnClick: " + err.Message);
            }
        }

        /* 
         * Summary: This function is called when the form is closed.
         * Parameter: None
         * Return: None
         */
        public override void OnDispose()
        {
            // Each publication is removed and its field cleared, so disposing twice does nothing
            // more.
            if (LANSettingChangedEvent != null)
            {
                CEventBroker.getInstance().RemovePublication("LANSetting.Changed", this, ref LANSettingChangedEvent);
                LANSettingChangedEvent = null;
            }
            if (LANConnectionRenew != null)
            {
                CEventBroker.getInstance().RemovePublication("LANConnection.Renew", this, ref LANConnectionRenew);
                LANConnectionRenew = null;
            }
            if (CloseConnectionSettingsEvent != null)
            {
                CEventBroker.getInstance().RemovePublication("OpenExperimentTab", this, ref CloseConnectionSettingsEvent);
                CloseConnectionSettingsEvent = null;
            }
            base.OnDispose();
        }

        /* 
         * Summary: This function is to set UITextBox text.
         * Parameter: "field" is UITextBox name, "value" is display text, you can separated the value by ".".
         * Return: None
         */
        private void SetMainText(string field, string value)
        {
            try
            {
                if (!String.IsNullOrEmpty(field))
                {
                    // Text with fewer than four dot-separated parts is rejected; parts after the
                    // fourth are ignored.
                    string[] values = value.Split('.');
                    // A null value throws on Split before this check and is reported by the catch
                    // as an exception, not as an invalid value.
                    if (values != null && values.Length > 3)
                    {
                        switch (field)
                        {
                            case IP_ADDRESS:
                                m_ipAdress1.MainText = values[0];
                                m_ipAdress2.MainText = values[1];
                                m_ipAdress3.MainText = values[2];
                                m_ipAdress4.MainText = values[3];
                                break;
                            case SUBNET:
                                m_Subnet1.MainText = values[0];
                                m_Subnet2.MainText = values[1];
                                m_Subnet3.MainText = values[2];
                                m_Subnet4.MainText = values[3];    
                                break;
                            case GATEWAY:
                                m_Gateway1.MainText = values[0];
                                m_Gateway2.MainText = values[1];
                                m_Gateway3.MainText = values[2];
                                m_Gateway4.MainText = values[3];   
                                break;
                            case DHCP_SERVER:
                                m_DHCPServer1.MainText = values[0];
                                m_DHCPServer2.MainText = values[1];
                                m_DHCPServer3.MainText = values[2];
                                m_DHCPServer4.MainText = values[3];
                                break;
                            default:
                                throw new Exception("Invalid IP type.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid IP value.");
                    }
                }
                else
                {
                    throw new Exception("Invalid IP type.");
                }
            }
            catch (Exception err)
            {
                // Every error here is only logged, so a bad field name or value leaves the boxes
                // unchanged instead of stopping the caller.
                HandleException.Process(String.Format("{0}:{1}", "LANSetting.cs - SetMainText", err));
            }
        }

        /* 
         * Summary: This function is to set UITextBox state.
         * Parameter: "field" is UITextBox name, "isEnabled" is true to enable or false to disable the state.
         * Return: None
         */
        private void SetEnabledProperty(string field, bool isEnabled)
        {
            try
            {
                if (!String.IsNullOrEmpty(field))
                {
                    switch (field)
                    {
                        case IP_ADDRESS:
                            m_ipAdress1.UIEnabled = isEnabled;
                            m_ipAdress2.UIEnabled = isEnabled;
                            m_ipAdress3.UIEnabled = isEnabled;
                            m_ipAdress4.UIEnabled = isEnabled;
                            break;
                        case SUBNET:
                            m_Subnet1.UIEnabled = isEnabled;
                            m_Subnet2.UIEnabled = isEnabled;
                            m_Subnet3.UIEnabled = isEnabled;
                            m_Subnet4.UIEnabled = isEnabled;
                            break;
                        case GATEWAY:
                            m_Gateway1.UIEnabled = isEnabled;
                            m_Gateway2.UIEnabled = isEnabled;
                            m_Gateway3.UIEnabled = isEnabled;
                            m_Gateway4.UIEnabled = isEnabled;
                            break;
                        case DHCP_SERVER:
                            m_DHCPServer1.UIEnabled = isEnabled;
                            m_DHCPServer2.UIEnabled = isEnabled;
                            m_DHCPServer3.UIEnabled = isEnabled;
                            m_DHCPServer4.UIEnabled = isEnabled;
                            break;
                        default:
                            throw new Exception("Invalid IP type.");
                    }
                }
                else
                {
                    throw new Exception("Invalid IP type.");
                }
            }
            catch (Exception err)
            {
                HandleException.Process(String.Format("{0}:{1}", "LANSetting.cs - SetEnabledProperty", err));
            }
        }

        /* 
         * Summary: This function is to reset UITextBox state.
         * Parameter: None
         * Return: None
         */
        private void ResetMainText()
        {
            try
            {
                ResetMainText(IP_ADDRESS);
                ResetMainText(SUBNET);
                ResetMainText(GATEWAY);
                ResetMainText(DHCP_SERVER);
            }
            catch (Exception err)
            {
                HandleException.Process(String.Format("{0}:{1}", "LANSetting.cs - ResetMainText", err));
            }
        }

        /*
         * Summary: This function is to reset UITextBox text.
         * Parameter: "field" is UITextBox name
         * Return: None
         */
        private void ResetMainText(string field)
        {
            try
            {
                if (!String.IsNullOrEmpty(field))
                {
                    switch (field)
                    {
                        case IP_ADDRESS:
                            m_ipAdress1.MainText = string.Empty;
                            m_ipAdress2.MainText = string.Empty;
                            m_ipAdress3.MainText = string.Empty;
                            m_ipAdress4.MainText = string.Empty;
                            break;
                        case SUBNET:
                            m_Subnet1.MainText = string.Empty;
                            m_Subnet2.MainText = string.Empty;
                            m_Subnet3.MainText = string.Empty;
                            m_Subnet4.MainText = string.Empty;
                            break;
                        case GATEWAY:
                            m_Gateway1.MainText = string.Empty;
                            m_Gateway2.MainText = string.Empty;
                            m_Gateway3.MainText = string.Empty;
                            m_Gateway4.MainText = string.Empty;
                            break;
                        case DHCP_SERVER:
                            m_DHCPServer1.MainText = string.Empty;
                            m_DHCPServer2.MainText = string.Empty;
                            m_DHCPServer3.MainText = string.Empty;
                            m_DHCPServer4.MainText = string.Empty;
                            break;
                        default:
                            throw new Exception("Invalid IP type.");
                    }
                }
                else
                {
                    throw new Exception("Invalid IP type.");
                }
            }
            catch (Exception err)
            {
                HandleException.Process(String.Format("{0}:{1}", "LANSetting.cs - ResetMainText", err));
            }
        }

        /* 
         * Summary: This function is to get UITextBox text.
         * Parameter: "field" is UITextBox name
         * Return: The text of the four UITextBoxes joined by ".".
         */
        private string GetMainText(string field)
        {
            try
            {
                string ret = string.Empty;
                if (!String.IsNullOrEmpty(field))
                {
                    switch (field)
                    {
                        case IP_ADDRESS:
                            // Empty boxes still produce dots, so an empty field reads as "...",
                            // which IsValidIP rejects.
                            ret = string.Format("{0}.{1}.{2}.{3}",
                                m_ipAdress1.MainText,
                                m_ipAdress2.MainText,
                                m_ipAdress3.MainText,
                                m_ipAdress4.MainText
                                );
                            break;
                        case SUBNET:
                            ret = string.Format("{0}.{1}.{2}.{3}",
                                m_Subnet1.MainText,
                                m_Subnet2.MainText,
                                m_Subnet3.MainText,
                                m_Subnet4.MainText
                                );
                            break;
                        case GATEWAY:
                            ret = string.Format("{0}.{1}.{2}.{3}",
                                m_Gateway1.MainText,
                                m_Gateway2.MainText,
                                m_Gateway3.MainText,
                                m_Gateway4.MainText
                                );
                            break;
                        case DHCP_SERVER:
                            ret = string.Format("{0}.{1}.{2}.{3}",
                                m_DHCPServer1.MainText,
                                m_DHCPServer2.MainText,
                                m_DHCPServer3.MainText,
                                m_DHCPServer4.MainText
                                );
                            break;
                        default:
                            throw new Exception("Invalid IP type.");
                    }
                    return ret;
                }
                else
                {
                    throw new Exception("Invalid IP type.");
                }
            }
            catch (Exception err)
            {
                HandleException.Process(String.Format("{0}:{1}", "LANSetting.cs - GetMainText", err));
                // Callers get null, not an empty string, when the field name is not recognised.
                return null;
            }
        }

        /* 
         * Summary: This function is to prompt error message.
         * Parameter: "field" is UITextBox name
         * Return: None
         */
        private void PromptErrorMessage(string field)
        {
            try
            {
                if (!String.IsNullOrEmpty(field))
                {
                    string errMsg = string.Empty;
                    UITextBox errControl = null;
                    switch (field)
                    {
                        case IP_ADDRESS:
                            m_ipAdress1.UIChangeBackColor(Color.FromArgb(0xFF, 0xFF, 0xCC));
                            m_ipAdress2.UIChangeBackColor(Color.FromArgb(0xFF, 0xFF, 0xCC));
                            m_ipAdress3.UIChangeBackColor(Color.FromArgb(0xFF, 0xFF, 0xCC));
                            m_ipAdress4.UIChangeBackColor(Color.FromArgb(0xFF, 0xFF, 0xCC));
                            // The bad entry is cleared after the boxes are highlighted so the user
                            // starts over in that field.
                            ResetMainText(IP_ADDRESS);
                            errMsg = "Invalid IP address.";
                            errControl = m_ipAdress1;
                            break;
                        case SUBNET:
                            m_Subnet1.UIChangeBackColor(Color.FromArgb(0xFF, 0xFF, 0xCC));
                            m_Subnet2.UIChangeBackColor(Color.FromArgb(0xFF, 0xFF, 0xCC));
                            m_Subnet3.UIChangeBackColor(Color.FromArgb(0xFF, 0xFF, 0xCC));
                            m_Subnet4.UIChangeBackColor(Color.FromArgb(0xFF, 0xFF, 0xCC));
                            ResetMainText(SUBNET);
                            errMsg = "Invalid Subnet.";
                            errControl = m_Subnet1;
                            break;
                        case GATEWAY:
                            m_Gateway1.UIChangeBackColor(Color.FromArgb(0xFF, 0xFF, 0xCC));
                            m_Gateway2.UIChangeBackColor(Color.FromArgb(0xFF, 0xFF, 0xCC));
                            m_Gateway3.UIChangeBackColor(Color.FromArgb(0xFF, 0xFF, 0xCC));
                            m_Gateway4.UIChangeBackColor(Color.FromArgb(0xFF, 0xFF, 0xCC));
                            ResetMainText(GATEWAY);
                            errMsg = "Invalid Gateway.";
                            errControl = m_Gateway1;
                            break;
                        // There is no DHCP server case, because that field is never editable by
                        // the user.
                        default:
                            throw new Exception("Invalid IP type.");
                    }
                    if (!String.IsNullOrEmpty(errMsg))
                    {
                        ShowMessageBox(errMsg, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                    }
                    if (errControl != null)
                    {
                        // Focus moves to the first box of the field only after the message box has
                        // been dismissed.
                        errControl.Focus();
                    }
                }
                else
                {
                    throw new Exception("Invalid IP type.");
                }
            }
            catch (Exception err)
            {
                HandleException.Process(String.Format("{0}:{1}", "LANSetting.cs - PromptErrorMessage", err));
            }
        }

        /* 
         * Summary: This function is to close LAN setting.
         * Parameter: "sender" is payload object, "e" is payload event arguments
         * Return: None
         */
        [EventSubscription("LANSetting.Cancel.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void Cancel_OnClick(Object sender, EventArgs e)
        {
            try
            {
                ExitConnectionPage();
            }
            catch (Exception err)
            {
                HandleException.Process("LANSetting:Cancel_OnClick", err);
            }
        }

        /* 
         * Summary: This function is to enable DisconnectedReset() function.
         * Parameter: "sender" is payload object, "e" is payload event arguments
         * Return: None
         */
        [EventSubscription("LAN.Connected", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("LAN.Disconnected", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void LANStatusConnection_Event(Object sender, EventArgs e)
        {
            // The status bar repeats its state on every check: only a change of connection or the
            // end of a renew reloads the boxes, so what the user types stays until Apply or Cancel.
            if (renew || m_wasConnected != CoreLibrary.CoreIntergration.Instance.IsLANConnected)
            {
                DisconnectedReset();
            }
        }

        /* 
         * Summary: This function is to renew IP.
         * Parameter: "sender" is payload object, "e" is payload event arguments
         * Return: None
         */
        [EventSubscription("LANSetting.Renew.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void Renew_OnClick(Object sender, EventArgs e)
        {
            try
            {
                // Guards against repeated taps while a renew is in progress; DisconnectedReset
                // clears the flag when the connection change arrives.
                if (renew)
                    return;
                renew = true;
                // A failed renew is turned into an exception so that it is reported through the
                // common error handler below.
                if (!SetAutoIP())
                {
                    throw new Exception("Error renewing IP address.");
                }
                else
                {
                    if (LANConnectionRenew != null)
                    {
                        // Other subscribers to "LANConnection.Renew" are told only after the
                        // registry write and the rebind have both succeeded.
                        LANConnectionRenew(this, null);
                    }
                }
            }
            catch (Exception err)
            {
                HandleException.Process("Error LANSetting.cs - Renew_OnClick: " + err.Message);
            }
        }


        /* 
         * Summary: This function is to check the network is connected
         * Parameter: None
         * Return: The value is to indicate the network is connected.
         */
        private bool IsConnected()
        {
            try
            {
                // Getting Ip address of local machine...
                // First get the host name of local machine.
                string strHostName = Dns.GetHostName();

                // Then using host name, get the IP address list..
                IPHostEntry ipEntry = Dns.GetHostEntry(strHostName);
                return ipEntry.AddressList[0].ToString() != IPAddress.Loopback.ToString();
            }
            catch 
            {
                // Any DNS failure, or an empty address list, is treated as not connected.
                return false;
            }
        }

        /* 
         * Summary: This function is to set static IP.
         * Parameter: "ipAddr" is IP address, "subnet" is Subnet, "gateway" is Gateway, "dhcp" is DHCP server
         * Return: The value is to indicate the set static IP is successful. 
         */
        private bool SetStaticIP(string ipAddr, string subnet, string gateway, string dhcp)
        {
            try
            {
                if (GetAdapterName())
                {
                    RegistryKey key = m_localhostKey.OpenSubKey(m_adapterKey, true);
                    if (key == null)
                    {
                        ShowMessageBox("Unable to detect network card.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                        return false;
                    }
                    // These values only take effect after the rebind below, so the key is flushed
                    // and closed before the adapter is rebound.
                    key.SetValue("EnableDHCP", 0);
                    key.SetValue("IpAddress", ipAddr);
                    key.SetValue("Subnetmask", subnet);
                    key.SetValue("DefaultGateway", gateway);
                    key.SetValue("DhcpServer", dhcp);
                    key.Flush();
                    key.Close();

                    if (!RebindNetworkCard())
                        return false;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                ShowMessageBox("Unable to detect network card.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                return false;
            }
            return true;
        }

        /* 
         * Summary: This function is to set auto IP.
         * Parameter: None
         * Return: The value is to indicate the set auto IP is successful.
         */
        private bool SetAutoIP()
        {
            try
            {
                if (GetAdapterName())
                {
                    RegistryKey key = m_localhostKey.OpenSubKey(m_adapterKey, true);
                    if (key == null)
                    {
                        ShowMessageBox("Unable to detect network card.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                        return false;
                    }
                    // Written as a DWORD (int), as SetStaticIP writes 0; a UInt32 is stored as a
                    // string by Mono's registry, which GetEnableDHCP would not read as 1.
                    key.SetValue("EnableDHCP", 1);
                    // Zeroed static fields leave the addresses to be filled in by DHCP after the
                    // rebind.
                    key.SetValue("IpAddress", "0.0.0.0");
                    key.SetValue("Subnetmask", "0.0.0.0");
                    key.SetValue("DefaultGateway", "0.0.0.0");
                    key.Flush();
                    key.Close();

                    if (!RebindNetworkCard())
                        return false;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                ShowMessageBox("Unable to detect network card.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                return false;
            }
            return true;
        }

        /* 
         * Summary: This function is to check IP value is valid or not.
         * Parameter: "addr" is IP address
         * Return: The value is to indicate the IP value is valid or not.
         */
        private bool IsValidIP(string addr)
        {
            string pattern = @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$";
            Regex reg = new Regex(pattern);
            bool isValid = false;
            if (addr == "")
            {
                isValid = false;
            }
            else
            {
                isValid = reg.IsMatch(addr);
            }

            return (isValid);
        }

        /* 
         * Summary: This function is to rebind card.
         * Parameter: None
         * Return: The value is to indicate the network card is rebind successful.
         */
        private bool RebindNetworkCard()
        {
            // The adapter name goes to the rebind call as a null-terminated UTF-16 string, so the
            // terminator is appended before its byte length is taken.
            string na = m_Adapter + "\0";
            int handle = 0;
            // Byte length of the UTF-16 buffer: two bytes per char plus two more; for "ABC" + "\0"
            // that is 4 * 2 + 2 = 10.
            int nlen = (na.Length * 2) + 2;
            bool exit = false;

            try
            {
                // Opens the NDIS device so the adapter can be rebound and pick up the values just
                // written to its TcpIp registry key.
                handle = NativeMethod.CreateFile("NDS0:", 0, 0, 0, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, INVALID_HANDLE_VALUE);
                if (handle == INVALID_HANDLE_VALUE)
                {
                    return exit;
                }
                if (NativeMethod.DeviceIoControl(handle, IOCTL_NDIS_REBIND_ADAPTER, na, nlen, null, 0, 0, 0) == 0)
                {
                    return exit;
                }
                exit = true;
            }
            catch
            {
                ShowMessageBox("Unable to detect network card.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
            }
            finally
            {
                // Runs on every path, including the early returns, so the handle is closed even
                // when CreateFile or DeviceIoControl failed.
                NativeMethod.CloseHandle(handle);
            }
            return exit;
        }

        /* 
         * Summary: This function is to get adapter name.
         * Parameter: None
         * Return: The value is to indicate the network card can be name is successful.
         */
        private bool GetAdapterName()
        {
            // Preallocated 255-char (UTF-16) buffer; its length is the output size passed to
            // DeviceIoControl below. A string buffer is not filled in by the call on Mono.
            byte[] na = new byte[255 * 2];
            int retLen = 0;
            int handle = 0;
            bool ret = false;

            // Skips the device query when a name is already cached; an empty result leaves the
            // cache empty so the next call tries again.
            if (String.IsNullOrEmpty(m_Adapter))
            {
                try
                {
                    handle = NativeMethod.CreateFile("NDS0:", 0, 0, 0, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, INVALID_HANDLE_VALUE);
                    if (handle == INVALID_HANDLE_VALUE)
                    {
                        return ret;
                    }
                    if (!NativeMethod.DeviceIoControl(handle, IOCTL_NDIS_GET_ADAPTER_NAMES, null, 0, na, na.Length, ref retLen, 0))
                    {
                        return ret;
                    }
                    // The driver fills the 255-char buffer with names separated by nulls; only the
                    // first name, up to the first null, is kept.
                    string names = System.Text.Encoding.Unicode.GetString(na);
                    m_Adapter = names.Substring(0, names.IndexOf('\0'));
                    if (!string.IsNullOrEmpty(m_Adapter))
                    {
                        // The adapter name and its registry path are static, so they are looked up
                        // once and shared by every instance for the life of the process.
                        m_adapterKey = "Comm\\" + m_Adapter + "\\Parms\\TcpIp";
                        ret = true;
                    }
                }
                catch
                {
                    ShowMessageBox("Unable to detect network card.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                    ret = false;
                }
                finally
                {
                    NativeMethod.CloseHandle(handle);
                }
                return ret;
            }
            else
            {
                return true;
            }
        }

        /* 
        * Summary: This function is to return value from register.
        * Parameter: "regName" is register name
        * Return: The value is to indicate value from register.
        */
        private object GetNetworkRegistry(string regName)
        {
            try
            {
                if (GetAdapterName())
                {
                    RegistryKey key = m_localhostKey.OpenSubKey(m_adapterKey, true);
                    if (key == null)
                    {
                        ShowMessageBox("Unable to detect network card.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                        // On failure this returns the boxed bool false, not null, so callers must
                        // check the value's type rather than test for null.
                        return false;
                    }
                    object regValue = key.GetValue(regName);
                    key.Close();
                    return regValue;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                ShowMessageBox("Unable to detect network card.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
            }
            return false;
        }

        /* 
         * Summary: This function is to set UITextBox disable.
         * Parameter: None
         * Return: None
         */
        private void DynamicIPEnable()
        {
            // With automatic addressing every field is read-only, because the values come from the
            // DHCP server.
            SetEnabledProperty(IP_ADDRESS, false);
            SetEnabledProperty(SUBNET, false);
            SetEnabledProperty(GATEWAY, false);
            SetEnabledProperty(DHCP_SERVER, false);
        }

        /* 
         * Summary: This function is to set UITextBox enable.
         * Parameter: None
         * Return: None
         */
        private void StaticIPEnable()
        {
            SetEnabledProperty(IP_ADDRESS, true);
            SetEnabledProperty(SUBNET, true);
            SetEnabledProperty(GATEWAY, true);
            // The DHCP server field stays read-only even with fixed addressing.
            SetEnabledProperty(DHCP_SERVER, false);
        }

        /* 
         * Summary: This function is to get enable DHCP value.
         * Parameter: None
         * Return: The value is to indicate enable DHCP is successful.
         */
        private int GetEnableDHCP()
        {
            // 3 stands for "unknown" and is the same starting value as the dhcpEnable field.
            int enable = 3;
            object regValue = GetNetworkRegistry("EnableDHCP");
            // The failure value false is not an int, so any failure leaves the result at 3, which
            // matches neither 0 nor 1.
            if (regValue.GetType() == typeof(int))
            {
                enable = ((int)regValue);
            }
            return enable;
        }

        /* 
         * Summary: This function is to get IP
         * Parameter: "IpType" is IP type
         * Return: The value is to indicate IP.
         */
        private string GetIP(string IpType)
        {
            // Fallback shown when the registry value is missing, or when a lookup failure returns
            // the bool false, which is neither string nor string[].
            string ip = "1.0.0.0";
            try
            {
                object regValue = GetNetworkRegistry(IpType);
                if (regValue != null)
                {
                    // TCP/IP address values may be stored as a multi-string; only the first entry
                    // is shown on the page.
                    if (regValue.GetType() == typeof(string[]))
                    {
                        string[] ips = ((string[])regValue);
                        if (ips.Length > 0)
                            ip = ips[0];
                    }
                    else if (regValue.GetType() == typeof(string))
                    {
                        ip = ((string)regValue);
                    }
                }
            }
            catch (Exception err)
            {
                HandleException.Process("LANSetting:GetIP", err);
                return ip;
            }
            return ip;
        }

        /* 
         * Summary: This function is to reload the page from the network settings when the LAN connects or disconnects.
         * Parameter: None
         * Return: None
         */
        private void DisconnectedReset()
        {
            try
            {
                // A renew in progress ends with the connection change it caused.
                renew = false;
                m_wasConnected = CoreLibrary.CoreIntergration.Instance.IsLANConnected;
                dhcpEnable = GetEnableDHCP();
                if (dhcpEnable == 1)
                    DynamicIPEnable();
                else
                    StaticIPEnable();

                if (IsConnected())
                {
                    SetMainText(IP_ADDRESS, GetIP("IpAddress"));
                    SetMainText(SUBNET, GetIP("Subnetmask"));
                    SetMainText(GATEWAY, GetIP("DefaultGateway"));
                    SetMainText(DHCP_SERVER, GetIP("DhcpServer"));
                }
                else
                {
                    ResetMainText();
                }
            }
            catch (Exception err)
            {
                HandleException.Process("LANSetting:DisconnectedReset", err);
            }
        }

        /* 
         * Summary: This function is to exit LAN setting page.
         * Parameter: None
         * Return: None
         */
        private void ExitConnectionPage()
        {
            try
            {
                // With no page history there is nothing to go back to, so the page falls back to
                // SystemSettings.
                if (HistoryCount > 0)
                {
                    if (StaticControl.Instance.CheckIfTabPagePreviously(PreviousPageName))
                    {
                        // When the experiment tab is inactive it is reopened through the
                        // "OpenExperimentTab" publication instead of loading a page.
                        if (StaticControl.Instance.ExperimentTabState == TabState.Inactive)
                        {
                            // This event is set only in OnLoad; if that publication failed, this
                            // call throws and the error is only logged.
                            CloseConnectionSettingsEvent(this, null);
                        }
                        else
                        {
                            LoadForm("SystemSettings", false);
                        }
                    }
                    else
                    {
                        RequestPreviousPage();
                    }
                }
                else
                {
                    LoadForm("SystemSettings", false);
                }
            }
            catch (Exception err)
            {
                HandleException.Process("Error LANSetting.cs - ExitConnectionPage: " + err.Message);
            }
        }
    }
}
