/*
 * Shows a run's setup on a screen: protocol name and version, PCR cycle numbers, sample type,
 * input amount, enzymatic fragmentation, up to eight sample names and a sample-ID picture. OnLoad
 * finds the controls by name in the inherited collection and keeps them in fields.
 * OnDataFromPreviousForm takes a RunDataModel, calls PerformDataPresentation and then drops the
 * model. Presentation decides which optional rows to show and, when there are no pre-PCR cycles,
 * stacks the sample-type, input-amount and fragmentation rows below the post-PCR row in 40-pixel
 * steps. Each method catches its exceptions and hands the message to HandleException.Process.
 */
using System;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.UI;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace Agilent.Instrumentation.Framework.Bluejay.ViewPostRunData
{
    /// <summary>
	/// Class Name:   RunDataRunSetup
	/// Date:          09 Feb 2011
	/// Description:  Run Setup UI for View Post Run Data.
	/// Functions:    OnLoad()
	///               OnDataFromPreviousForm()
	///               PerformDataPresentation()
	/// History:      09 Feb 2011 - Initial release
	/// </summary>	
    internal class RunDataRunSetup : AppBase
    {
        #region Fields
        // Controls
        private UILayer m_protocolInfo = null;
        private UILayer m_postPCRCycleNumberLabel = null;
        private UILayer m_postPCRCycleNumberInfo = null;
        private UILayer m_prePCRCycleNumberLabel = null;
        private UILayer m_prePCRCycleNumberInfo = null;
        private UILayer m_sampleTypeLabel = null;
        private UILayer m_sampleTypeInfo = null;
        private UILayer m_inputAmountLabel = null;
        private UILayer m_inputAmountInfo = null;
        /// <summary>
        /// Holds the sample-name rows; it is a UIScrollListBox rather than a UILayer, so its lookup
        /// casts to that type.
        /// </summary>
        private UIScrollListBox m_samplesScrollListBox = null;
        /// <summary>
        /// Shows a picture chosen by whether the sample count is 8; its lookup key is a literal
        /// rather than a constant.
        /// </summary>
        private UILayer m_sampleIdImage = null;
        /// <summary>
        /// m_EFLayer is the control that is positioned and shown or hidden, while m_EFInfo receives
        /// the text.
        /// </summary>
        private UILayer m_EFLayer = null;
        private UILayer m_EFInfo = null;

        // Controls by name
        private const string PROTOCOL_INFO = "ProtocolInfo";
        private const string POST_PCR_CYCLE_NUMBER_LABEL = "PostPCRCycleNumberLabel";
        private const string POST_PCR_CYCLE_NUMBER_INFO = "PostPCRCycleNumberInfo";
        private const string PRE_PCR_CYCLE_NUMBER_LABEL = "PrePCRCycleNumberLabel";
        private const string PRE_PCR_CYCLE_NUMBER_INFO = "PrePCRCycleNumberInfo";
        private const string SAMPLE_TYPE_LABEL = "SampleTypeLabel";
        private const string SAMPLE_TYPE_INFO = "SampleTypeInfo";
        private const string INPUT_AMOUNT_LABEL = "InputAmountLabel";
        private const string INPUT_AMOUNT_INFO = "InputAmountInfo";
        private const string SAMPLES_SCROLL_LIST_BOX = "SamplesScrollListBox";
        /// <summary>
        /// The list always gets this many rows, whatever the run's sample size.
        /// </summary>
        private const int MAX_SAMPLE_SIZE = 8;
        private const string EF_INFO = "EFInfo";
        private const string EF_LAYER = "EFLayer";
        /// <summary>
        /// Vertical pixel step for stacking rows: with a post-PCR label at Y=100, sample type goes
        /// to 140 and input amount to 180.
        /// </summary>
        private const int SPACE_BETWEEN_CONTROLS = 40;
        //data model
        private RunDataModel m_runDataModel = null;
        #endregion
        #region Methods

        /// <summary>
        /// Function Name: OnLoad()
        /// Date: 09 Feb 2011
        /// Parameters: -
        /// Return:       void
        /// Description:  Instantiates all UI control.
        /// History: 09 Feb 2011 - Initial release
        /// </summary>	
        public override void OnLoad()
        {
            try
            {
                m_protocolInfo = colControls[PROTOCOL_INFO] as UILayer;
                m_postPCRCycleNumberLabel = colControls[POST_PCR_CYCLE_NUMBER_LABEL] as UILayer;
                m_postPCRCycleNumberInfo = colControls[POST_PCR_CYCLE_NUMBER_INFO] as UILayer;
                m_prePCRCycleNumberLabel = colControls[PRE_PCR_CYCLE_NUMBER_LABEL] as UILayer;
                m_prePCRCycleNumberInfo = colControls[PRE_PCR_CYCLE_NUMBER_INFO] as UILayer;
                m_sampleTypeLabel = colControls[SAMPLE_TYPE_LABEL] as UILayer;
                m_sampleTypeInfo = colControls[SAMPLE_TYPE_INFO] as UILayer;
                m_inputAmountLabel = colControls[INPUT_AMOUNT_LABEL] as UILayer;
                m_inputAmountInfo = colControls[INPUT_AMOUNT_INFO] as UILayer;
                m_samplesScrollListBox = colControls[SAMPLES_SCROLL_LIST_BOX] as UIScrollListBox;
                // As with the other lookups, an entry of the wrong type becomes null and fails
                // only when presentation touches it.
                m_sampleIdImage = colControls["sampleIDImage"] as UILayer;
                m_EFLayer = colControls[EF_LAYER] as UILayer;
                m_EFInfo = colControls[EF_INFO] as UILayer;

                // Reached only when every lookup above completed without throwing.
                base.OnLoad();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("RunDataRunSetup.cs: OnLoad(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Function Name: OnDataFromPreviousForm()
        /// Date: 09 Feb 2011
        /// Parameters: -
        /// Return:       void
        /// Description:   Load all Data to Model Class
        /// History: 09 Feb 2011 - Initial release
        /// </summary>	
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                if (objParams != null)
                {
                    // Only objParams[0] is used; a value of another type makes the cast throw, and
                    // the catch then skips closing the progress dialog.
                    m_runDataModel = (RunDataModel)objParams[0];

                    if (m_runDataModel != null)
                    {
                        PerformDataPresentation();
                        // Cleared after use, so the model lives only for this call and each later
                        // call needs a fresh one.
                        m_runDataModel = null;
                    }
                }

                // Closes the progress dialog even when no model was given, provided nothing above
                // threw.
                StaticControl.Instance.CloseProgressDialog();
                base.OnDataFromPreviousForm(objParams);
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("RunDataRunSetup.cs: OnDataFromPreviousForm(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Function Name: PerformDataPresentation()
        /// Date: 09 Feb 2011
        /// Parameters: -
        /// Return:       void
        /// Description:  Prepare and Present all required Data to Control.
        /// History: 09 Feb 2011 - Initial release
        /// </summary>	
        private void PerformDataPresentation()
        {
            try
            {
                //data presentation
                m_samplesScrollListBox.ControlHorizontalScroll(false);
                // Together with the horizontal setting above, scrolling and item selection are
                // turned off, so the list only displays.
                m_samplesScrollListBox.ControlVerticalScroll(false);
                m_samplesScrollListBox.EnableSelectItem = false;

                // The protocol name is followed by a comma and the version goes to the sub-text,
                // for example "Name," with "ver. 2".
                m_protocolInfo.MainText = String.Format("{0},",m_runDataModel.GetDisplayedProtocolName());
                m_protocolInfo.SubText1 = String.Format("ver. {0}", m_runDataModel.ProtocolVersion);
                m_postPCRCycleNumberInfo.MainText = m_runDataModel.PCRCycleNumber.ToString();

                // Three layouts are possible. With pre-PCR cycles above zero, the pre-PCR,
                // sample-type and input-amount rows show in their loaded positions. Otherwise,
                // when there is a sample type and a nonzero input amount, those two rows are
                // restacked under the post-PCR row. In every other case none of these rows is made
                // visible here.
                if (m_runDataModel.PrePCRCycleNumber > 0)
                {
                    m_prePCRCycleNumberLabel.UIVisible = true;
                    m_prePCRCycleNumberInfo.UIVisible = true;
                    m_sampleTypeLabel.UIVisible = true;
                    m_sampleTypeInfo.UIVisible = true;
                    m_inputAmountLabel.UIVisible = true;
                    m_inputAmountInfo.UIVisible = true;

                    m_prePCRCycleNumberInfo.MainText = m_runDataModel.PrePCRCycleNumber.ToString();
                    m_sampleTypeInfo.MainText = m_runDataModel.SampleType;
                    m_inputAmountInfo.MainText = m_runDataModel.InputAmount.ToString();
                }
                else if (!String.IsNullOrEmpty(m_runDataModel.SampleType) && m_runDataModel.InputAmount != 0)
                {
                    m_sampleTypeInfo.MainText = m_runDataModel.SampleType;
                    m_inputAmountInfo.MainText = m_runDataModel.InputAmount.ToString();

                    // Each row is placed relative to the one above it, labels under labels and
                    // info under info, so both columns keep their X.
                    m_sampleTypeLabel.Location = new Point(m_postPCRCycleNumberLabel.Location.X, m_postPCRCycleNumberLabel.Location.Y + SPACE_BETWEEN_CONTROLS);
                    m_sampleTypeInfo.Location = new Point(m_postPCRCycleNumberInfo.Location.X, m_postPCRCycleNumberInfo.Location.Y + SPACE_BETWEEN_CONTROLS);
                    m_inputAmountLabel.Location = new Point(m_sampleTypeLabel.Location.X, m_sampleTypeLabel.Location.Y + SPACE_BETWEEN_CONTROLS);
                    m_inputAmountInfo.Location = new Point(m_sampleTypeInfo.Location.X, m_sampleTypeInfo.Location.Y + SPACE_BETWEEN_CONTROLS);

                    m_sampleTypeLabel.UIVisible = true;
                    m_sampleTypeInfo.UIVisible = true;
                    m_inputAmountLabel.UIVisible = true;
                    m_inputAmountInfo.UIVisible = true;
                }

                // The fragmentation row is shown for Yes or No and hidden for NotApplicable.
                if (m_runDataModel.EnzymaticFragmentation != EnzymaticFragmentationInfo.NotApplicable)
                {
                    // With pre-PCR cycles present, the fragmentation layer keeps its loaded
                    // position; only a count of zero moves it.
                    if (m_runDataModel.PrePCRCycleNumber == 0)
                    {
                        // This is the same test as the restacking branch, so with a post-PCR label
                        // at Y=100 the layer goes to Y=220 below input amount, or else to Y=140.
                        if (!String.IsNullOrEmpty(m_runDataModel.SampleType) && m_runDataModel.InputAmount != 0)
                        {
                            m_EFLayer.Location = new Point(m_inputAmountLabel.Location.X, m_inputAmountLabel.Location.Y + SPACE_BETWEEN_CONTROLS);
                        }
                        else
                        {
                            m_EFLayer.Location = new Point(m_postPCRCycleNumberLabel.Location.X, m_postPCRCycleNumberLabel.Location.Y + SPACE_BETWEEN_CONTROLS);
                        }

                    }

                    m_EFInfo.MainText = m_runDataModel.GetEnzymaticFragmentationDisplayString();
                    m_EFLayer.UIVisible = true;
                }
                else
                {
                    m_EFLayer.UIVisible = false;
                }


                UIScrollListBoxItem item = null;

                // The rows of an earlier model are dropped, then exactly MAX_SAMPLE_SIZE rows are
                // added. Positions past SampleSize get empty text, so a 4-sample run shows 4 names
                // and 4 blank rows.
                m_samplesScrollListBox.ClearList();
                for (int i = 0; i < MAX_SAMPLE_SIZE; ++i)
                {
                    if (i < m_runDataModel.SampleSize)
                    {
                        // Names are taken only below SampleSize, so at most eight are listed even
                        // if SampleSize is larger.
                        item = new UIScrollListBoxItem(null, m_runDataModel.Samples[i], null, null, null);
                    }
                    else
                    {
                        item = new UIScrollListBoxItem(null, "", null, null, null);
                    }
                    m_samplesScrollListBox.AddItem(item);
                }
                item = null;

                // The image depends only on SampleSize being exactly 8; any other count, such as 0
                // or 12, picks the 4-sample image.
                String imagePath = String.Format("{0}{1}/{2}", PathCollection.CurrentAppPath, PathCollection.ImagePath, m_runDataModel.SampleSize == 8 ? "SampleID_8_WhiteBackground.png" : "SampleID_4_WhiteBackground.png");
                // A missing file is logged and the control keeps its previous image, and
                // presentation still ends normally.
                if (File.Exists(imagePath))
                {
                    m_sampleIdImage.ImagePath = imagePath;
                }
                else
                {
                    ErrorLogger.Instance.AddError("RunDataRunSetup.cs", "PerformDataPresentation()", String.Format("!System.IO.File.Exists(imagePath):{0}", imagePath));
                }
            }
            catch (Exception ex)
            {
                // Any failure above ends presentation at that point, leaving later controls as
                // they were.
                HandleException.Process(string.Format("RunDataRunSetup.cs: PerformDataPresentation(): {0}", ex.Message));
            }
        }
        #endregion
    }
}
