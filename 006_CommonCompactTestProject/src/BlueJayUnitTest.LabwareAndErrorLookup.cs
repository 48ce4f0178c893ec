/*
 * Tests that deck layouts loaded from XML refer to labware that exists in the labware dictionary
 * and that labware can be swapped by ID. It also maps firmware error bit sets to error handling
 * entries. Both tests load Configuration.xml and LabwareDictionary.xml through FileManager,
 * passing arrays of deck info classes alongside each path. The three GetErrorHandling methods
 * share one loop: a set bit at position i is looked up as firmware error code i + 1 in
 * m_errorList, and an unmatched bit falls back to a text lookup in ErrorLibrary and then to
 * GetUnknownErrorHandlingData. GetErrorHandling_Original matches the module name by substring,
 * while the other two, whose bodies are the same, require an exact entry in ExactModuleName;
 * m_errorList must be assigned before any of them is called.
 */
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.Infrastructure;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CommonCompactTestProject
{
    public partial class BlueJayUnitTest
    {
        /// <summary>
        /// Error table searched by the GetErrorHandling methods, and also the object they lock on,
        /// so lookups exclude each other and any other code that locks the same object.
        /// </summary>
        ErrorList m_errorList;

        [TestMethod]
        public void ChangeLabware()
        {
                     
            // Concrete deck info classes passed to Load together with the configuration path; the
            // labware load below uses the same classes plus LabwareDictionary.
            var enumTypes = new Type[]{typeof(PlateInfo)
                            ,typeof(StripTubeInfo)
                            ,typeof(TipBoxInfo)
                            ,typeof(TipWasteBinInfo)
                            ,typeof(ReservoirInfo)
                            ,typeof(TubeHolderInfo)};

            var configMan = new FileManager<Configuration>();
            
            //Loading Configuration and LabwareDictionary
            var config = configMan.Load(enumTypes, "Data/Configuration/Configuration.xml");

            var labwareMan = new FileManager<LabwareDictionary>();
            var labwareTypes = new Type[]{typeof(PlateInfo),typeof(LabwareDictionary)
                        ,typeof(StripTubeInfo)
                        ,typeof(TipBoxInfo)
                        ,typeof(TipWasteBinInfo)
                        ,typeof(ReservoirInfo)
                        ,typeof(TubeHolderInfo)};

            var labwareDict = labwareMan.Load(labwareTypes, "Data/Configuration/LabwareDictionary.xml");
            
            // Each ChangeLabware call gives a deck argument and a labware ID, and the test then
            // reads a fixed DeckInfo slot: 3 and 11 are checked at slot 2, 4 and 3 at slot 3, and
            // 15 and 9 at slot 13.
            config.ChangeLabware(3, labwareDict, 11);

            // The as cast yields null if slot 2 holds another type, so the next line then throws
            // and the test fails there rather than at Assert.Fail.
            var changedPlate = config.DeckInfo[2] as PlateInfo;
            if (changedPlate.Plate.LabwareID != 11)
                Assert.Fail();
            // A non-empty Wells collection is required as well as the new ID, so the test fails if
            // only the ID changed and no wells were filled in.
            if (changedPlate.Plate.Wells.Count == 0)
                Assert.Fail();

            config.ChangeLabware(4, labwareDict, 3);

            var changedStripTube = config.DeckInfo[3] as StripTubeInfo;
            if (changedStripTube.StripTube.LabwareID != 3)
                Assert.Fail();
            if (changedStripTube.StripTube.Tube.Count == 0)
                Assert.Fail();

            config.ChangeLabware(15, labwareDict, 9);

            // Same pattern for a tube holder: both the ID and a non-empty TubeWell collection are
            // required.
            var changedTubeHolderInfo =  config.DeckInfo[13] as TubeHolderInfo;
            if (changedTubeHolderInfo.TubeHolder.LabwareID != 9)
                Assert.Fail();
            if (changedTubeHolderInfo.TubeHolder.TubeWell.Count == 0)
                Assert.Fail();
        }


        [TestMethod]
        public void VerifyLabwareDictionary()
        {
            var enumTypes = new Type[]{typeof(PlateInfo)
                            ,typeof(StripTubeInfo)
                            ,typeof(TipBoxInfo)
                            ,typeof(TipWasteBinInfo)
                            ,typeof(ReservoirInfo)
                            ,typeof(TubeHolderInfo)};

            var configMan = new FileManager<Configuration>();

            //Loading Configuration and LabwareDictionary
            var config = configMan.Load(enumTypes, "Data/Configuration/Configuration.xml");

            var labwareMan = new FileManager<LabwareDictionary>();
            var labwareTypes = new Type[]{typeof(PlateInfo),typeof(LabwareDictionary)
                        ,typeof(StripTubeInfo)
                        ,typeof(TipBoxInfo)
                        ,typeof(TipWasteBinInfo)
                        ,typeof(ReservoirInfo)
                        ,typeof(TubeHolderInfo)};

            var labwareDict = labwareMan.Load(labwareTypes, "Data/Configuration/LabwareDictionary.xml");

            // Every deck entry whose type is one of the six checked classes must have its
            // LabwareID listed in LabwareInfo and a LabwareCompatible row for the same ID,
            // description and deck ID; entries of any other type pass unchecked.
            foreach (var deck in config.DeckInfo)
            {
               
                if(deck is PlateInfo)
                {
                    var labware = (PlateInfo)deck; 
                    var temp=labwareDict.LabwareInfo.FirstOrDefault(n => n.LabwareID == labware.Plate.LabwareID);
                    Assert.IsNotNull(temp);

                    // The compatibility row must match all three fields, so a correct ID paired
                    // with a different description or deck ID still fails.
                    var comTemp = labwareDict.LabwareCompatible.FirstOrDefault(n => n.LabwareID == labware.Plate.LabwareID && n.LabwareDescription == labware.Plate.Description && n.DeckID==deck.ID);
                    Assert.IsNotNull(comTemp);
                }

                if (deck is TipBoxInfo)
                {
                    var labware = (TipBoxInfo)deck;
                    var temp = labwareDict.LabwareInfo.FirstOrDefault(n => n.LabwareID == labware.TipBox.LabwareID);
                    Assert.IsNotNull(temp);

                    var comTemp = labwareDict.LabwareCompatible.FirstOrDefault(n => n.LabwareID == labware.TipBox.LabwareID && n.LabwareDescription == labware.TipBox.Description && n.DeckID == deck.ID);
                    Assert.IsNotNull(comTemp);
                }

                if (deck is ReservoirInfo)
                {
                    var labware = (ReservoirInfo)deck;
                    var temp = labwareDict.LabwareInfo.FirstOrDefault(n => n.LabwareID == labware.Reservoir.LabwareID);
                    Assert.IsNotNull(temp);

                    var comTemp = labwareDict.LabwareCompatible.FirstOrDefault(n => n.LabwareID == labware.Reservoir.LabwareID && n.LabwareDescription == labware.Reservoir.Description && n.DeckID == deck.ID );
                    Assert.IsNotNull(comTemp);
                }

                if (deck is StripTubeInfo)
                {
                    var labware = (StripTubeInfo)deck;
                    var temp = labwareDict.LabwareInfo.FirstOrDefault(n => n.LabwareID == labware.StripTube.LabwareID);
                    Assert.IsNotNull(temp);

                    var comTemp = labwareDict.LabwareCompatible.FirstOrDefault(n => n.LabwareID == labware.StripTube.LabwareID && n.LabwareDescription == labware.StripTube.Description && n.DeckID == deck.ID);
                    Assert.IsNotNull(comTemp);
                }

                if (deck is TipWasteBinInfo)
                {
                    var labware = (TipWasteBinInfo)deck;
                    var temp = labwareDict.LabwareInfo.FirstOrDefault(n => n.LabwareID == labware.TipWasteBin.LabwareID);
                    Assert.IsNotNull(temp);

                    var comTemp = labwareDict.LabwareCompatible.FirstOrDefault(n => n.LabwareID == labware.TipWasteBin.LabwareID && n.LabwareDescription == labware.TipWasteBin.Description && n.DeckID == deck.ID);
                    Assert.IsNotNull(comTemp);
                }

                if (deck is TubeHolderInfo)
                {
                    var labware = (TubeHolderInfo)deck;
                    var temp = labwareDict.LabwareInfo.FirstOrDefault(n => n.LabwareID == labware.TubeHolder.LabwareID);
                    Assert.IsNotNull(temp);

                    var comTemp = labwareDict.LabwareCompatible.FirstOrDefault(n => n.LabwareID == labware.TubeHolder.LabwareID && n.LabwareDescription == labware.TubeHolder.Description && n.DeckID == deck.ID);
                    Assert.IsNotNull(comTemp);
                }

            }
        }


        /// <summary>
        /// Collects one handling entry per set bit of errorIndex, in bit order, matching module
        /// names by substring, so a moduleName that is contained in a longer ModuleName also
        /// matches.
        /// </summary>
        public List<ErrorHandlingData> GetErrorHandling_Original(string moduleName, BitArray errorIndex)
        {
            List<ErrorHandlingData> list = new List<ErrorHandlingData>();
            // Returns an empty list, not null, when there is nothing to search or no bits were
            // given.
            if (m_errorList.ErrorDataList == null || m_errorList.ErrorDataList.Count == 0 || errorIndex == null)
                return list;

            lock (m_errorList)
            {
                // Bit position maps to firmware error code position + 1; for example, bits 0 and 4
                // set look up codes 1 and 5, and if both match, two entries are returned in that
                // order.
                for (int index = 0; index < errorIndex.Length; index++)
                {
                    if (errorIndex[index])
                    {
                        // The query is deferred and runs twice, in Count() and First(), both
                        // within this iteration, so the captured index still holds the current
                        // bit; only FIRMWARE_ERROR records count, and the first match in list
                        // order wins.
                        var enumerable = m_errorList.ErrorDataList.Where(error => error != null
                                                                                  && error.ErrorCode == (index + 1)
                                                                                  && error.ModuleName.Contains(moduleName)
                                                                                  && error.ErrorType == ErrorType.FIRMWARE_ERROR);
                        if (enumerable.Count() > 0)
                        {
                            var first = enumerable.First();
                            // OriginModuleName is written on the found entry to record the module
                            // that reported it.
                            first.OriginModuleName = moduleName;
                            list.Add(first);
                        }
                        else
                        {
                            // Byte count rounds the bit length up to whole bytes: 12 bits gives
                            // 11/8+1 = 2, 16 gives 15/8+1 = 2, and 17 gives 3.
                            byte[] bytes = new byte[(errorIndex.Length - 1) / 8 + 1];
                            errorIndex.CopyTo(bytes, 0);
                            // CopyTo puts bit 0 in the low bit of bytes[0], and reversing puts the
                            // highest byte first: with 16 bits and bits 0 and 9 set, the bytes go
                            // from 01,02 to 02,01, and the text ends in :02-01.
                            Array.Reverse(bytes);
                            // The text carries the whole bit set, not just this bit, so several
                            // unmatched bits in one call produce identical texts and each adds its
                            // own entry.
                            string error1 = string.Format("Received error from {0} :{1}", moduleName, BitConverter.ToString(bytes));
                            var handlingByText = ErrorLibrary.Instance.GetErrorHandlingByText(moduleName, error1);
                            // Only the first text match is used; with none, an undefined-error
                            // entry built from the same text is added.
                            if (handlingByText.Count > 0)
                            {
                                list.Add(handlingByText[0]);
                            }
                            else
                            {
                                list.Add(GetUnknownErrorHandlingData(moduleName, error1));
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Same loop as GetErrorHandling_Original, but a record matches only if one of its
        /// ExactModuleName values compares equal to moduleName under string.CompareTo, which uses
        /// the current culture.
        /// </summary>
        public List<ErrorHandlingData> GetErrorHandling_ExactModule(string moduleName, BitArray errorIndex)
        {
            List<ErrorHandlingData> list = new List<ErrorHandlingData>();
            if (m_errorList.ErrorDataList == null || m_errorList.ErrorDataList.Count == 0 || errorIndex == null)
                return list;

            lock (m_errorList)
            {
                for (int index = 0; index < errorIndex.Length; index++)
                {

                    if (errorIndex[index])
                    {
                        // Because && short-circuits, ExactModuleName is enumerated only for
                        // non-null records whose code matches, and for those it must not be null.
                        var enumerable = m_errorList.ErrorDataList.Where(error => error != null
                                                                                  && error.ErrorCode == (index + 1)
                                                                                  && error.ExactModuleName.Any(n => n.CompareTo(moduleName) == 0)
                                                                                  && error.ErrorType == ErrorType.FIRMWARE_ERROR);
                        if (enumerable.Count() > 0)
                        {
                            var first = enumerable.First();
                            first.OriginModuleName = moduleName;
                            list.Add(first);
                        }
                        else
                        {
                            byte[] bytes = new byte[(errorIndex.Length - 1) / 8 + 1];
                            errorIndex.CopyTo(bytes, 0);
                            Array.Reverse(bytes);
                            string error1 = string.Format("Received error from {0} :{1}", moduleName, BitConverter.ToString(bytes));
                            var handlingByText = ErrorLibrary.Instance.GetErrorHandlingByText(moduleName, error1);
                            if (handlingByText.Count > 0)
                            {
                                list.Add(handlingByText[0]);
                            }
                            else
                            {
                                list.Add(GetUnknownErrorHandlingData(moduleName, error1));
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Body is the same as GetErrorHandling_ExactModule step for step, so it returns the same
        /// entries for the same inputs and error table.
        /// </summary>
        public List<ErrorHandlingData> GetErrorHandling_Linq(string moduleName, BitArray errorIndex)
        {
            List<ErrorHandlingData> list = new List<ErrorHandlingData>();
            if (m_errorList.ErrorDataList == null || m_errorList.ErrorDataList.Count == 0 || errorIndex == null)
                return list;

            lock (m_errorList)
            {
                for (int index = 0; index < errorIndex.Length; index++)
                {

                    if (errorIndex[index])
                    {
                        var enumerable = m_errorList.ErrorDataList.Where(error => error != null
                                                                                  && error.ErrorCode == (index + 1)
                                                                                  && error.ExactModuleName.Any(n => n.CompareTo(moduleName) == 0)
                                                                                  && error.ErrorType == ErrorType.FIRMWARE_ERROR);
                        if (enumerable.Count() > 0)
                        {
                            var first = enumerable.First();
                            first.OriginModuleName = moduleName;
                            list.Add(first);
                        }
                        else
                        {
                            // For an 8-bit array the byte count is 7/8+1 = 1, so reversing has no
                            // effect and the text ends in one hex pair, such as :05 when bits 0
                            // and 2 are set.
                            byte[] bytes = new byte[(errorIndex.Length - 1) / 8 + 1];
                            errorIndex.CopyTo(bytes, 0);
                            Array.Reverse(bytes);
                            string error1 = string.Format("Received error from {0} :{1}", moduleName, BitConverter.ToString(bytes));
                            var handlingByText = ErrorLibrary.Instance.GetErrorHandlingByText(moduleName, error1);
                            if (handlingByText.Count > 0)
                            {
                                list.Add(handlingByText[0]);
                            }
                            else
                            {
                                list.Add(GetUnknownErrorHandlingData(moduleName, error1));
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Builds the fallback entry for a bit that no lookup resolved, carrying the formatted
        /// error text; ErrorCode 0 can never equal an index + 1 searched above, and
        /// IsUndefinedError marks the entry as not coming from the table.
        /// </summary>
        public ErrorHandlingData GetUnknownErrorHandlingData(string moduleName, string errorText)
        {
            ErrorHandlingData errorHandlingData = new ErrorHandlingData();
            errorHandlingData.ActionLevel = ErrorActionLevel.None;
            errorHandlingData.ActionType = ErrorAction.NotApplicable;
            errorHandlingData.ErrorCode = 0;
            errorHandlingData.IsUndefinedError = true;
            errorHandlingData.ModuleName = moduleName;
            // ModuleName and OriginModuleName are both set to the reporting module, matching the
            // OriginModuleName assignment done on table hits.
            errorHandlingData.OriginModuleName = moduleName;
            errorHandlingData.ErrorText = errorText;
            // Unknown errors are reported as warnings, not FIRMWARE_ERROR, so they are never picked up
            // by the FIRMWARE_ERROR filter used in the lookups above.
            errorHandlingData.ErrorType = ErrorType.FIRMWARE_WARNING;
            return errorHandlingData;
        }
    }
}
