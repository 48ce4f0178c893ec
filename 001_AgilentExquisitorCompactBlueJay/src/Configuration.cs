/*
 * Holds a deck layout that is read and written as XML: the deck list, the file list and a version
 * attribute, plus barcode stations and a layout version kept only in memory. ChangeLabware
 * replaces the labware on one deck with a copy of a dictionary entry. It does so only after
 * checking that the entry exists, that the dictionary allows it on that deck and that the deck
 * exists. VerifyLabwareDictionary walks the decks and throws on the first deck whose labware has
 * no matching compatibility row. Both methods rely on each deck kind holding its own labware kind:
 * plates, tip boxes, reservoirs, strip tubes, waste bins or sample tubes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class Configuration
    {
        public Configuration()
        {
            // XmlSerializer builds instances through this constructor and never writes
            // LayoutVersion, so a loaded configuration keeps this default until code sets it. By
            // the formula below, 9999999 gives major 9, minor 99 (999 mod 100) and release 9999.
            LayoutVersion = 9999999;
        }

        public List<Deck> DeckInfo { get; set; }
        public List<File> FileInfo { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        /// <summary>
        /// Kept only in memory; it is neither written to nor read from the XML.
        /// </summary>
        [XmlIgnore]
        public List<BarcodeStation> BarcodeInfo { get; set; }

        /// <summary>
        /// Layout ver. specify target layout version.
        /// value is equal to major = (value div 1000000), minor = (value div 10000) mod 100, release = value mod 10000
        /// </summary>
        [XmlIgnore]
        public int LayoutVersion { get; set; }

        /// <summary>
        /// Puts a fresh copy of dictionary entry labwareID on deck deckID while keeping the name
        /// the deck's labware already had. All three lookups run before anything changes, so a
        /// failed check leaves the deck untouched. A deck of a kind not handled below passes the
        /// checks and is left as it is.
        /// </summary>
        public void ChangeLabware(int deckID, LabwareDictionary labwareDictionary, int labwareID)
        {
            Labware labware = labwareDictionary.LabwareInfo.Find(x => x.LabwareID == labwareID);
            if (labware == null)
            {
                throw ErrorResources.GetSystemException("Labware ID:{0} not found from labware dictionary.", labwareID);
            }

            // Only existence matters here: one or more compatibility rows for this deck and
            // labware pair allow the change, and zero rows throw.
            int count = labwareDictionary.LabwareCompatible.Count(x => x.DeckID == deckID && x.LabwareID == labwareID);
            if (count == 0)
            {
                throw ErrorResources.GetSystemException("Labware ID:{0} cannot assigned to Deck ID:{1}", labwareID, deckID);
            }

            // If deck IDs repeat, the first deck with this ID is the one changed.
            Deck deck = DeckInfo.FirstOrDefault(n => n.ID == deckID);
            if (deck == null)
            {
                throw ErrorResources.GetSystemException("Deck ID:{0} not found from configuration file.", deckID);
            }

            // Each branch follows the same steps. The cast of the dictionary entry to the deck's
            // labware kind throws InvalidCastException when the kinds differ, for example when a
            // TipBox entry is sent to a plate deck.
            if (deck is PlateInfo)
            {
                PlateInfo plateInfo = deck as PlateInfo;
                Plate plate = (Plate)labware;
                // The old name must be read before the assignment below replaces the only
                // reference to it, and the deck's current Plate must not be null. Cloning keeps
                // later edits on this deck from reaching the dictionary entry, which other decks
                // may also copy.
                string name = plateInfo.Plate.Name;
                plateInfo.Plate = plate.Clone() as Plate;
                if (plateInfo.Plate == null)
                {
                    throw ErrorResources.GetSystemException("Deck {0} labware type not found.", name);
                }
                // Restoring the name means only the labware definition changes, not the name the
                // deck shows for it.
                plateInfo.Plate.Name = name;
            }
            else if (deck is TipBoxInfo)
            {
                TipBoxInfo tipBoxInfo = deck as TipBoxInfo;
                TipBox tipBox = (TipBox)labware;
                string name = tipBoxInfo.TipBox.Name;
                tipBoxInfo.TipBox = tipBox.Clone() as TipBox;
                if (tipBoxInfo.TipBox == null)
                {
                    throw ErrorResources.GetSystemException("Deck {0} labware type not found.", name);
                }
                tipBoxInfo.TipBox.Name = name;
            }
            else if (deck is ReservoirInfo)
            {
                ReservoirInfo reservoirInfo = deck as ReservoirInfo;
                Reservoir reservoir = (Reservoir)labware;
                string name = reservoirInfo.Reservoir.Name;
                reservoirInfo.Reservoir = reservoir.Clone() as Reservoir;
                if (reservoirInfo.Reservoir == null)
                {
                    throw ErrorResources.GetSystemException("Deck {0} labware type not found.", name);
                }
                reservoirInfo.Reservoir.Name = name;
            }
            else if (deck is StripTubeInfo)
            {
                StripTubeInfo stripTubeInfo = deck as StripTubeInfo;
                StripTube stripTube = (StripTube)labware;
                string name = stripTubeInfo.StripTube.Name;
                stripTubeInfo.StripTube = stripTube.Clone() as StripTube;
                if (stripTubeInfo.StripTube == null)
                {
                    throw ErrorResources.GetSystemException("Deck {0} labware type not found.", name);
                }
                stripTubeInfo.StripTube.Name = name;
            }
            else if (deck is TipWasteBinInfo)
            {
                TipWasteBinInfo tipWasteBinInfo = deck as TipWasteBinInfo;
                Bin bin = (Bin)labware;
                string name = tipWasteBinInfo.TipWasteBin.Name;
                tipWasteBinInfo.TipWasteBin = bin.Clone() as Bin;
                if (tipWasteBinInfo.TipWasteBin == null)
                {
                    throw ErrorResources.GetSystemException("Deck {0} labware type not found.", name);
                }
                tipWasteBinInfo.TipWasteBin.Name = name;
            }
            else if (deck is TubeHolderInfo)
            {
                TubeHolderInfo tubeHolderInfo = deck as TubeHolderInfo;
                SampleTube sampleTube = (SampleTube)labware;
                // Tube holder decks take SampleTube entries from the dictionary.
                string name = tubeHolderInfo.TubeHolder.Name;
                tubeHolderInfo.TubeHolder = sampleTube.Clone() as SampleTube;
                if (tubeHolderInfo.TubeHolder == null)
                {
                    throw ErrorResources.GetSystemException("Deck {0} labware type not found.", name);
                }
                tubeHolderInfo.TubeHolder.Name = name;
            }

        }

        /// <summary>
        /// Requires each deck of a handled kind to have one compatibility row that matches its
        /// labware's ID, its labware's description and the deck's ID all at once. The first deck
        /// that fails throws InvalidOperationException with no message, and later decks are not
        /// checked. An empty DeckInfo passes. For example, a plate whose Description differs from
        /// the row's LabwareDescription fails even when both IDs match, because the strings must be
        /// exactly equal.
        /// </summary>
        public void VerifyLabwareDictionary(LabwareDictionary labwareDictionary)
        {
            foreach (Deck deck in DeckInfo)
            {
                if (deck is PlateInfo)
                {
                    Plate labware = (deck as PlateInfo).Plate;

                    Labware result = labwareDictionary.LabwareInfo.FirstOrDefault(n => n.LabwareID == labware.LabwareID);
                    LabwareCompatible labwareCompatible = labwareDictionary.LabwareCompatible.FirstOrDefault(
                        n => n.LabwareID == labware.LabwareID && n.LabwareDescription == labware.Description && n.DeckID == deck.ID);
                    if (labwareCompatible == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                else if (deck is TipBoxInfo)
                {
                    TipBox labware = (deck as TipBoxInfo).TipBox;
                    Labware result = labwareDictionary.LabwareInfo.FirstOrDefault(n => n.LabwareID == labware.LabwareID);
                    LabwareCompatible labwareCompatible = labwareDictionary.LabwareCompatible.FirstOrDefault(
                        n => n.LabwareID == labware.LabwareID && n.LabwareDescription == labware.Description && n.DeckID == deck.ID);
                    if (labwareCompatible == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                else if (deck is ReservoirInfo)
                {
                    Reservoir labware = (deck as ReservoirInfo).Reservoir;
                    Labware result = labwareDictionary.LabwareInfo.FirstOrDefault(n => n.LabwareID == labware.LabwareID);
                    LabwareCompatible labwareCompatible = labwareDictionary.LabwareCompatible.FirstOrDefault(
                        n => n.LabwareID == labware.LabwareID && n.LabwareDescription == labware.Description && n.DeckID == deck.ID);
                    if (labwareCompatible == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                else if (deck is StripTubeInfo)
                {
                    StripTube labware = (deck as StripTubeInfo).StripTube;
                    Labware result = labwareDictionary.LabwareInfo.FirstOrDefault(n => n.LabwareID == labware.LabwareID);
                    LabwareCompatible labwareCompatible = labwareDictionary.LabwareCompatible.FirstOrDefault(
                        n => n.LabwareID == labware.LabwareID && n.LabwareDescription == labware.Description && n.DeckID == deck.ID);
                    if (labwareCompatible == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                else if (deck is TipWasteBinInfo)
                {
                    Bin labware = (deck as TipWasteBinInfo).TipWasteBin;
                    Labware result = labwareDictionary.LabwareInfo.FirstOrDefault(n => n.LabwareID == labware.LabwareID);
                    LabwareCompatible labwareCompatible = labwareDictionary.LabwareCompatible.FirstOrDefault(
                        n => n.LabwareID == labware.LabwareID && n.LabwareDescription == labware.Description && n.DeckID == deck.ID);
                    if (labwareCompatible == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                else if (deck is TubeHolderInfo)
                {
                    SampleTube labware = (deck as TubeHolderInfo).TubeHolder;
                    Labware result = labwareDictionary.LabwareInfo.FirstOrDefault(n => n.LabwareID == labware.LabwareID);
                    LabwareCompatible labwareCompatible = labwareDictionary.LabwareCompatible.FirstOrDefault(
                        n => n.LabwareID == labware.LabwareID && n.LabwareDescription == labware.Description && n.DeckID == deck.ID);
                    if (labwareCompatible == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
            }
        }
    }
}
