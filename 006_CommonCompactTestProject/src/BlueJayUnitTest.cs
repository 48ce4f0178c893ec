/*
 * Checks that a hand-built Configuration object is written to XML exactly as a stored reference
 * file says it should be. The single test fills a Configuration with a version string, six deck
 * entries and three file-version records. It passes the object to FileManager<Configuration>.Write
 * together with the concrete deck types, and it names a relative output path. It then reads that
 * file back as text and deletes it. Last, it compares the text with an XML document embedded in
 * the test assembly. Every literal set below therefore has a matching fragment in the embedded
 * file, and the two must be changed together.
 */
namespace CommonCompactTestProject
{
    using Agilent.Common.Compact.IO;
    using Agilent.Exquisitor.Compact.BlueJay;
    using Agilent.Exquisitor.Compact.Infrastructure;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using Location = Agilent.Exquisitor.Compact.Infrastructure.Location;
    using File = Agilent.Exquisitor.Compact.BlueJay.File;

    [TestClass]
    public partial class BlueJayUnitTest
    {
        /// <summary>
        /// The test runs in three stages that depend on each other: build the object graph, write
        /// it to "Configuration.xml" in the current working directory, then read that file and
        /// compare it with the embedded reference. The comparison is on the full text, so it
        /// detects any change in what is written. That includes changes to field values, to the
        /// order of entries, or to how the serializer formats them. When a literal in this method
        /// is changed on purpose, the embedded Configuration.xml must be regenerated or edited to
        /// match.
        /// </summary>
        [TestMethod]
        public void WriteConfigurationFileTest()
        {
            #region Generate Configuration Data
            /**********************************************************
            * Configuration Object
            ***********************************************************/
            Configuration config = new Configuration();
            // This string is written to the output and compared character for character with the
            // reference. It is never parsed here, so its dotted form matters only because the
            // embedded XML holds the same text.
            config.Version = "1.0.1511.0601";

            /**********************************************************
            * Deck
            ***********************************************************/
            config.DeckInfo = new List<Deck>();

            /**********************************************************
            * Deck Location 1: Reagent Plate
            ***********************************************************/
            #region Deck Location 1: Reagent Plate
            #region Plate Objects
            // Setting Plates
            PlateInfo plateInfoItem1 = new PlateInfo()
            {
                ID = 1,
                Plate = new Plate()
                {
                    Name = "ReagentPlate",
                    Description = "Optional - Describe your plate here",
                    WellColNo = 12,
                    WellRowNo = 8,
                    WellDiameter = 2f,
                    WellDepth = 2f,
                    TeachingColOffset = 0,
                    TeachingRowOffset = 0,
                    ColOffset = 2,
                    RowOffset = 2,
                    Barcode = Location.None,
                    PadHeight = 10,
                    Wells = new List<PlateWell>
                    {
                        new PlateWell
                        {
                            // The plate declares a WellColNo of 12 and a WellRowNo of 8, but only
                            // 16 PlateWell entries are listed, covering columns 1 and 2. Column 1,
                            // rows A to H, is Empty with Liquid "N/A" and Volume 0. Column 2
                            // splits into rows A to D holding "BSA" at 0.8 and rows E to H holding
                            // "REGreen" at 4. Wells are identified by a Row letter plus a Column
                            // number, so each of the 16 entries has a distinct (Row, Column) pair.
                            // Entries are listed column by column, and that listing order is the
                            // order the reference XML expects.
                            Row = "A",
                            Column = 1,
                            State = WellState.Empty,
                            Liquid = "N/A",
                            Volume = 0f
                        },
                        new PlateWell
                        {
                            Row = "B",
                            Column = 1,
                            State = WellState.Empty,
                            Liquid = "N/A",
                            Volume = 0f
                        },
                        new PlateWell
                        {
                            Row = "C",
                            Column = 1,
                            State = WellState.Empty,
                            Liquid = "N/A",
                            Volume = 0f
                        },
                        new PlateWell
                        {
                            Row = "D",
                            Column = 1,
                            State = WellState.Empty,
                            Liquid = "N/A",
                            Volume = 0f
                        },
                        new PlateWell
                        {
                            Row = "E",
                            Column = 1,
                            State = WellState.Empty,
                            Liquid = "N/A",
                            Volume = 0f
                        },
                        new PlateWell
                        {
                            Row = "F",
                            Column = 1,
                            State = WellState.Empty,
                            Liquid = "N/A",
                            Volume = 0f
                        },
                        new PlateWell
                        {
                            Row = "G",
                            Column = 1,
                            State = WellState.Empty,
                            Liquid = "N/A",
                            Volume = 0f
                        },
                        new PlateWell
                        {
                            Row = "H",
                            Column = 1,
                            State = WellState.Empty,
                            Liquid = "N/A",
                            Volume = 0f
                        },
                        new PlateWell
                        {
                            Row = "A",
                            Column = 2,
                            State = WellState.Filled,
                            Liquid = "BSA",
                            Volume = 0.8f
                        },
                        new PlateWell
                        {
                            Row = "B",
                            Column = 2,
                            State = WellState.Filled,
                            Liquid = "BSA",
                            Volume = 0.8f
                        },
                        new PlateWell
                        {
                            Row = "C",
                            Column = 2,
                            State = WellState.Filled,
                            Liquid = "BSA",
                            Volume = 0.8f
                        },
                        new PlateWell
                        {
                            Row = "D",
                            Column = 2,
                            State = WellState.Filled,
                            Liquid = "BSA",
                            Volume = 0.8f
                        },
                        new PlateWell
                        {
                            Row = "E",
                            Column = 2,
                            State = WellState.Filled,
                            Liquid = "REGreen",
                            Volume = 4f
                        },
                        new PlateWell
                        {
                            Row = "F",
                            Column = 2,
                            State = WellState.Filled,
                            Liquid = "REGreen",
                            Volume = 4f
                        },
                        new PlateWell
                        {
                            Row = "G",
                            Column = 2,
                            State = WellState.Filled,
                            Liquid = "REGreen",
                            Volume = 4f
                        },
                        new PlateWell
                        {
                            Row = "H",
                            Column = 2,
                            State = WellState.Filled,
                            Liquid = "REGreen",
                            Volume = 4f
                        }
                    }
                }
            };
            #endregion

            // Add Reagent Plate to Deck
            config.DeckInfo.Add(plateInfoItem1);
            #endregion

            /**********************************************************
            * Deck Location 2: StripTube
            ***********************************************************/
            #region Deck Location 2: StripTube
            #region StripTube Objects
            // Setting StripTube
            StripTubeInfo stripTubeInfoItem = new StripTubeInfo()
            {
                ID = 2,
                StripTube = new StripTube()
                {
                    Name = "StripTube",
                    Description = "Optional - Describe your plate here",
                    WellColNo = 12,
                    WellRowNo = 8,
                    WellDiameter = 2f,
                    WellDepth = 2f,
                    TeachingColOffset = 0,
                    TeachingRowOffset = 0,
                    ColOffset = 2,
                    RowOffset = 2,
                    Barcode = Location.None,
                    PadHeight = 10,
                    Tube = new List<Tube>
                    {
                        new Tube
                        {
                            // The strip tube lists nine Tube entries, Tube1 through Tube9. Only
                            // Tube1 and Tube2 get a Wells list. Tube3 to Tube9 set just Name and
                            // Description and leave Wells at whatever the Tube type gives by
                            // default. Whatever the writer emits for those seven unset lists must
                            // also appear in the reference file. The strip tube's own grid fields
                            // (12 by 8, offsets 2 and 2, pad height 10) are the same values used
                            // for the reagent plates.
                            Name = "Tube1",
                            Description = "Optional - Describe your tube here",
                            Wells = new List<PlateWell>
                            {
                                new PlateWell
                                {
                                    // Each tube reuses PlateWell for its wells. Tube1 holds column
                                    // 1, rows A to H: eight wells, all Filled with "HaloPlexProbe"
                                    // at Volume 5. The row letters restart at A inside each tube,
                                    // so the Column number is what tells Tube1's wells from
                                    // Tube2's.
                                    Row = "A",
                                    Column = 1,
                                    State = WellState.Filled,
                                    Liquid = "HaloPlexProbe",
                                    Volume = 5f
                                },
                                new PlateWell
                                {
                                    Row = "B",
                                    Column = 1,
                                    State = WellState.Filled,
                                    Liquid = "HaloPlexProbe",
                                    Volume = 5f
                                },
                                new PlateWell
                                {
                                    Row = "C",
                                    Column = 1,
                                    State = WellState.Filled,
                                    Liquid = "HaloPlexProbe",
                                    Volume = 5f
                                },
                                new PlateWell
                                {
                                    Row = "D",
                                    Column = 1,
                                    State = WellState.Filled,
                                    Liquid = "HaloPlexProbe",
                                    Volume = 5f
                                },
                                new PlateWell
                                {
                                    Row = "E",
                                    Column = 1,
                                    State = WellState.Filled,
                                    Liquid = "HaloPlexProbe",
                                    Volume = 5f
                                },
                                new PlateWell
                                {
                                    Row = "F",
                                    Column = 1,
                                    State = WellState.Filled,
                                    Liquid = "HaloPlexProbe",
                                    Volume = 5f
                                },
                                new PlateWell
                                {
                                    Row = "G",
                                    Column = 1,
                                    State = WellState.Filled,
                                    Liquid = "HaloPlexProbe",
                                    Volume = 5f
                                },
                                new PlateWell
                                {
                                    Row = "H",
                                    Column = 1,
                                    State = WellState.Filled,
                                    Liquid = "HaloPlexProbe",
                                    Volume = 5f
                                },
                            }
                        },
                        new Tube
                        {
                            Name = "Tube2",
                            Description = "Optional - Describe your tube here",
                            Wells = new List<PlateWell>
                            {
                                new PlateWell
                                {
                                    // Tube2 covers column 2, rows A to H. All eight wells are
                                    // Empty with Liquid "N/A" and Volume 0, the same empty-well
                                    // pattern used in column 1 of the first reagent plate.
                                    Row = "A",
                                    Column = 2,
                                    State = WellState.Empty,
                                    Liquid = "N/A",
                                    Volume = 0f
                                },
                                new PlateWell
                                {
                                    Row = "B",
                                    Column = 2,
                                    State = WellState.Empty,
                                    Liquid = "N/A",
                                    Volume = 0f
                                },
                                new PlateWell
                                {
                                    Row = "C",
                                    Column = 2,
                                    State = WellState.Empty,
                                    Liquid = "N/A",
                                    Volume = 0f
                                },
                                new PlateWell
                                {
                                    Row = "D",
                                    Column = 2,
                                    State = WellState.Empty,
                                    Liquid = "N/A",
                                    Volume = 0f
                                },
                                new PlateWell
                                {
                                    Row = "E",
                                    Column = 2,
                                    State = WellState.Empty,
                                    Liquid = "N/A",
                                    Volume = 0f
                                },
                                new PlateWell
                                {
                                    Row = "F",
                                    Column = 2,
                                    State = WellState.Empty,
                                    Liquid = "N/A",
                                    Volume = 0f
                                },
                                new PlateWell
                                {
                                    Row = "G",
                                    Column = 2,
                                    State = WellState.Empty,
                                    Liquid = "N/A",
                                    Volume = 0f
                                },
                                new PlateWell
                                {
                                    Row = "H",
                                    Column = 2,
                                    State = WellState.Empty,
                                    Liquid = "N/A",
                                    Volume = 0f
                                },
                            }
                        },
                        new Tube
                        {
                            Name = "Tube3",
                            Description = "Optional - Describe your tube here"
                        },
                        new Tube
                        {
                            Name = "Tube4",
                            Description = "Optional - Describe your tube here"
                        },
                        new Tube
                        {
                            Name = "Tube5",
                            Description = "Optional - Describe your tube here"
                        },
                        new Tube
                        {
                            Name = "Tube6",
                            Description = "Optional - Describe your tube here"
                        },
                        new Tube
                        {
                            Name = "Tube7",
                            Description = "Optional - Describe your tube here"
                        },
                        new Tube
                        {
                            Name = "Tube8",
                            Description = "Optional - Describe your tube here"
                        },
                        new Tube
                        {
                            Name = "Tube9",
                            Description = "Optional - Describe your tube here"
                        },
                    }
                }
            };
            #endregion

            // Add StripTube to Deck
            config.DeckInfo.Add(stripTubeInfoItem);
            #endregion

            /**********************************************************
            * Deck Location 3: Reagent Plate 2
            ***********************************************************/
            #region Deck Location 3: Reagent Plate 2
            #region Plate Objects
            // Setting Plates
            plateInfoItem1 = new PlateInfo()
            {
                ID = 3,
                Plate = new Plate()
                {
                    Name = "ReagentPlate",
                    Description = "Optional - Describe your plate here",
                    WellColNo = 12,
                    WellRowNo = 8,
                    WellDiameter = 2f,
                    WellDepth = 2f,
                    TeachingColOffset = 0,
                    TeachingRowOffset = 0,
                    ColOffset = 2,
                    RowOffset = 2,
                    Barcode = Location.None,
                    PadHeight = 10
                }
            };
            #endregion

            // Add Reagent Plate to Deck
            config.DeckInfo.Add(plateInfoItem1);
            #endregion

            /**********************************************************
            * Deck Location 4: TipBox 1
            ***********************************************************/
            #region Deck Location 4: TipBox 1
            #region TipBox Objects
            // Setting TipBox
            TipBoxInfo tipBoxInfo1 = new TipBoxInfo()
            {
                ID = 4,
                TipBox = new TipBox()
                {
                    Name = "TipBox1",
                    Description = "Optional - Describe your tip box here",
                    WellColNo = 12,
                    WellRowNo = 8,
                    WellDiameter = 2f,
                    WellDepth = 2f,
                    TeachingColOffset = 0,
                    TeachingRowOffset = 0,
                    ColOffset = 2,
                    RowOffset = 2,
                    Barcode = Location.None,
                    PadHeight = 10,
                    TipCapacity = 100,
                    TipLength = 20,
                    TipBoxWells = new List<TipBoxWell>
                    {
                        new TipBoxWell
                        {
                            // TipBoxWell carries only Row, Column and State, with no Liquid or
                            // Volume. The tip box lists 16 wells in the same layout as the first
                            // reagent plate: column 1, rows A to H, Empty, then column 2, rows A
                            // to H, Filled. TipCapacity 100 and TipLength 20 are extra fields set
                            // on the box itself, not on its wells. Like every other literal here,
                            // they appear verbatim in the compared XML.
                            Row = "A",
                            Column = 1,
                            State = WellState.Empty
                        },
                        new TipBoxWell
                        {
                            Row = "B",
                            Column = 1,
                            State = WellState.Empty
                        },
                        new TipBoxWell
                        {
                            Row = "C",
                            Column = 1,
                            State = WellState.Empty
                        },
                        new TipBoxWell
                        {
                            Row = "D",
                            Column = 1,
                            State = WellState.Empty
                        },
                        new TipBoxWell
                        {
                            Row = "E",
                            Column = 1,
                            State = WellState.Empty
                        },
                        new TipBoxWell
                        {
                            Row = "F",
                            Column = 1,
                            State = WellState.Empty
                        },
                        new TipBoxWell
                        {
                            Row = "G",
                            Column = 1,
                            State = WellState.Empty
                        },
                        new TipBoxWell
                        {
                            Row = "H",
                            Column = 1,
                            State = WellState.Empty
                        },
                        new TipBoxWell
                        {
                            Row = "A",
                            Column = 2,
                            State = WellState.Filled
                        },
                        new TipBoxWell
                        {
                            Row = "B",
                            Column = 2,
                            State = WellState.Filled
                        },
                        new TipBoxWell
                        {
                            Row = "C",
                            Column = 2,
                            State = WellState.Filled
                        },
                        new TipBoxWell
                        {
                            Row = "D",
                            Column = 2,
                            State = WellState.Filled
                        },
                        new TipBoxWell
                        {
                            Row = "E",
                            Column = 2,
                            State = WellState.Filled
                        },
                        new TipBoxWell
                        {
                            Row = "F",
                            Column = 2,
                            State = WellState.Filled
                        },
                        new TipBoxWell
                        {
                            Row = "G",
                            Column = 2,
                            State = WellState.Filled
                        },
                        new TipBoxWell
                        {
                            Row = "H",
                            Column = 2,
                            State = WellState.Filled
                        }
                    }
                }
            };
            #endregion

            // Add TipBox to Deck
            config.DeckInfo.Add(tipBoxInfo1);
            #endregion

            /**********************************************************
            * Deck Location 5: TipWasteBin
            ***********************************************************/
            #region Deck Location 5: TipWasteBin
            #region TipWasteBin Objects
            // Setting TipWasteBin
            TipWasteBinInfo tipWasteBinInfoItem = new TipWasteBinInfo()
            {
                ID = 5,
                TipWasteBin = new Bin()
                {
                    Name = "TipsWasteBin ",
                    Description = "Optional - Describe your tip waste bin here.",
                    BinDepth = 2f,
                    Width = 20f,
                    Length = 20f,
                    PadHeight = 10
                }
            };
            #endregion

            // Add TipWasteBin to Deck
            config.DeckInfo.Add(tipWasteBinInfoItem);
            #endregion

            /**********************************************************
            * Deck Location 6: Reservoir
            ***********************************************************/
            #region Deck Location 6: Reservoir
            #region Reservoir Objects
            // Setting Reservoir
            ReservoirInfo reservoirInfoItem = new ReservoirInfo()
            {
                ID = 6,
                Reservoir = new Reservoir()
                {
                    Name = "BulkReservoir",
                    Description = "Optional - Describe your reservoir here.",
                    BinDepth = 2f,
                    Width = 20f,
                    Length = 20f,
                    PadHeight = 10,
                    State = WellState.Filled,
                    Liquid = "Ethanol",
                    Volume = 200
                }
            };
            #endregion

            // Add reservoir to Deck
            config.DeckInfo.Add(reservoirInfoItem);
            #endregion

            // Other File Info
            config.FileInfo = new List<File>()
            {
                new File() { Item = "LiquidProfile", Version = "1.0"},
                new File() { Item = "InstrumentSoftware", Version = "1.0"},
                new File() { Item = "InstrumentHardware", Version = "1.0"}
            };
            #endregion

            // Serializing configuration data
            FileManager<Configuration> fObj = new FileManager<Configuration>();
            // By this point DeckInfo holds six entries in the order they were added, with IDs 1 to
            // 6: plate, strip tube, plate, tip box, bin, reservoir. Reassigning plateInfoItem1 for
            // location 3 did not replace entry 1, because Add had already stored a reference to
            // the first PlateInfo object. The Type array names the five concrete classes that were
            // put into the List<Deck>. Each of them is assignable to Deck, or the Add calls would
            // not compile. The file name is relative, so the output goes to the process's current
            // working directory. The ReadAllText call that follows depends on Write having
            // finished creating that file.
            fObj.Write(config, new Type[]
                {
                    typeof(PlateInfo),
                    typeof(StripTubeInfo),
                    typeof(TipWasteBinInfo),
                    typeof(ReservoirInfo),
                    typeof(TipBoxInfo)
                },
                "Configuration.xml");

            // Read the configuration xml file
            string actual = System.IO.File.ReadAllText("Configuration.xml");
            // The file is removed right after its text is captured and before the assertion, so a
            // failed comparison still leaves no output behind. This step is skipped only if Write
            // or ReadAllText throws first, since nothing here wraps them in a try/finally.
            System.IO.File.Delete("Configuration.xml");

            // Read the result xml file
            Assembly assem = Assembly.GetExecutingAssembly();
            // Embedded resources are looked up by a manifest name. In the usual pattern that name
            // is the root namespace, then the folder path with dots, then the file name. Here that
            // means a Configuration.xml under a Data folder, included as an embedded resource. If
            // no resource has exactly this name, GetManifestResourceStream returns null instead of
            // throwing.
            string fileName = "CommonCompactTestProject.Data.Configuration.xml";
            // The variable is declared outside the using blocks so that the text read inside them
            // is still available for the assertion after both the reader and the stream are
            // disposed.
            string expected;
            // When the resource name does not match, the stream here is null. The StreamReader
            // constructor then throws ArgumentNullException, so the test errors out before it
            // reaches the assertion rather than failing on it.
            using (Stream stream = assem.GetManifestResourceStream(fileName))
            {
                // With no encoding given, StreamReader starts as UTF-8 and detects a byte order
                // mark. File.ReadAllText does the same, so a leading BOM in either the written
                // file or the embedded one is stripped on both sides and does not by itself cause
                // a mismatch. Disposing the reader also closes the underlying stream, and the
                // outer using then disposes it again without harm.
                using (StreamReader sr = new StreamReader(stream))
                {
                    // The whole resource is read into one string, with its line endings and
                    // trailing whitespace kept exactly as stored in the embedded file.
                    expected = sr.ReadToEnd();
                }
            }

            // Assert.AreEqual on two strings compares them in full, ordinally. A difference in
            // element order, indentation, line endings, number formatting or a single character of
            // any literal above fails the test. For example, a reference file saved with LF line
            // endings will not match output written with CRLF, even though the XML content is
            // otherwise the same. The expected value comes first, so the failure message reports
            // the reference text as expected and the freshly written text as actual.
            Assert.AreEqual(expected, actual);
        }
    }
}
