using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.Core.UIControlBase;

using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;

using Deck = Agilent.Exquisitor.Compact.BlueJay.Deck;
using DeckSetupSteps = Agilent.Exquisitor.Compact.BlueJay.DeckSetupSteps;
using Step = Agilent.Exquisitor.Compact.BlueJay.Step;
using XMLSerialization = Agilent.Instrumentation.Framework.Core.XMLSerialization;
using TubeHolderInfo = Agilent.Exquisitor.Compact.BlueJay.TubeHolderInfo;
using PlateWell = Agilent.Exquisitor.Compact.BlueJay.PlateWell;
using Image = Agilent.Exquisitor.Compact.BlueJay.Image;
using TipBoxInfo = Agilent.Exquisitor.Compact.BlueJay.TipBoxInfo;
using StripTubeInfo = Agilent.Exquisitor.Compact.BlueJay.StripTubeInfo;
using ColumnsList = Agilent.Exquisitor.Compact.BlueJay.ColumnsList;
using Tube = Agilent.Exquisitor.Compact.BlueJay.Tube;
using DeckStation = Agilent.Exquisitor.Compact.BlueJay.DeckStation;

namespace Agilent.Instrumentation.Framework.Bluejay.RunSetup
{
    /// <summary>
    /// This form is responsible for displaying the deck layout step in the Deck Setup.
    /// </summary>
    class DeckSetup : AppBase
    {
        #region Fields

        /// <summary>
        /// The deck setup configuration path.
        /// </summary>
        private string m_DeckSetupStepsXmlPath = BluejaySettings.PathCollection.CurrentAppPath + "/Settings/DeckSetupStepsList.xml";

        /// <summary>
        /// The deck layout image path.
        /// </summary>
        private string m_imageDirPath = BluejaySettings.PathCollection.CurrentAppPath + "/Files";

        /// <summary>
        /// The right step image UI.
        /// </summary>
        private UILayer m_stepImages = null;

        /// <summary>
        /// The current step number.
        /// </summary>
        private int m_currentStepIndex = -1;

        /// <summary>
        /// Event for any change in current run setup shell form step.
        /// </summary>
        public EventHandler RunSetupCurrentStepChanged = null;

        /// <summary>
        /// The left step image UI.
        /// </summary>
        private UILayer m_leftPanelImage = null;

        /// <summary>
        /// All deck setup step in list format.
        /// </summary>
        private List<Step> m_visibleDeckSetupSteps = null;

        /// <summary>
        /// The step index image UI.
        /// </summary>
        private UILayer m_stepIndexImage = null;

        /// <summary>
        /// A thread where the current chiller tempearture continue get from protocol core process.
        /// </summary>
        private Thread m_getCurrentChillerTempThread = null;

        /// <summary>
        /// Flag indicates whether m_getCurrentChillerTempThread is running
        /// </summary>
        private bool m_isRunningGetChillerTempThread = false;

        #region High light tip box flag

        /// <summary>
        /// Indicate whether the first tip box need to be Highlight.
        /// </summary>
        private bool m_isHighlightTipBox1 = false;

        /// <summary>
        /// Indicate whether the second tip box need to be Highlight.
        /// </summary>
        private bool m_isHighlightTipBox2 = false;

        /// <summary>
        /// Indicate whether the third tip box need to be Highlight.
        /// </summary>
        private bool m_isHighlightTipBox3 = false;

        /// <summary>
        /// Indicate whether the fourth tip box need to be Highlight.
        /// </summary>
        private bool m_isHighlightTipBox4 = false;

        #endregion

        private const string WHITE_IMAGE = @"Images/white_292x235.png";
        private const string ERROR_IN_PROTOCOL = "Error in protocol file! Please run protocol update!";

        /// <summary>
        /// This is a thread where the protocol files are loaded and the deck setup steps are updated.
        /// </summary>
        private Thread m_loadingProtocolThread = null;

        private bool m_isCustomDeckSetupSteps = false;

        private const string RIGHT_IMAGE_INDEX = "1";
        private const string LEFT_IMAGE_INDEX = "2";

        #endregion

        #region AppBase Methods

        /// <summary>
        /// This event triggers when The App is Loaded.
        /// </summary>
        public override void OnLoad()
        {
            base.OnLoad();
        }

        /// <summary>
        /// This event triggers when the App is initialized.
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // do not remove this. 
            base.OnDataFromPreviousForm();

            // The navigation event is published only once, even when the page receives data from
            // the previous form several times.
            if (RunSetupCurrentStepChanged == null)
            {
                CEventBroker.getInstance().AddPublication("RunSetupNavigation.CurrentStepChanged", this, ref RunSetupCurrentStepChanged,
                                                         HandlerRestriction.Core);
            }

            // Old step text is cleared first so a previous run's step is not shown while the
            // protocol loads in the background.
            ResetUIControl();
            StartLoadingProtocolInThread();
        }

        /// <summary>
        /// This function starts a thread to load the protocol files
        /// </summary>
        private void StartLoadingProtocolInThread()
        {
            try
            {
                #region Starting LoadingProtocol thread

                if (m_loadingProtocolThread == null || !m_loadingProtocolThread.IsAlive)
                {
                    m_loadingProtocolThread = new Thread(LoadProtocol);
                }

                m_loadingProtocolThread.Start();

                #endregion  
            }
            catch (Exception ex)
            {
                Framework.Core.Exceptions.HandleException.Process("DeckSetup:StartLoadingProtocolInThread(): " + ex.Message);
            }
        }

        /// <summary>
        /// This function loads the protocol files
        /// </summary>
        private void LoadProtocol()
        {
            try
            {
                // The component stays locked while the protocol loads so the operator cannot act
                // on a half-built page; every exit path clears the lock.
                ComponentLock = true;

                // reload the selected protocol only when the protocol run category has changed.
                if (CoreIntergration.Instance.IsProtocolRunCategoryChanged())
                {
                    bool result = CoreIntergration.Instance.LoadSelectedProtocol(CoreIntergration.Instance.RunDataModel.ProtocolName);

                    if (!result)
                    {
                        ShowErrorMessage();
                        // ShowErrorMessage has already cleared the lock before this early return.
                        return;
                    }
                }

                // finished loading the protocol files and updated the deck setup steps and images path;
                colControls["stepImages"].Invoke(new Action(()=>UpdateSteps()));

                ComponentLock = false;
            }

            catch (Exception ex)
            {
                Framework.Core.Exceptions.HandleException.Process("DeckSetup:LoadProtocol(): " + ex.Message);
                ComponentLock = false;
            }
        }

        /// <summary>
        ///  This step will initialize steps and images after the protocol file loaded completely.
        /// </summary>
        private void UpdateSteps()
        {
            //populate the DeckSetupSteps data.
            if (!PopulateDeckSetupSteps()) return;

            // associated the UI Controls with the name in the psuedo UI. 
            m_stepImages = (UILayer)colControls["stepImages"];
            m_leftPanelImage = (UILayer) colControls["LeftPanelStepImages"];
            m_stepIndexImage = (UILayer)colControls["stepIndexImage"];

            // The chiller wait controls start hidden; SetCurrentStep shows them again if the first
            // step has to wait.
            SetWaitChillerTemperatureVisibility(false);

            // set the step No = 0, related image, step title and step description.
            SetCurrentStep();

            // set the UI visible.
            m_stepImages.UIVisible = true;
            m_leftPanelImage.UIVisible = true;
            m_stepIndexImage.UIVisible = true;

            // The progress dialog is closed only after the first step is fully drawn.
            StaticControl.Instance.CloseProgressDialog();
        }

        /// <summary>
        /// Function overriden for custom user request processing. In this case, process images & steps loaded if user moving left or right on the RunSetup tabpage
        /// </summary>
        public override void OnRecall_FromHistory(params object[] args)
        {
            // Returning to this page through history tells the navigation shell that deck setup is
            // the current step.
            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.DeckSetup, true));
        }

        /// <summary>
        /// This event triggers when the App is unloaded
        /// </summary>
        public override void OnDispose()
        {
            base.OnDispose();
            CleanUp();
        }

        private void CleanUp()
        {
            // The chiller thread is stopped first so it does not call into controls that are
            // disposed below.
            if (m_isRunningGetChillerTempThread)
                StopGetChillerTempThread();

            if (m_stepImages != null)
            {
                m_stepImages.Dispose();
                m_stepImages = null;
            }

            if (m_leftPanelImage != null)
            {
                m_leftPanelImage.Dispose();
                m_leftPanelImage = null;
            }

            if (m_visibleDeckSetupSteps != null)
            {
                m_visibleDeckSetupSteps.Clear();
                m_visibleDeckSetupSteps = null;
            }

            // Withdraws the publication so the event broker no longer refers to this disposed
            // form.
            if (RunSetupCurrentStepChanged != null)
            {
                CEventBroker.getInstance().RemovePublication("RunSetupNavigation.CurrentStepChanged", this, ref RunSetupCurrentStepChanged);
                RunSetupCurrentStepChanged = null;
            }

            if (m_loadingProtocolThread != null)
            {
                m_loadingProtocolThread.Abort();
                m_loadingProtocolThread = null;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This function gets the DeckSetupSteps floder. If fails to get the valid folder, default folder will be loaded.
        /// </summary>
        private bool PopulateDeckSetupSteps()
        {
            var deckSetupSteps = new DeckSetupSteps();

            #region Get deck setup from custom protocol
            // A protocol may carry its own deck setup file; it is used only when every link in the
            // chain to the file name is present and the name is not empty.
            if (CoreIntergration.Instance.CurrentProtocolFileInfo != null &&
                CoreIntergration.Instance.CurrentProtocolFileInfo.RunSetup != null &&
                CoreIntergration.Instance.CurrentProtocolFileInfo.RunSetup.RunSetupDeckSetup != null &&
                !string.IsNullOrEmpty(CoreIntergration.Instance.CurrentProtocolFileInfo.RunSetup.RunSetupDeckSetup.FileName))
            {
                try
                {
                    deckSetupSteps = XMLSerialization.Deserialize<DeckSetupSteps>(string.Format("{0}/{1}", CoreIntergration.Instance.SelectedProtocolFolderPath,
                        CoreIntergration.Instance.CurrentProtocolFileInfo.RunSetup.RunSetupDeckSetup.FileName));

                    // found custom deck setup steps in selected protocol
                    m_isCustomDeckSetupSteps = true;

                    // Every image referenced by the custom steps must exist in the protocol
                    // folder; one missing file rejects the whole custom setup instead of showing a
                    // broken picture later.
                    foreach (var step in deckSetupSteps.StepList)
                    {
                        if (step.ImagesList == null) continue;
                        foreach (Image image in step.ImagesList)
                        {
                            if (string.IsNullOrEmpty(image.ImagePath)) continue;
                            string imageFilePath = Path.Combine(CoreIntergration.Instance.SelectedProtocolFolderPath, image.ImagePath);
                            if (!File.Exists(imageFilePath))
                            {
                                ShowErrorMessage();
                                Framework.Core.Logger.ErrorLogger.Instance.AddError("8000", "DeckSetup: PopulateDeckSetupSteps()", string.Format("{0} does not exist in the selected protocol folder.", image.ImagePath));
                                return false;
                            }
                        }
                    }
                }

                catch (Exception ex)
                {
                    ShowErrorMessage();
                    Framework.Core.Logger.ErrorLogger.Instance.AddError("8000", "DeckSetup: PopulateDeckSetupSteps()",
                                                                      string.Format("Failed to deserialize Deck Setup Steps file in {0}.",
                                                                      CoreIntergration.Instance.SelectedProtocolFolderPath));

                    Framework.Core.Exceptions.HandleException.Process(string.Format("DeckSetup:PopulateDeckSetupSteps() : {0}", ex.Message));
                    return false;
                }
            }
            #endregion
            else
            {
                // get deck setup steps from the default settings file
                deckSetupSteps = XMLSerialization.Deserialize<DeckSetupSteps>(m_DeckSetupStepsXmlPath);
                m_isCustomDeckSetupSteps = false;
            }

            // The tip box highlight flags are reset before each population so boxes flagged by a
            // previously loaded protocol do not stay highlighted.
            m_isHighlightTipBox1 = false;
            m_isHighlightTipBox2 = false;
            m_isHighlightTipBox3 = false;
            m_isHighlightTipBox4 = false;

            bool isFirstSoakedTipbox = false;
            try
            {
                foreach (Step step in deckSetupSteps.StepList)
                {
                    // Steps with labware ID 0 are not tied to any deck position and keep the
                    // visibility they were loaded with.
                    if (step.LabwareID == 0) continue;

                    foreach (Deck deck in CoreIntergration.Instance.CurrentProtocolConfiguration.DeckInfo)
                    {
                        if (step.LabwareID == deck.ID)
                        {
                            // A mandatory tube-holder step is shown only when the holder has a
                            // well at the same row and column as the step; a step with an empty
                            // row is never matched.
                            if (deck.IsMandatory && deck is TubeHolderInfo)
                            {
                                step.Visible = false;
                                // Stylus tube holder
                                var tubeHolderInfo = deck as TubeHolderInfo;

                                foreach (PlateWell plateWell in tubeHolderInfo.TubeHolder.TubeWell)
                                {
                                    if (step.Row != string.Empty &&
                                        step.Row == plateWell.Row &&
                                        step.Column == plateWell.Column)
                                    {
                                        step.Visible = true;
                                        break;
                                    } // end of checking step and well configured
                                }//end of foreach stepImage
                            }
                            else if (deck.IsMandatory && deck is TipBoxInfo)
                            {
                                // Only the first mandatory tip box step is shown, but every
                                // mandatory tip box is still flagged so all of them are
                                // highlighted on that single step.
                                if (!isFirstSoakedTipbox)
                                {
                                    step.Visible = true;
                                    isFirstSoakedTipbox = true;
                                }
                                else step.Visible = false;

                                SetHighlightTipBoxVisibility(deck.ID);
                            }
                            else
                            {
                                // Update the step visibility of deck setup process
                                step.Visible = (deck.IsMandatory && MatchDeviceType(step.SupportedDeviceType));

                                // Update the deck images according to deck setup
                                if (step.Visible && step.SubStepList != null)
                                {
                                    UpdateDeckImage(step, deck);
                                }
                            }
                            // Stops at the first deck whose ID matches, so each step is judged by
                            // one deck entry only.
                            break;
                        }//end of checking mandatory deck and well.
                    } // end of foreach deck config.
                } // end of foreach step

                //Select visible step and assign to run step
                m_visibleDeckSetupSteps = new List<Step>();
                // Only visible steps are kept; the index into this list is what the UI and
                // StaticControl store.
                m_visibleDeckSetupSteps = deckSetupSteps.StepList.Where(n => n.Visible).ToList();

                if (m_visibleDeckSetupSteps.Count > 0)
                {
                    // A stored step of -1 means a fresh start at the first step; any other value
                    // resumes the step the operator last reached, for example after returning from
                    // another page.
                    if (StaticControl.Instance.CurrentDeckSetupStep == -1)
                    {
                        m_currentStepIndex = 0;
                        StaticControl.Instance.CurrentDeckSetupStep = 0;
                    }
                    else
                        m_currentStepIndex = StaticControl.Instance.CurrentDeckSetupStep;
                }
                else
                {
                    // A protocol with no visible step cannot be set up, so it is reported as a
                    // protocol error and loading stops.
                    ShowErrorMessage();
                    Framework.Core.Logger.ErrorLogger.Instance.AddError("8000", "DeckSetup: PopulateDeckSetupSteps()",
                                                                       string.Format("No visible step was found."));
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Framework.Core.Exceptions.HandleException.Process(string.Format("DeckSetup:PopulateDeckSetupSteps : {0}", ex.Message));
                StaticControl.Instance.CloseProgressDialog();
                return false;
            }
            finally
            {
                // The deserialized list is cleared in every exit path; the visible steps were
                // already copied into a new list by ToList and are not affected.
                if (deckSetupSteps != null)
                {
                    deckSetupSteps.StepList.Clear();
                    deckSetupSteps = null;
                }
            }
        }

        /// <summary>
        /// Checks device type against current device type.
        /// Returns true if deviceType is empty or matching device type of connected instrument.
        /// Return false if deviceType is not matched with connected instrument
        /// </summary>
        /// <param name="deviceType">device type</param>
        /// <returns>true/false if the device type match with the connected instrument</returns>
        private bool MatchDeviceType(string deviceType)
        {
            try
            {
                // A step with no device type applies to every instrument.
                if (string.IsNullOrEmpty(deviceType)) return true;

                // The name is parsed without regard to case; a name that is not a member of the
                // enumeration throws and the step is treated as not matching.
                var supportedDeviceType = (CoreIntergration.SupportedDeviceType)Enum.Parse(typeof(CoreIntergration.SupportedDeviceType), deviceType, true);
                if (supportedDeviceType == CoreIntergration.Instance.InstrumentDeviceType)
                    return true;
                
                return false;
            }
            catch (Exception ex)
            {
                HandleException.Process("DeckSetup.MatchDeviceVersion", ex);
                return false;
            }
        }

        /// <summary>
        /// Set the current deck setup step images to the selected columns if the deck is a strip tube
        /// </summary>
        /// <param name="step">deck setup step</param>
        /// <param name="deck">deck in current deck setup step</param>
        private void UpdateDeckImage(Step step, Deck deck)
        {
            try
            {
                if (deck is StripTubeInfo)
                {
                    var stylusTubeHolderInfo = deck as StripTubeInfo;
                    List<Tube> tubes = stylusTubeHolderInfo.StripTube.Tube;

                    var strColumn = new StringBuilder();

                    // get selected deck columns from configuration
                    for (int i = 0; i < tubes.Count; i++)
                    {
                        if (tubes[i].IsMandatory)  strColumn.AppendFormat("{0},", tubes[i].Column);
                    }
                    if (strColumn.Length > 0)
                    {
                        // Removes the trailing comma left by the loop.
                        strColumn.Remove(strColumn.Length - 1, 1);
                    }

                    // assign the images path according to deck setup(columns)
                    foreach (Step deckStep in step.SubStepList) //1,23,45
                    {
                        List<ColumnsList> columnsLists = deckStep.ColumnsLists;
                        // The match is an exact string compare, so the sub-step column list must
                        // be written with the same order and separators as built above.
                        if (columnsLists.Exists(x => x.Columns == strColumn.ToString()))
                        {
                            // Takes the first two images of the matching sub-step; the main step
                            // is expected to hold at least two images.
                            step.ImagesList[0].ImagePath = deckStep.ImagesList[0].ImagePath;
                            step.ImagesList[1].ImagePath = deckStep.ImagesList[1].ImagePath;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Framework.Core.Exceptions.HandleException.Process("DeckSetup.UpdateDeckImage", ex);
                return;
            }
        }

        /// <summary>
        /// Sets the visibility of the highlighted tip box based on the labwareID.
        /// </summary>
        /// <param name="labwareID"></param>
        private void SetHighlightTipBoxVisibility(int labwareID)
        {
            // The deck station values are compared as 16-bit integers against the labware ID; an
            // ID that is no tip box leaves all flags unchanged.
            if (labwareID == Convert.ToInt16(DeckStation.TipBox1))
                m_isHighlightTipBox1 = true;
            else if (labwareID == Convert.ToInt16(DeckStation.TipBox2))
                m_isHighlightTipBox2 = true;
            else if (labwareID == Convert.ToInt16(DeckStation.TipBox3))
                m_isHighlightTipBox3 = true;
            else if (labwareID == Convert.ToInt16(DeckStation.TipBox4))
                m_isHighlightTipBox4 = true;
        }

        /// <summary>
        /// Check current step is tip box step. If yes return true.
        /// </summary>
        /// <param name="labwareID">Labware ID of current step.</param>
        /// <returns></returns>
        private bool IsCurrentStepIsTipBox(int labwareID)
        {
            return labwareID == Convert.ToInt16(DeckStation.TipBox1) || labwareID == Convert.ToInt16(DeckStation.TipBox2)
                || labwareID == Convert.ToInt16(DeckStation.TipBox3) || labwareID == Convert.ToInt16(DeckStation.TipBox4);
        }

        /// <summary>
        /// Set the visibility of the highlighted tip box based on whether current deck setup step is tip box step
        /// </summary>
        /// <param name="isTipBoxStep"></param>
        private void SetHighlightTipBoxUIVisibility(bool isTipBoxStep)
        {
            ((UILayer)colControls["HighlightedTipBox1Layer"]).Visible = isTipBoxStep ? m_isHighlightTipBox1 : false;
            ((UILayer)colControls["HighlightedTipBox2Layer"]).Visible = isTipBoxStep ? m_isHighlightTipBox2 : false;
            ((UILayer)colControls["HighlightedTipBox3Layer"]).Visible = isTipBoxStep ? m_isHighlightTipBox3 : false;
            ((UILayer)colControls["HighlightedTipBox4Layer"]).Visible = isTipBoxStep ? m_isHighlightTipBox4 : false;
        }

        /// <summary>
        ///  Set the current deck setup step title, description and images
        /// </summary>
        private void SetCurrentStep()
        {
            // Does nothing until the steps are populated, and guards against an index left out of
            // range after the visible list changed.
            if (m_currentStepIndex == -1 || m_currentStepIndex >= m_visibleDeckSetupSteps.Count) return;

            Step deckSetupStep = m_visibleDeckSetupSteps[m_currentStepIndex];

            #region Skip the step with chiller waiting if chiller temperature is preset to wash temperature

            // Skips forward over every chiller-wait step whose temperature is already reached; if
            // that runs past the last visible step, the page goes straight to labware verification
            // and nothing else is drawn.
            while (true)
            {
                if (deckSetupStep.HardwareDependencyType == "CHILLER_TEMP"
                    && CoreIntergration.Instance.IsChillerReachPredefinedTemperature())
                {
                    m_currentStepIndex++;

                    // All steps are invisible. Goto next page
                    if (m_currentStepIndex > m_visibleDeckSetupSteps.Count - 1)
                    {
                        SetVerifyLabwareStep();
                        return;
                    }

                    deckSetupStep = m_visibleDeckSetupSteps[m_currentStepIndex];
                }
                else
                {
                    break;
                }
            }

            #endregion

            bool isTipBoxStep = IsCurrentStepIsTipBox(deckSetupStep.LabwareID);
            SetHighlightTipBoxUIVisibility(isTipBoxStep);

            // Layout is suspended while both background images are swapped so the panels redraw
            // once with the new pictures.
            m_stepImages.SuspendLayout();
            m_leftPanelImage.SuspendLayout();

            // The previous background image is released before a new path is assigned, so repeated
            // step changes do not hold old bitmaps.
            if (!string.IsNullOrEmpty(m_stepImages.ImagePath))
                m_stepImages.DisposeBackgroundImage();

            if (!string.IsNullOrEmpty(m_leftPanelImage.ImagePath))
                m_leftPanelImage.DisposeBackgroundImage();

            if (deckSetupStep.ImagesList != null && deckSetupStep.ImagesList.Count > 0)
            {
                Image leftPanelImage = deckSetupStep.ImagesList.Where(x => x.ImageIndex == LEFT_IMAGE_INDEX).FirstOrDefault();
                Image rightPanelImage = deckSetupStep.ImagesList.Where(x => x.ImageIndex == RIGHT_IMAGE_INDEX).FirstOrDefault();

                // Custom steps take images from the selected protocol folder; default steps take
                // them from the application Files folder.
                if (m_isCustomDeckSetupSteps)
                {
                    SetImagePath(CoreIntergration.Instance.SelectedProtocolFolderPath, leftPanelImage, rightPanelImage);
                }
                else
                {
                    SetImagePath(m_imageDirPath, leftPanelImage, rightPanelImage);
                }
            }
            else
            {
                // A step with no images shows the blank white picture in both panels.
                m_stepImages.ImagePath = string.Format(@"{0}/{1}", m_imageDirPath, WHITE_IMAGE);
                m_leftPanelImage.ImagePath = string.Format(@"{0}/{1}", m_imageDirPath, WHITE_IMAGE);
            }

            // Set the step index image
            m_stepIndexImage.MainText = (m_currentStepIndex + 1).ToString();

            m_stepImages.ResumeLayout(false);
            m_leftPanelImage.ResumeLayout(false);

            // Set description
            if (deckSetupStep.HardwareDependencyType == "CHILLER_TEMP")
                ((UILayer)colControls["stepDescriptionLabel"]).MainText = 
                    string.Format(deckSetupStep.Description,CoreIntergration.Instance.ControlSettings.ChillerTemperature);
            else
                ((UILayer)colControls["stepDescriptionLabel"]).MainText = deckSetupStep.Description;

            ((UILayer)colControls["currentStepLabel"]).MainText = string.Format("{0}/{1}", m_currentStepIndex + 1, m_visibleDeckSetupSteps.Count);
            ((UILayer)colControls["stepTitleLabel"]).MainText = deckSetupStep.Title;

            // The wait thread is started only for a chiller step whose temperature is not yet
            // reached, and stopped when the operator moves to a step that has no chiller
            // dependency.
            if (deckSetupStep.HardwareDependencyType == "CHILLER_TEMP" && !m_isRunningGetChillerTempThread)
            {
                if (!CoreIntergration.Instance.IsChillerReachPredefinedTemperature())
                    StartGetChillerTempThread();
            }
            else if (deckSetupStep.HardwareDependencyType != "CHILLER_TEMP" && m_isRunningGetChillerTempThread)
                StopGetChillerTempThread();

            // The Next button stays hidden while the chiller thread runs, so the operator cannot
            // move past a chiller step until the temperature is reached.
            SetWaitChillerTemperatureVisibility(m_isRunningGetChillerTempThread);
        }

        /// <summary>
        /// Set the visibility of current temperature related UI controls.
        /// </summary>
        /// <param name="isVisible">Whether current step is waiting for chiller to be at specific temperatures</param>
        private void SetWaitChillerTemperatureVisibility(bool isVisible)
        {
            ((UILayer)colControls["currentTemperatureValueLabel"]).Visible = isVisible;
            ((UILayer)colControls["currentTemperatureLabel"]).Visible = isVisible;
            ((UIButton)colControls["btnNext"]).Visible = !isVisible; //disable next btn if need to wait chiller temperature.
        }

        /// <summary>
        /// Starts the thread to get chiller temperature
        /// </summary>
        private void StartGetChillerTempThread()
        {
            // The flag is set before the worker starts so the polling loop sees it true on its
            // first check and SetCurrentStep does not start a second thread.
            m_isRunningGetChillerTempThread = true;

            CoreIntergration.Instance.StartGetCurrentChillerTemperatureThread();
            // Gives the core temperature reader a short head start before this form begins polling
            // its value.
            Thread.Sleep(100);

            m_getCurrentChillerTempThread = new Thread(RunGetCurrentChillerTempThread);
            // Below-normal priority keeps the one-second polling from competing with the UI
            // thread.
            m_getCurrentChillerTempThread.Priority = ThreadPriority.BelowNormal;
            m_getCurrentChillerTempThread.Start();
        }

        /// <summary>
        /// Stops the thread that gets chiller temperature
        /// </summary>
        private void StopGetChillerTempThread()
        {
            // Clearing the flag first lets the polling loop exit on its own, and the check in
            // SetCurrentStep then sees that no waiting is in progress.
            m_isRunningGetChillerTempThread = false;

            CoreIntergration.Instance.StopGetCurrentChillerTemperatureThread();

            m_getCurrentChillerTempThread.Abort();
            m_getCurrentChillerTempThread = null;
        }

        /// <summary>
        /// Function that holds the thread instance to get chiller temperature
        /// </summary>
        private void RunGetCurrentChillerTempThread()
        {
            try
            {
                // The loop runs only while the flag is set, so StopGetChillerTempThread ends it by
                // clearing the flag before it aborts the thread.
                while (m_isRunningGetChillerTempThread)
                {
                    if (CoreIntergration.Instance.IsChillerReachPredefinedTemperature())
                    {
                        // Reaching the set temperature advances the index here on the worker
                        // thread, and the UI call below then shows that next step or, if it was
                        // the last one, hands over to labware verification.
                        m_currentStepIndex++;
                        break;
                    }
                    else
                    {
                        // The label is written through Invoke because this method runs on a
                        // background thread, not the UI thread.
                        colControls["currentTemperatureValueLabel"].Invoke(new Action(()=>colControls["currentTemperatureValueLabel"].MainText =
                            CoreIntergration.Instance.CurrentChillerTemperature.ToString("F2") + "°C"));
                    }

                    // Polls and refreshes the display once a second; the shown value uses two
                    // decimals, for example 4.5 becomes "4.50°C".
                    Thread.Sleep(1000);
                }

                // The final step change is marshalled onto the UI thread through a control's
                // Invoke, because SetCurrentStep and SetVerifyLabwareStep touch controls and may
                // start or stop this same polling loop.
                colControls["stepImages"].Invoke(new Action(() =>
                    {
                        if (m_currentStepIndex > m_visibleDeckSetupSteps.Count - 1)
                            SetVerifyLabwareStep();
                        else
                            SetCurrentStep();
                    }));
            }

            catch (Exception ex)
            {
                Framework.Core.Exceptions.HandleException.Process("DeckSetup.RunGetCurrentChillerTempThread", ex);
            }
        }

        /// <summary>
        /// Reset the UI before protocol files got loaded completely, so that old deck setup step won't be displayed
        /// </summary>
        private void ResetUIControl()
        {
            SetWaitChillerTemperatureVisibility(false);
            ((UILayer)colControls["stepTitleLabel"]).MainText = string.Empty;
            ((UILayer)colControls["stepDescriptionLabel"]).MainText = string.Empty;
            ((UILayer)colControls["currentStepLabel"]).MainText = string.Empty;
        }

        /// <summary>
        /// Error dialog wrapper invoke
        /// </summary>
        private void ShowErrorMessage()
        {
            // The dialog is shown through Invoke because this method is also called from the
            // protocol loading thread.
            colControls["stepImages"].Invoke(new Action(() =>
            {
                StaticControl.Instance.CloseProgressDialog();
                ShowMessageBox(ERROR_IN_PROTOCOL, MessageBoxCaption.Error, System.Windows.Forms.MessageBoxIcon.Warning,
                               ButtonType.OK, true, true);
                // After the operator closes the message, StaticControl handles the failed protocol
                // load.
                StaticControl.Instance.HandleErrorLoadingProtocol();
            }));

            ComponentLock = false;
        }

        /// <summary>
        /// Stops waiting for the chiller and shows the VerifyLabware page
        /// </summary>
        private void SetVerifyLabwareStep()
        {
            if (m_isRunningGetChillerTempThread)
                StopGetChillerTempThread();

            // Resets the stored step so the next visit to deck setup starts again at the first
            // step.
            StaticControl.Instance.CurrentDeckSetupStep = -1;

            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.VerifyLabware_Running, false));
        }

        /// <summary>
        /// Set the image path of the current deck setup step to display. If no image path is configured in protocol,
        /// a white image should be displayed
        /// </summary>
        private void SetImagePath(string imagePath, Image leftImage, Image rightImage)
        {
            // A missing or empty image entry falls back to the blank white picture from the
            // application folder, even for custom protocols.
            if (leftImage == null || string.IsNullOrEmpty(leftImage.ImagePath))
                m_leftPanelImage.ImagePath = string.Format(@"{0}/{1}", m_imageDirPath, WHITE_IMAGE);
            else
                m_leftPanelImage.ImagePath = string.Format(@"{0}/{1}", imagePath, leftImage.ImagePath);

            if (rightImage == null || string.IsNullOrEmpty(rightImage.ImagePath))
                m_stepImages.ImagePath = string.Format(@"{0}/{1}", m_imageDirPath, WHITE_IMAGE);
            else
                m_stepImages.ImagePath = string.Format(@"{0}/{1}", imagePath, rightImage.ImagePath);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Decrements the step index.
        /// </summary>
        [EventSubscription("DeckSetup.btnPrevious.Click", typeof(UserInterface))]
        public void PreviousStep_OnClick(object sender, EventArgs e)
        {
            if (m_visibleDeckSetupSteps == null) return;

            try
            {
                while (true)
                {
                    // Goto previous step
                    if (m_currentStepIndex > 0 && m_currentStepIndex < m_visibleDeckSetupSteps.Count)
                    {
                        m_currentStepIndex--;

                        #region Skip step if current chiller temperature reaches predefined wash temperature

                        if (m_visibleDeckSetupSteps[m_currentStepIndex].HardwareDependencyType == "CHILLER_TEMP")
                        {
                            if (CoreIntergration.Instance.IsChillerReachPredefinedTemperature())
                            {
                                // A chiller step whose temperature is already reached is skipped,
                                // and the loop moves back one more step.
                                continue;
                            }
                        }
                        #endregion

                        StaticControl.Instance.CurrentDeckSetupStep = m_currentStepIndex;
                        SetCurrentStep();
                    }
                    // Goto previous juncture depending on Sample Type
                    else
                    {
                        if (m_isRunningGetChillerTempThread)
                            StopGetChillerTempThread();

                        // Leaving backwards also resets the stored step so the page starts from
                        // the first step next time.
                        StaticControl.Instance.CurrentDeckSetupStep = -1;

                        // Goes back to PCR cycle configuration when a sample type and a non-zero
                        // input amount were entered, otherwise to run information entry.
                        if (!string.IsNullOrEmpty(CoreIntergration.Instance.RunDataModel.SampleType) &&
                            CoreIntergration.Instance.RunDataModel.InputAmount != 0)
                            RunSetupCurrentStepChanged(this,
                                new SetupNavigationCurrentStepChangedEvent(RunSetupStep.PrePCRCycleConfiguration, true));
                        else
                            RunSetupCurrentStepChanged(this,
                                                       new SetupNavigationCurrentStepChangedEvent(RunSetupStep.EnterRunInfo,
                                                                                                  true));
                    }

                    break;
                }
            }
            catch (Exception ex)
            {
                Framework.Core.Exceptions.HandleException.Process("DeckSetup.cs - PreviousStep_OnClick : " + ex.Message);
            }
        }

        /// <summary>
        /// Increments the step index.
        /// </summary>
        [EventSubscription("DeckSetup.btnNext.Click", typeof(UserInterface))]
        public void NextStep_OnClick(object sender, EventArgs e)
        {
            if (m_visibleDeckSetupSteps == null) return;

            try
            {
                // From the last visible step, or from an index out of range, Next moves on to
                // labware verification.
                if (m_currentStepIndex >= 0 && m_currentStepIndex < m_visibleDeckSetupSteps.Count - 1)
                {
                    m_currentStepIndex++;

                    StaticControl.Instance.CurrentDeckSetupStep = m_currentStepIndex;

                    SetCurrentStep();
                }
                else
                {
                    SetVerifyLabwareStep();
                }

            }
            catch (Exception ex)
            {
                Framework.Core.Exceptions.HandleException.Process("DeckSetup.cs - NextStep_OnClick : " + ex.Message);
            }
        }
        #endregion
    }
}
