/*
 * Holds the post-capture options and column headers loaded from XML, and checks the options before
 * they are used. Validation walks the option list in order. For each option it tests PCR cycles
 * through the shared run data model, then design size, then capture size when the caller asks for
 * it. The first failure is written to the debug log and ends the check with false.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    public class PostCaptureSelectionGuide
    {
        private const string POST_CAPTURE_SELECTION_GUIDE = "PostCaptureSelectionGuide";
        private const string VALIDATE_POST_CAPTURE_OPTIONS = "ValidatePostCaptureOptions";

        /// <summary>
        /// There is no wrapping element, so each PostCaptureOption element directly under the guide
        /// becomes one list entry.
        /// </summary>
        [XmlElement("PostCaptureOption")]
        public List<PostCaptureOption> PostCaptureOptions { get; set; }

        /// <summary>
        /// Unlike the options, the headers sit inside a ColumnHeaders element, with one
        /// ColumnHeader element each.
        /// </summary>
        [XmlArray("ColumnHeaders"), XmlArrayItem("ColumnHeader")]
        public List<ColumnHeader> ColumnHeaders { get; set; }

        /// <summary>
        /// Validates the loaded post-capture options.
        /// </summary>
        /// <returns>Returns true if validation is a success.</returns>
        public bool ValidatePostCaptureOptions(bool isCaptureSizeRequired)
        {
            bool isValid = true;
            // A null or empty list is itself a failure, handled by the else branch.
            if (PostCaptureOptions != null && PostCaptureOptions.Count > 0)
            {
                string validatePCRCycle = null;
                foreach (PostCaptureOption option in PostCaptureOptions)
                {
                    //Validate PCR Cycles
                    validatePCRCycle = CoreIntergration.Instance.RunDataModel.ValidatePCRCycle(option.PCRCycles, "Post-Capture");
                    // A non-empty string from ValidatePCRCycle is treated as the error text and is
                    // added to the log message.
                    if (!string.IsNullOrEmpty(validatePCRCycle))
                    {
                        // Log Message
                        DebugLogger.Instance.AddDebug(POST_CAPTURE_SELECTION_GUIDE,
                                                      VALIDATE_POST_CAPTURE_OPTIONS,
                                                      string.Format(
                                                          "Post-Capture PCR Cycle = {0}. {1}",
                                                          option.PCRCycles,
                                                          validatePCRCycle));
                        isValid = false;
                        // Break stops at the first bad option, so later options are never checked
                        // or logged.
                        break;
                    }

                    //Validate DesignSize
                    if (string.IsNullOrEmpty(option.DesignSize))
                    {
                        DebugLogger.Instance.AddDebug(POST_CAPTURE_SELECTION_GUIDE,
                                                      VALIDATE_POST_CAPTURE_OPTIONS,
                                                      "Design Size is invalid.");
                        isValid = false;
                        break;
                    }

                    //Validate CaptureSize
                    if (isCaptureSizeRequired && option.CaptureSize == CaptureSizeInfo.NotApplicable)
                    {
                        // NotApplicable counts as missing only when the caller requires a capture
                        // size; otherwise any value passes.
                        DebugLogger.Instance.AddDebug(POST_CAPTURE_SELECTION_GUIDE,
                                                      VALIDATE_POST_CAPTURE_OPTIONS,
                                                      "Capture Size is invalid.");
                        isValid = false;
                        break;
                    }
                }
            }
            else
            {
                DebugLogger.Instance.AddDebug(POST_CAPTURE_SELECTION_GUIDE,
                                                      VALIDATE_POST_CAPTURE_OPTIONS,
                                                      "There is no Post-Capture Option.");
                isValid = false;
            }
            
            // True only if the list had entries and every option passed all three checks.
            return isValid;
        }


    }
}
