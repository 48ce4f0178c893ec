namespace Agilent.Exquisitor.Compact.BlueJay
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Agilent.Exquisitor.Compact.Infrastructure;
    using Agilent.Exquisitor.Compact.BlueJay.Modules;
    using Agilent.Common.Compact.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// Wells hierarchy for position.
    /// </summary>
    public static class PlateUtility
    {
        /// <summary>
        /// Well naming.
        /// </summary>
        public const string WELLNAME = "ABCDEFGH";


        /// <summary>
        /// Gets column coordinate
        /// </summary>
        /// <param name="xHome">Gantry x home position.</param>
        /// <param name="column">Destination column.</param>
        /// <param name="columnOffset">Column offset.</param>
        /// <param name="maxColumn">Max column number of current labware.</param>
        /// <param name="xResolution">X resolution.</param>
        /// <param name="minX">The minimum x position.</param>
        /// <returns>
        /// Gantry x position.
        /// </returns>
        /// <exception cref="System.ArgumentException">Column selection is out of range.</exception>
        public static int GetColumnCoordinate(float xHome, ushort column, float columnOffset, int maxColumn, double xResolution, int minX)
        {
            // Columns count back from the last column, which sits at xHome. For example, with
            // maxColumn 12, column 10, offset 9 and resolution 10, the result is xHome minus
            // 2*9*10 = xHome - 180. minX is not checked in this overload.
            if (column >= 1 && column <= maxColumn)
            {
                return Convert.ToInt32(xHome - (maxColumn - column) * columnOffset * xResolution);
            }
            else
            {
                throw ErrorResources.GetSystemException("Column selection is out of range");
            }
        }

        /// <summary>
        /// Gets the X coordinate from given column 
        /// </summary>
        /// <param name="h12XHome">Home X postion for H12.</param>
        /// <param name="column">The 1-based column to read.</param>
        /// <param name="columnOffset">Labware specific column offset.</param>
        /// <param name="xResolution">Gantry XResolution.</param>
        /// <param name="minX">The minimum x position.</param>
        /// <returns>
        /// the X position
        /// </returns>
        /// <exception cref="System.IndexOutOfRangeException">Column selection is out of range</exception>
        /// <exception cref="System.InvalidOperationException">Unable goto X position due to beyond gantry reachable location.</exception>
        public static int GetColumnCoordinate(float h12XHome, ushort column, float columnOffset, double xResolution, int minX)
        {
            if (column >= 1 && column <= 12)
            {
                // H12 is the home reference, so column 12 lands exactly on h12XHome. Column 1 is
                // 11 column offsets away in the negative direction.
                int gotoLocation = Convert.ToInt32(h12XHome - ((12 - column) * columnOffset * xResolution));

                // Verify Gantry X position valid or not.
                if (gotoLocation < minX)
                {
                    // Only the lower bound is checked. Columns below 12 give smaller X, so the
                    // leftmost columns are the ones that can fall under minX.
                    throw ErrorResources.GetSystemException("Unable goto X position due to beyond gantry or magnet reachable location.");
                }

                return gotoLocation;
            }
            else
            {
                throw ErrorResources.GetSystemException("Column selection is out of range");
            }
        }

        /// <summary>
        /// Gets the single row coordinate from givenr row letter 
        /// </summary>
        /// <param name="yHome">Home Y postion.</param>
        /// <param name="row">The row letter.</param>
        /// <param name="pipetteChannel">The pipette channel name.(A-H)</param>
        /// <param name="rowOffset">Labware specific column offset.</param>
        /// <param name="maxRow">The max row of labware.</param>
        /// <param name="location">Destination Location.</param>
        /// <param name="yResolution">Gantry YResolution.</param>
        /// <param name="minY">The minimum y position.</param>
        /// <returns>
        /// the Y position
        /// </returns>
        /// <exception cref="System.IndexOutOfRangeException">Column selection is out of range</exception>
        /// <exception cref="System.ArgumentException">Invalid channel name format</exception>
        public static int GetSingleChannelRowCoordinate(float yHome, string row, string pipetteChannel, float rowOffset, int maxRow, DeckStation location, double yResolution, int minY)
        {
            // IndexOf returns -1 for a row that is not in A..H, which makes rowIndex 0 and sends
            // it to the out-of-range branch. A null row throws before that check.
            int rowIndex = WELLNAME.IndexOf(row) + 1;
            int firstColumnLocation = -1;

            // Verify row selection is out of range
            if (rowIndex > 0 && rowIndex <= maxRow)
            {
                // Calculate First channel Y coordinate
                firstColumnLocation = Convert.ToInt32(yHome - ((maxRow - rowIndex) * rowOffset * yResolution));
            }
            else
            {
                // The message says "Column" even though it reports a bad row; callers matching on
                // the text will see this wording.
                throw ErrorResources.GetSystemException("Column selection is out of range");
            }

            // Verify Pipette channel parameter format
            if (pipetteChannel.Length != 1)
            {
                // Only the length is checked. A single character outside A..H gives IndexOf -1, so
                // channelIndex is 0 and the shift becomes a full eight channels.
                throw ErrorResources.GetSystemException("Invalid channel name format");
            }

            // Calculate Shifted value from selected wellandchannel                                            
            int channelIndex = WELLNAME.IndexOf(pipetteChannel) + 1;
            // The channels are a fixed 9 units apart, and the offset is measured from the last
            // channel H. For example, channel A with yResolution 10 gives (8-1)*9*10 = 630, while
            // channel H gives 0.
            int shiftedOffSet = Convert.ToInt32((WELLNAME.Length - channelIndex) * 9 * yResolution);

            // Calculate correct Y position after shifting
            return Convert.ToInt32(firstColumnLocation + shiftedOffSet);
        }

        /// <summary>
        /// Gets the Y coordinate from given row letter 
        /// </summary>
        /// <param name="h12YHome">Home Y postion for H12.</param>
        /// <param name="row">The row letter.</param>
        /// <param name="pipetteChannel">The pipette channel name.(A-H)</param>
        /// <param name="rowOffset">Labware specific column offset.</param>
        /// <param name="location">Destination Location.</param>
        /// <param name="yResolution">Gantry YResolution.</param>
        /// <param name="minY">The minimum y position.</param>
        /// <returns>
        /// the Y position
        /// </returns>
        /// <exception cref="System.IndexOutOfRangeException">Column selection is out of range</exception>
        /// <exception cref="System.ArgumentException">Invalid row format</exception>
        /// <exception cref="System.ArgumentException">Invalid channel format</exception>
        /// <exception cref="System.ArgumentException">Selected columns less than channel</exception>
        /// <exception cref="System.InvalidOperationException">Unable goto Y position due to beyond gantry reachable location</exception>
        public static int GetRowCoordinate(float h12YHome, string row, string pipetteChannel, float rowOffset, DeckStation location, double yResolution, int minY)
        {
            // Verify iput row parameter format
            if (row.Length > 1)
            {
                // Only a row longer than one character is rejected here. An empty row passes this
                // check and then fails at row[0].
                throw ErrorResources.GetSystemException("Invalid row format");
            }

            // Verify pipette channels parameter format
            string[] splittedChannel = pipetteChannel.Split(',');
            // Each comma-separated entry must be exactly one character. Any spaces after commas
            // make an entry longer than one and cause a throw.
            if (!splittedChannel.All(n => n.Length == 1))
            {
                throw ErrorResources.GetSystemException("Invalid channel name format");
            }

            // Sort collection by ascending
            Array.Sort(splittedChannel);
            // After the ordinal sort, the first and last entries are the lowest and highest
            // channel letters. A letter outside A..H gives -1.
            int minChannelIndex = WELLNAME.IndexOf(splittedChannel[0]);
            int maxChannelIndex = WELLNAME.IndexOf(splittedChannel.Last());

            // Get length of channel range
            int channelRange = maxChannelIndex - minChannelIndex + 1;
            // rowIndex is 0-based here (A is 0), whereas GetSingleChannelRowCoordinate uses a
            // 1-based index.
            int rowIndex = WELLNAME.IndexOf(row[0]);

            // Verify selected range can fit Generation5 Pipette channel
            if (channelRange > WELLNAME.Length - rowIndex)
            {
                // The channel span has to fit between the starting row and row H. For example,
                // starting at row F leaves 3 rows, so channels A..D (a span of 4) are rejected.
                throw ErrorResources.GetSystemException("Selected columns less than channel.");
            }

            // Calculate shifted row index value
            int shiftedOffSet = Convert.ToInt32((minChannelIndex - rowIndex) * rowOffset * yResolution);

            // Calculate correct Y position after shifting
            float gotoLocation = h12YHome - shiftedOffSet;

            // Verify Gantry Y position valid or not.
            if (gotoLocation < minY)
            {
                // The row-to-channel offset is subtracted from h12YHome. A starting row above the
                // lowest channel makes the offset negative and moves Y past home.
                throw ErrorResources.GetSystemException("Unable goto Y position due to beyond gantry reachable location.");
            }

            // Buffer plate and thermal cycler accept only positions at or above h12YHome, which
            // means the lowest channel must not be below the target row.
            if (location == DeckStation.BufferPlate || location == DeckStation.ThermalCycler)
            {
                if (gotoLocation < h12YHome)
                {
                    throw ErrorResources.GetSystemException("Unable to perform top side operation at station {0}", location);
                }
            }

            // These stations accept only positions at or below h12YHome, the opposite direction to
            // the buffer plate and thermal cycler check.
            if (location == DeckStation.TipBox4 || location == DeckStation.ReagentPlate || location == DeckStation.StripTube)
            {
                if (gotoLocation > h12YHome)
                {
                    throw ErrorResources.GetSystemException("Unable to perform bottom side operation at station {0}", location);
                }
            }

            // Tip boxes 1, 2 and 4 require zero shift, meaning the lowest channel must sit exactly
            // on the requested row.
            if (location == DeckStation.TipBox1 || location == DeckStation.TipBox2 || location == DeckStation.TipBox4)
            {
                if (shiftedOffSet != 0)
                {
                    throw ErrorResources.GetSystemException("Unable to perform side operation at station {0}", location);
                }
            }

            return Convert.ToInt32(gotoLocation);
        }

        /// <summary>
        /// Converts the specified beginning row and channel values into a shifted row.
        /// </summary>
        /// <param name="row">The 1-base row.  Typically used as the starting row.</param>
        /// <param name="pipetteChannel">The pipette channel to use for shifting.  1 based if nulled, else the pipette channel index value (1-8)</param>
        /// <returns>A dictionary with the pipette channel as a key and the shifted row as a value (1-based).</returns>
        public static Dictionary<char, char> GetShiftedRow(string row, string pipetteChannel)
        {
            // Each chosen channel maps to the row it lands on once the lowest listed channel is
            // aligned with the starting row.
            Dictionary<char, char> shiftedDictionary = new Dictionary<char, char>();

            // Verify pipette channels parameter format
            string[] splittedChannel = pipetteChannel.Split(',');
            if (!splittedChannel.All(n => n.Length == 1))
            {
                throw ErrorResources.GetSystemException("Invalid channel name format");
            }

            // Unlike GetRowCoordinate, the entries are not sorted here, so splittedChannel[0] is
            // taken as the minimum. Channels must be listed in ascending order.
            int minChannelIndex = WELLNAME.IndexOf(splittedChannel[0]);
            int maxChannelIndex = WELLNAME.IndexOf(splittedChannel.Last());
            int rowIndex = WELLNAME.IndexOf(row[0]);
            // For example, row C with channels "A,B" gives a shift of 2, so A maps to C and B maps
            // to D.
            int shiftedIndex = rowIndex - minChannelIndex;

            for (int i = 0; i < splittedChannel.Length; i++)
            {
                char channel = Convert.ToChar(splittedChannel[i]);
                int channelIndex = WELLNAME.IndexOf(channel);

                // If a channel plus the shift goes past H, indexing WELLNAME throws. A repeated
                // channel makes Add throw on the duplicate key.
                shiftedDictionary.Add(channel, WELLNAME[channelIndex + shiftedIndex]);
            }

            // This check only triggers on an empty dictionary; in practice Split always yields at
            // least one entry, and each one is added or throws first.
            if (shiftedDictionary == null || shiftedDictionary.Count == 0)
            {
                throw ErrorResources.GetSystemException("Unable to calculate shifted channel");
            }

            return shiftedDictionary;
        }

        /// <summary>
        /// Gets well of labware.
        /// </summary>
        /// <typeparam name="T">The type of labware.</typeparam>
        /// <param name="labware">The labware.</param>
        /// <param name="wellRowName">Name of the well row.</param>
        /// <param name="wellColName">Name of the well column.</param>
        /// <returns>The well instance.</returns>
        public static Well GetWell<T>(Deck labware, char wellRowName, ushort wellColName) where T : Deck
        {
            // The type parameter T is never used; the branch chosen depends only on the runtime
            // type of labware.
            if (labware is StripTubeInfo)
            {
                StripTubeInfo stripTubeInfo = labware as StripTubeInfo;
                Tube tube = stripTubeInfo.StripTube.Tube.FirstOrDefault(n => n.Column == wellColName);

                if (tube != null)
                {
                    // A missing well in an existing tube is created on demand and stored on the
                    // tube, so repeated calls return the same instance.
                    PlateWell well = tube.Wells.FirstOrDefault(n => Convert.ToChar(n.Row) == wellRowName);

                    if (well != null)
                    {
                        return well;
                    }
                    else
                    {
                        well = new PlateWell()
                        {
                            Column = wellColName,
                            Row = wellRowName.ToString(),
                            State = WellState.Empty,
                            Volume = 0f,
                        };

                        // The labware is modified by this lookup: the new well stays in the tube's
                        // collection.
                        tube.Wells.Add(well);
                        return well;
                    }
                }
                else
                {
                    // A missing tube is not created; the labware configuration must already define
                    // every strip-tube column.
                    throw ErrorResources.GetSystemException("Invalid configuration. Unable to find target striptube");
                }
            }
            else if (labware is PlateInfo)
            {
                PlateInfo plateInfo = labware as PlateInfo;
                // Wells are matched on both column and row. The first match wins if the collection
                // holds duplicates.
                var well = plateInfo.Plate.Wells.FirstOrDefault(n => (n.Column == wellColName) && (Convert.ToChar(n.Row) == wellRowName));
                if (well != null)
                {
                    return well;
                }
                else
                {
                    // If cannot find  the well, create instance and insert it.
                    var newWell = new PlateWell()
                    {
                        Column = wellColName,
                        Row = wellRowName.ToString(),
                        State = WellState.Empty,
                        Volume = 0f,
                    };

                    // This adds the missing well to the plate permanently, so the lookup changes
                    // the plate definition.
                    plateInfo.Plate.Wells.Add(newWell);

                    return newWell;
                }

            }
            else
            {
                throw ErrorResources.GetSystemException("Selected labware does not contains well definitions");
            }
        }

        ///<summary>
        /// Gets the teach area
        /// </summary>
        /// <param name="location">The deck locaiton</param>
        /// <param name="calibration">Calibration file</param>
        ///<returns>Calibirated Teacharea</returns>
        public static TeachArea GetTeachArea(DeckStation location, Calibration calibration)
        {
            // Get Calibrated Teach point
            TeachArea teachArea = null;
            foreach (TeachArea item in calibration.TeachArea)
            {
                // Teach areas are matched by the exact enum name of the station. The first
                // matching entry wins, and any later duplicates are ignored.
                if (item.Module == location.ToString())
                {
                    teachArea = item;
                    break;
                }
            }

            if (teachArea == null)
            {
                throw ErrorResources.GetSystemException("Unable to get teachpoint from calibration file");
            }

            return teachArea;
        }

        ///<summary>
        /// Gets the labware on selected station
        /// </summary>
        /// <typeparam name="T">The target labware</typeparam>
        /// <param name="locationID">The location ID.</param>
        /// <param name="configuration">Configuration.</param>
        ///<returns>Labware on selected station.</returns>
        public static T GetSelectedDeck<T>(int locationID, Configuration configuration) where T : Deck
        {
            // Make sure the layout version is vaild.
            if (configuration.LayoutVersion == 9999999)
            {
                throw ErrorResources.GetSystemException("Fail to get layout version from instrument");
            }
            else if (configuration.LayoutVersion < 0)
            {
                throw ErrorResources.GetSystemException("Fail to get layout definition for layout #{0}", configuration.LayoutVersion);
            }

            // Find Labware info on selected staion.
            foreach (var labware in configuration.DeckInfo)
            {
                // The search stops at the first entry with a matching ID. A matching ID of the
                // wrong type throws at once, without looking at later entries.
                if (labware.ID == locationID)
                {
                    if (labware is T)
                    {
                        return (T)labware;
                    }
                    else
                    {
                        throw ErrorResources.GetSystemException("Unable to detect proper labware on at station {0}", locationID);
                    }
                }
            }

            // This point is reached only when no deck entry has the given ID.
            throw ErrorResources.GetSystemException("Unable to detect proper labware on at station {0}", locationID);
        }
    }
}
