using System.Collections.Generic;

namespace Agilent.Instrumentation.Framework.UI.UIScrollTable
{
    /// <summary>
    /// One table row given as fields: name, data and run date fill the first three columns; the
    /// child entries are shown as rows under it.
    /// </summary>
    public class ItemEntry
    {
        public string ItemName { get; set; }
        public string ItemData { get; set; }
        public string ItemRunDate { get; set; }
        public string ItemID { get; set; }
        public List<ItemEntry> ItemChild { get; set; }
    }
}
