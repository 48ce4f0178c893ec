/*
 * Runs the instrument-name screen. The name box is filled from the public InstrumentName field,
 * made editable with Edit, checked on Apply, then written to System_info.txt and returned to the
 * previous page. Apply's enabled state serves as the pending-change flag: text changes enable it,
 * loading data disables it, and Cancel asks for confirmation only while it is on. The init flag
 * stops that enabling while OnDataFromPreviousForm fills the controls. Edit_OnClick, the
 * lost-focus handler and each failed check keep Edit and the name box in opposite enabled states.
 */
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UITextBox;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Bluejay
{
    class ChangeInstrumentName :Core.App.AppBase
    {
        private string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) +
                                 Core.Settings.AppSetting.AppFolder + @"Images\";     
        /// <summary>
        /// Must start with a letter and end with a letter or digit, with letters, digits, '-' and
        /// '_' allowed between. 'A1' and 'Ab_c' match; '1A', 'A-' and 'Ab c' do not. A single
        /// letter matches, but Apply rejects it earlier by length.
        /// </summary>
        private const string CYCLER_REGEX = @"^[A-Za-z]([A-Za-z0-9\-_]*[A-Za-z0-9])?$";
        /// <summary>
        /// Listed in this order, each followed by a space, in the error message built by
        /// Apply_OnClick.
        /// </summary>
        private readonly char[] m_InvalidChar = new char[]{'`','~','!','@','#','$','%','^','&','*','(',')','=','+',
                                                          '[',']','{','}','\\','|',';',':','\'','\"','<','>',
                                                          '/','?','.',','};
        /// <summary>
        /// True only while OnDataFromPreviousForm is setting control text.
        /// </summary>
        private bool init = false;
        /// <summary>
        /// Copied into the name box when data arrives from the previous form.
        /// </summary>
        public string InstrumentName = "";


        public override void OnRecall_FromHistory(params object[] args)
        {
            // Edit is disabled before the base handler runs.
            colControls["Edit"].UIEnabled=false;
            base.OnRecall_FromHistory(args);
            
        }
        public override void OnLoad()
        {
            base.OnLoad();
        }
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // The text assignments below run with init true, so InstrumentInfo_UITextChanged
            // leaves Apply disabled even if they raise the text-changed event.
            init = true;
            colControls["InstrumentName"].MainText = InstrumentName; 
            colControls["SerialNum1"].MainText = "";
            colControls["SerialNum2"].MainText = "";
            StaticControl.Instance.CloseProgressDialog();
            // Apply starts disabled, meaning no pending change.
            DisablebtnApply();
            base.OnDataFromPreviousForm(objParams);
            // Cleared only after the base handler, so text events during it are also ignored; Edit
            // is then disabled last.
            init=false;
            colControls["Edit"].UIEnabled = false;
            
        }

        public override void OnDispose()
        {
            try
            {
                base.OnDispose();
            }
            catch (Exception ex)
            {
                Core.Exceptions.HandleException.Process("ChangeInstrumentName.OnDispose", ex);
            }
        }

        private void EnablebtnApply()
        {
            colControls["Apply"].UIEnabled = true; 
        }
        private void DisablebtnApply()
        {
            colControls["Apply"].UIEnabled = false; 
        }
        /// <summary>
        /// Sets the shared InstrumentName before the try, so it changes even when the file is
        /// missing or the rewrite fails. If the file exists, each line containing 'InstrumentName'
        /// anywhere is replaced whole; with no such line the entry is appended. For the name Cyc01,
        /// 'InstrumentName = Old' becomes 'InstrumentName =Cyc01', and an appended line reads
        /// 'InstrumentName=Cyc01'. A missing file is not created.
        /// </summary>
        private void WriteToTxt(string name)
        {
            string txtPath = @"\" + AppSetting.AppRootFolder + @"\System_info.txt";
            StaticControl.Instance.InstrumentName = name;
            try
            {
                bool bInstrumentNameExist = false;

                if (File.Exists(txtPath))
                {
                    
                    StreamReader sr = null;
                    
                    StreamWriter sw = null;
                    
                    string sLine = string.Empty;

                    List<string> arrText = new List<string>();

                    // All lines are read into memory and the reader closed before the same file is
                    // reopened with append false, which truncates it for the rewrite.
                    sr = new StreamReader(txtPath);
                    
                    while ((sLine = sr.ReadLine()) != null)
                    {
                            if (!(sLine.IndexOf("InstrumentName") == -1))
                            {
                                sLine = sLine.Replace(sLine, "InstrumentName =" + StaticControl.Instance.InstrumentName);
                                bInstrumentNameExist = true;
                            }
                            
                            arrText.Add(sLine); 
                    }
                    
                    sr.Close();

                    sw = new StreamWriter(txtPath, false);
                    
                    foreach (string s in arrText)
                    {
                        sw.WriteLine(s);
                    }

                    if (!bInstrumentNameExist)
                    {
                        sw.WriteLine("InstrumentName=" + StaticControl.Instance.InstrumentName);   
                    }
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                Core.Exceptions.HandleException.Process("ChangeInstrumentName.WriteToTxt", ex);
            }
     }


        /// <summary>
        /// Opens the 'Ident' key under HKEY_LOCAL_MACHINE for writing and sets its 'Name' string
        /// value. If the key is missing, an error message is shown and nothing is written.
        /// </summary>
        private void SetMachineName(string name)
        {
            RegistryKey localMachine = Registry.LocalMachine;
            string keyPath = @"Ident";
            
            try
            {
                RegistryKey registryKey = localMachine.OpenSubKey(keyPath, true);
                if (registryKey == null)
                {
                    base.ShowMessageBox("Failed to save instrument name. Please try again. If the problem persists, contact Technical Support.", MessageBoxCaption.Error,MessageBoxIcon.Error,Core.Forms.ButtonType.OK);
                    return;
                }
                // GetValueKind throws when the key has no 'Name' value, so in that case control
                // goes to the catch and nothing is written.
                RegistryValueKind registryValueKind = registryKey.GetValueKind("Name");
                registryKey.SetValue("Name", name, Microsoft.Win32.RegistryValueKind.String);
                registryKey.Close();
                // Requests a registry flush after the key is closed.
                CustomComponents.Win32.RegFlushKey(unchecked((uint)2147483650L));
            }
            catch (Exception ex)
            {
                Core.Exceptions.HandleException.Process("ChangeInstrumentName.SetMachineName", ex);
            }
        }

        [EventSubscription("ChangeInstrumentName.Cancel.Click", typeof(UserInterface))]
        public void Cancel_OnClick(object sender, EventArgs e)
        {
            try 
            {
                // Apply being enabled means the text changed since load; only then must the user
                // confirm leaving. Choosing Cancel in that box keeps the page and clears
                // ComponentLock.
                if (colControls["Apply"].UIEnabled == true)
                {
                    if (base.ShowMessageBox("Changes to Instrument Name have not been applied. Are you sure you want to leave this screen?", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OKCancel, true, true) == DialogResult.OK)
                    {
                        base.ComponentLock = false;
                        
                        // With no history, falls back to loading CheratingSystemSettingsPage by
                        // name.
                        if (base.HistoryCount != 0) 
                           base.RequestPreviousPage();
                        else
                            base.LoadForm("CheratingSystemSettingsPage");
                    }
                    else
                        base.ComponentLock = false;

                }
                else
                {
                    if (base.HistoryCount != 0)
                        base.RequestPreviousPage();
                    else
                    base.LoadForm("CheratingSystemSettingsPage");
                }      

            }


            catch (Exception ex)
            {
                Core.Exceptions.HandleException.Process("ChangeInstrumentName.Cancel_OnClick", ex);                
            }
        }

        [EventSubscription("ChangeInstrumentName.Apply.Click", typeof(UserInterface))]
        public void Apply_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Only space characters are trimmed, and the result is written back into the box,
                // so every later check and the saved name use the trimmed text.
                colControls["InstrumentName"].MainText = colControls["InstrumentName"].MainText.Trim(' ');

                // Each failed check follows the same pattern: pale yellow background, a message,
                // and the name box enabled and focused with Edit disabled. It then returns with
                // nothing saved.
                if (string.IsNullOrEmpty(colControls["InstrumentName"].MainText))
                {
                    ((UITextBox)colControls["InstrumentName"]).UIChangeBackColor(Color.FromArgb(255, 255, 204));
                    base.ShowMessageBox("Enter an Instrument Name.", MessageBoxCaption.Warning, MessageBoxIcon.Warning, Core.Forms.ButtonType.OK);
                    colControls["InstrumentName"].UIEnabled = true;
                    colControls["Edit"].UIEnabled = false;  
                    colControls["InstrumentName"].Focus(); 
                    return;
                }

                // Minimum of 2 characters, counted after trimming.
                if (colControls["InstrumentName"].MainText.Length < 2)
                {
                    ((UITextBox)colControls["InstrumentName"]).UIChangeBackColor(Color.FromArgb(255, 255, 204));
                    base.ShowMessageBox("Invalid Instrument Name. The Instrument Name must contain at least 2 characters.", MessageBoxCaption.Error, MessageBoxIcon.Error, Core.Forms.ButtonType.OK);
                    colControls["InstrumentName"].UIEnabled = true;
                    colControls["Edit"].UIEnabled = false;  
                    colControls["InstrumentName"].Focus(); 
                    return; 
                }

                if (!Regex.IsMatch(colControls["InstrumentName"].MainText, CYCLER_REGEX, RegexOptions.IgnoreCase))
                {
                    ((UITextBox)colControls["InstrumentName"]).UIChangeBackColor(Color.FromArgb(255, 255, 204));
                    
                    // The message depends on the cause. A name holding a listed character, such as
                    // 'ab#c', gets the character list; one failing for another reason, such as
                    // '9abc' or 'ab-', gets the general rules.
                    if (colControls["InstrumentName"].MainText.IndexOfAny(m_InvalidChar) != -1)
                    {
                        StringBuilder sb = new StringBuilder("Invalid Instrument Name. The Instrument Name may not contain any of the following characters: \n");
                        
                        for(int i = 0; i < m_InvalidChar.Length; i++)
                        {
                            sb.Append(m_InvalidChar[i]);
                            sb.Append(" ");
                        }

                        // StringFormatter.DisplaySpecialCharacters formats the built list before
                        // it is shown.
                        base.ShowMessageBox(StringFormatter.DisplaySpecialCharacters(sb.ToString()), MessageBoxCaption.Error, MessageBoxIcon.Error, Core.Forms.ButtonType.OK);
                    }
                    else
                    {
                        base.ShowMessageBox("Invalid Instrument Name. Instrument name must be 2– 15 characters. Permitted characters are \n"+
                        "'a-z', 'A-Z', '0-9', or the '-' or '_'. \n"+
                        "Name must start with a letter ('a-z' or 'A-Z') and cannot end with '-' or '_'.", 
                        MessageBoxCaption.Error, MessageBoxIcon.Error, Core.Forms.ButtonType.OK);
                    }

                    colControls["InstrumentName"].UIEnabled = true;
                    colControls["Edit"].UIEnabled = false;  
                    colControls["InstrumentName"].Focus(); 
                    return; 
                }
                // Saving happens only after every check passes; the trimmed name is then handed
                // back to the previous page.
                WriteToTxt(colControls["InstrumentName"].MainText);
                base.RequestPreviousPage(colControls["InstrumentName"].MainText ?? (""));
            }
            catch (Exception ex)
            {
                Core.Exceptions.HandleException.Process("ChangeInstrumentName.Apply_OnClick", ex);                
            }
        }

        [EventSubscription("ChangeInstrumentName.Edit.Click", typeof(UserInterface))]
        public void Edit_OnClick(object sender, EventArgs e)
        {         // Editing InstrumentName
            // The box becomes editable and Edit is disabled until focus leaves the box.
            colControls["InstrumentName"].UIEnabled = true;
            colControls["Edit"].UIEnabled = false;  
            colControls["InstrumentName"].Focus();
        }

        [EventSubscription("ChangeInstrumentName.InstrumentName.UITextLostFocus", typeof(UserInterface))]
        public void InstrumentName_UITextLostFocus(object sender, EventArgs e)
        {
            // Leaving the box locks it again and re-enables Edit; Apply keeps its state.
            colControls["InstrumentName"].UIEnabled = false;
            colControls["Edit"].UIEnabled = true;
        }

        [EventSubscription("ChangeInstrumentName.InstrumentName.UITextChanged", typeof(UserInterface))]
        public void InstrumentInfo_UITextChanged(object sender, EventArgs e)
        {
            // Any change outside the init window marks a pending change by enabling Apply; in this
            // class only OnDataFromPreviousForm disables it again.
            if (!init) EnablebtnApply();
        }

    }
}
