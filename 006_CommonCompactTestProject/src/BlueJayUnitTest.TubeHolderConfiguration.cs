/*
 * Builds one in-memory Configuration holding seven deck entries of six kinds plus three
 * file/version records, and writes it to disk through FileManager<Configuration>. It then reads
 * the written text back and compares it, as one exact string, with an XML file embedded in the
 * test assembly. The deck entries mix wells that are listed, left as empty lists, or never
 * assigned, so the comparison covers all three shapes. Any change to a value, name, list order or
 * well entry here changes the written text, so the embedded Configuration.xml must be updated to
 * match or the test fails.
 */
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.Infrastructure;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace CommonCompactTestProject
{
    public partial class BlueJayUnitTest
    {
        /// <summary>
        /// Passes only if the serialized text equals the embedded resource character for character;
        /// there is no structural XML comparison, so whitespace and attribute order count too.
        /// </summary>
        [TestMethod]
        public void WriteTubeHolderConfigurationFileTest()
        {

            //Configuration Information
            Configuration configuration = new Configuration();
            // Stored as an opaque string and written verbatim; it is not parsed here.
            configuration.Version = "1.0.1511.0601";
            // DeckInfo must be created before the Add calls below, since Configuration is
            // constructed with no list assigned here.
            configuration.DeckInfo = new List<Deck>();

            // The local is typed as the base Deck and reassigned for each entry; each Add stores
            // the current object, so later reassignment does not alter entries already added.
            Deck deck = new PlateInfo()
            {
                ID = 1,
                Plate = new Agilent.Exquisitor.Compact.BlueJay.Plate
                {
                    Name = "ReagentPlate",
                    Description = "Optional - Describe your plate here",
                    WellColNo = 12,
                    WellRowNo = 8,
                    WellDiameter = 2,
                    WellDepth = 2,
                    TeachingColOffset = 0,
                    TeachingRowOffset = 0,
                    ColOffset = 2,
                    RowOffset = 2,
                    Barcode = Location.Left,
                    PadHeight = 10,
                    Wells = new List<PlateWell> { 
                        new PlateWell {Row = "A",Column =1,State = WellState.Empty, Liquid ="N/A", Volume =0},
                        new PlateWell {Row = "B",Column =1,State = WellState.Empty, Liquid ="N/A", Volume =0},
                        new PlateWell {Row = "C",Column =1,State = WellState.Empty, Liquid ="N/A", Volume =0},
                        new PlateWell {Row = "D",Column =1,State = WellState.Empty, Liquid ="N/A", Volume =0},
                        new PlateWell {Row = "E",Column =1,State = WellState.Empty, Liquid ="N/A", Volume =0},
                        new PlateWell {Row = "F",Column =1,State = WellState.Empty, Liquid ="N/A", Volume =0},
                        new PlateWell {Row = "G",Column =1,State = WellState.Empty, Liquid ="N/A", Volume =0},
                        new PlateWell {Row = "H",Column =1,State = WellState.Empty, Liquid ="N/A", Volume =0},
                        new PlateWell {Row = "A",Column =2,State = WellState.Occupied, Liquid ="BSA", Volume =0.8f},
                        new PlateWell {Row = "B",Column =2,State = WellState.Occupied, Liquid ="BSA", Volume =0.8f},
                        new PlateWell {Row = "C",Column =2,State = WellState.Occupied, Liquid ="BSA", Volume =0.8f},
                        new PlateWell {Row = "D",Column =2,State = WellState.Occupied, Liquid ="BSA", Volume =0.8f},
                        new PlateWell {Row = "E",Column =2,State = WellState.Occupied, Liquid ="REGreen", Volume =4},
                        new PlateWell {Row = "F",Column =2,State = WellState.Occupied, Liquid ="REGreen", Volume =4},
                        new PlateWell {Row = "G",Column =2,State = WellState.Occupied, Liquid ="REGreen", Volume =4},
                        new PlateWell {Row = "H",Column =2,State = WellState.Occupied, Liquid ="REGreen", Volume =4}},

                }
            };
            // IDs run 1 to 7 in the order entries are added; the expected file reflects this
            // order, so inserting or reordering entries means regenerating it.
            configuration.DeckInfo.Add(deck);

            // The strip tube has nine tubes, but only Tube1 and Tube2 get Wells lists, with 8
            // wells each in columns 1 and 2. Tube3 to Tube9 leave Wells unset, which puts tubes
            // with and without wells in the same output.
            deck = new StripTubeInfo()
            {
                ID = 2,
                StripTube = new StripTube
                {
                    Name = "StripTube",
                    Description = "Optional - Describe your plate here",
                    WellColNo = 12,
                    WellRowNo = 8,
                    WellDiameter = 2,
                    WellDepth = 2,
                    TeachingColOffset = 0,
                    TeachingRowOffset = 0,
                    ColOffset = 2,
                    RowOffset = 2,
                    Barcode = Location.Left,
                    PadHeight = 10,
                    Tube = new List<Tube>
                    {
                        new Tube{Name ="Tube1", Description = "Optional - Describe your tube here", 
                            Wells = new List<PlateWell>
                            {
                                new PlateWell {Row = "A",Column =1,State = WellState.Occupied, Liquid ="HaloPlexProbe", Volume = 5 },
                                new PlateWell {Row = "B",Column =1,State = WellState.Occupied, Liquid ="HaloPlexProbe", Volume = 5},
                                new PlateWell {Row = "C",Column =1,State = WellState.Occupied, Liquid ="HaloPlexProbe", Volume = 5},
                                new PlateWell {Row = "D",Column =1,State = WellState.Occupied, Liquid ="HaloPlexProbe", Volume = 5},
                                new PlateWell {Row = "E",Column =1,State = WellState.Occupied, Liquid ="HaloPlexProbe", Volume = 5},
                                new PlateWell {Row = "F",Column =1,State = WellState.Occupied, Liquid ="HaloPlexProbe", Volume = 5},
                                new PlateWell {Row = "G",Column =1,State = WellState.Occupied, Liquid ="HaloPlexProbe", Volume = 5},
                                new PlateWell {Row = "H",Column =1,State = WellState.Occupied, Liquid ="HaloPlexProbe", Volume = 5}
                            }
                        },
                        new Tube{Name ="Tube2", Description = "Optional - Describe your tube here",
                            Wells = new List<PlateWell>
                            {
                                new PlateWell {Row = "A",Column =2,State = WellState.Empty, Liquid ="N/A", Volume =0},
                                new PlateWell {Row = "B",Column =2,State = WellState.Empty, Liquid ="N/A", Volume =0},
                                new PlateWell {Row = "C",Column =2,State = WellState.Empty, Liquid ="N/A", Volume =0},
                                new PlateWell {Row = "D",Column =2,State = WellState.Empty, Liquid ="N/A", Volume =0},
                                new PlateWell {Row = "E",Column =2,State = WellState.Empty, Liquid ="N/A", Volume =0},
                                new PlateWell {Row = "F",Column =2,State = WellState.Empty, Liquid ="N/A", Volume =0},
                                new PlateWell {Row = "G",Column =2,State = WellState.Empty, Liquid ="N/A", Volume =0},
                                new PlateWell {Row = "H",Column =2,State = WellState.Empty, Liquid ="N/A", Volume =0}
                            }
                        },
                        new Tube{Name ="Tube3", Description = "Optional - Describe your tube here"},
                        new Tube{Name ="Tube4", Description = "Optional - Describe your tube here"},
                        new Tube{Name ="Tube5", Description = "Optional - Describe your tube here"},
                        new Tube{Name ="Tube6", Description = "Optional - Describe your tube here"},
                        new Tube{Name ="Tube7", Description = "Optional - Describe your tube here"},
                        new Tube{Name ="Tube8", Description = "Optional - Describe your tube here"},
                        new Tube{Name ="Tube9", Description = "Optional - Describe your tube here"}
                    }
                },
            };
            // Second entry, ID 2; it appears after the first plate in DeckInfo and so in the
            // written file.
            configuration.DeckInfo.Add(deck);

            // Same plate settings as ID 1, except Wells is never assigned, so this entry is a
            // plate with no well list at all, unlike ID 1's 16 listed wells on a 12 by 8 = 96
            // position grid.
            deck = new PlateInfo()
            {
                ID = 3,
                Plate = new Agilent.Exquisitor.Compact.BlueJay.Plate
                {
                    Name = "ReagentPlate",
                    Description = "Optional - Describe your plate here",
                    WellColNo = 12,
                    WellRowNo = 8,
                    WellDiameter = 2,
                    WellDepth = 2,
                    TeachingColOffset = 0,
                    TeachingRowOffset = 0,
                    ColOffset = 2,
                    RowOffset = 2,
                    Barcode = Location.Left,
                    PadHeight = 10
                }
            };
            // Third entry; the expected file must contain two plate entries with the same Name,
            // told apart only by ID.
            configuration.DeckInfo.Add(deck);

            // Tip wells use TipBoxWell, which has only Row, Column and State, without the Liquid
            // and Volume that PlateWell carries. As in plate ID 1, column 1 rows A to H are Empty
            // and column 2 rows A to H are Occupied, 16 of 96 positions.
            deck = new TipBoxInfo()
            {
                ID = 4,
                TipBox = new TipBox
                {
                    Name = "TipBox1",
                    Description = "Optional - Describe your tip box here",
                    WellColNo = 12,
                    WellRowNo = 8,
                    WellDiameter = 2,
                    WellDepth = 2,
                    TeachingColOffset = 0,
                    TeachingRowOffset = 0,
                    ColOffset = 2,
                    RowOffset = 2,
                    Barcode = Location.Left,
                    PadHeight = 10,
                    TipCapacity = 100,
                    TipLength = 20,
                    TipBoxWells = new List<TipBoxWell>
                    {
                        new TipBoxWell{Row ="A" ,Column =1,State =WellState.Empty},
                        new TipBoxWell{Row ="B" ,Column =1,State =WellState.Empty},
                        new TipBoxWell{Row ="C" ,Column =1,State =WellState.Empty},
                        new TipBoxWell{Row ="D" ,Column =1,State =WellState.Empty},
                        new TipBoxWell{Row ="E" ,Column =1,State =WellState.Empty},
                        new TipBoxWell{Row ="F" ,Column =1,State =WellState.Empty},
                        new TipBoxWell{Row ="G" ,Column =1,State =WellState.Empty},
                        new TipBoxWell{Row ="H" ,Column =1,State =WellState.Empty},
                        new TipBoxWell{Row ="A" ,Column =2,State =WellState.Occupied},
                        new TipBoxWell{Row ="B" ,Column =2,State =WellState.Occupied},
                        new TipBoxWell{Row ="C" ,Column =2,State =WellState.Occupied},
                        new TipBoxWell{Row ="D" ,Column =2,State =WellState.Occupied},
                        new TipBoxWell{Row ="E" ,Column =2,State =WellState.Occupied},
                        new TipBoxWell{Row ="F" ,Column =2,State =WellState.Occupied},
                        new TipBoxWell{Row ="G" ,Column =2,State =WellState.Occupied},
                        new TipBoxWell{Row ="H" ,Column =2,State =WellState.Occupied}
                    }
                },
            };
            // Fourth entry in the list, though it carries ID 4 after the second plate.
            configuration.DeckInfo.Add(deck);

            // Bin has no well grid: just BinDepth, Width, Length and PadHeight. The Name string,
            // trailing space included, is written as given and must appear the same way in the
            // expected file.
            deck = new TipWasteBinInfo()
            {
                ID = 5,
                TipWasteBin = new Bin
                {
                    Name = "TipsWasteBin ",
                    Description = "Optional - Describe your tip waste bin here.",
                    BinDepth = 2,
                    Width = 20,
                    Length = 20,
                    PadHeight = 10
                }
            };
            configuration.DeckInfo.Add(deck);

            // The reservoir holds its State, Liquid and Volume directly on the object rather than
            // in a well list.
            deck = new ReservoirInfo()
            {
                ID = 6,
                Reservoir = new Reservoir
                {
                    Name = "BulkReservoir",
                    Description = "Optional - Describe your reservoir here.",
                    BinDepth = 2,
                    Width = 20,
                    Length = 20,
                    PadHeight = 10,
                    State = WellState.Occupied,
                    Liquid = "Ethanol",
                    Volume = 200
                }
            };
            configuration.DeckInfo.Add(deck);

            // A 3 column by 2 row holder, so 6 positions, with fractional ColOffset and
            // WellDiameter set as float literals. It sets TeachingZOffset and BarcodeX/Y/Z, which
            // the other containers here do not use.
            deck = new TubeHolderInfo()
            {
                ID = 7,
                TubeHolder = new SampleTube
                {
                    Name = "TubeHolder",
                    Description = "Sample Tubes With T504AQX - Septum Screw Cap",
                    WellColNo = 3,
                    WellRowNo = 2,
                    ColOffset = 26.75f,
                    RowOffset = 70,
                    TeachingColOffset = 0,
                    TeachingZOffset = 0,
                    TeachingRowOffset = 0,
                    WellDepth = 35,
                    PadHeight = 3,
                    WellVolume = 200,
                    WellDiameter = 6.2f,
                    BarcodeX = 0,
                    BarcodeY = 0,
                    BarcodeZ = 0,
                    TubeWell = new List<PlateWell>
                    {
                        new PlateWell
                        {
                            // Only one of the 6 positions is listed: column 3, row B, the last
                            // position of the 3 by 2 grid when rows run A to B.
                            Column = 3,
                            Row = "B",
                            Liquid = "NaOH",
                            State = WellState.Occupied,
                            Volume = 2000,
                        }
                    }
                },
            };
            configuration.DeckInfo.Add(deck);

            // Three item/version records. The fully qualified type name keeps this File apart from
            // System.IO.File, which is also in scope through the using directives.
            configuration.FileInfo = new List<Agilent.Exquisitor.Compact.BlueJay.File> 
            { 
                new Agilent.Exquisitor.Compact.BlueJay.File{Item ="LiquidProfile", Version="1.0"}, 
                new Agilent.Exquisitor.Compact.BlueJay.File{Item ="InstrumentSoftware", Version="1.0"}, 
                new Agilent.Exquisitor.Compact.BlueJay.File{Item ="InstrumentHardware", Version="1.0"} 
            };

            // A new FileManager is created for this single write; no state is shared with other
            // tests in the partial class.
            FileManager<Configuration> sampleXml = new FileManager<Configuration>();

            // The Type array names each concrete Deck subclass placed in DeckInfo above: six types
            // for seven entries, since PlateInfo is used twice. A deck kind added to DeckInfo
            // later should be added here as well. The relative path means the file lands in the
            // test's current working directory.
            sampleXml.Write(configuration, new Type[] { typeof(PlateInfo), typeof(StripTubeInfo), typeof(TipWasteBinInfo), typeof(ReservoirInfo), typeof(TipBoxInfo), typeof(TubeHolderInfo) }, "Configuration.xml");
            // System.IO.File is spelled out because a bare File would clash with the BlueJay File
            // type used above.
            string fileContent = System.IO.File.ReadAllText("Configuration.xml");
            // The file is deleted as soon as its text is in memory, so the Assert below runs on
            // the string and no Configuration.xml is left behind from this run once the read
            // succeeds.
            System.IO.File.Delete("Configuration.xml");
            // The local named Assembly shadows the type name inside this method; the right-hand
            // side is fully qualified so it still resolves to System.Reflection.Assembly.
            Assembly Assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Manifest resource names are the default namespace, then the folder path with dots,
            // then the file name. The XML must be set as an Embedded Resource under the Data
            // folder, or the name will not match.
            string TestResource = "CommonCompactTestProject.Data.Configuration.xml";

            // Holds the expected text, read in full from the embedded resource.
            string dummyXmlStr;
            // GetManifestResourceStream returns null for an unknown name, and the StreamReader
            // constructor then throws ArgumentNullException, so a renamed or missing resource
            // shows up as an exception rather than an assertion failure.
            using (var inStream = Assembly.GetManifestResourceStream(TestResource))

            using (var sr = new StreamReader(inStream))

                dummyXmlStr = sr.ReadToEnd();

            // The expected value comes first and the written text second, so a failure message
            // shows the resource content as expected and the freshly serialized text as actual.
            Assert.AreEqual(dummyXmlStr, fileContent);
        }
        
    }
}
