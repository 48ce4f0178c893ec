using Agilent.Exquisitor.Compact.BlueJay;

namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    /// <summary>
    /// EEPROM slots of the preventive maintenance items (the slots CoreIntergration.GetPMList
    /// returns), named after the 001 Eeprom part slots.
    /// </summary>
    public enum BlueJayEEPROM
    {
        WASTEBIN_LIFE = Eeprom.WASTE_BIN_HOLDER,
        PIPETTE_LIFE = Eeprom.PIPETTE_BARREL,
        RUBBERSEAL_LIFE = Eeprom.RUBBER_SEAL,
        BARCODESCANNER_LIFE = Eeprom.BARCODE_SCANNER_COVER,
        DECKBARCODEIMAGE_LIFE = Eeprom.DECK_BARCODE,
        LED_COVER_LIFE = Eeprom.LED_COVER
    }
}
