/*
 * Holds one list row: a picture path and size, an ordered list of texts, two icon paths and a free
 * Tag. Positions 0, 1 and 2 of the text list are the main text and the two sub texts. The text
 * properties read and write the list by position, growing it as needed, so a row built with fewer
 * texts still returns empty strings for the rest.
 */
using System.Collections.Generic;

namespace Agilent.Instrumentation.Framework.UI.UIScrollListBox
{
    /// <summary>
    /// One row of a UIScrollListBox: a picture and up to three texts (main, sub 1, sub 2). The
    /// two icon paths are kept for the row's right side.
    /// </summary>
    public class UIScrollListBoxItem
    {
        private LBImage m_ItemImage = new LBImage();
        private List<LBText> m_Texts = new List<LBText>();
        private string m_Icon1Image;
        private string m_Icon2Image;
        private object m_Tag = null;

        public UIScrollListBoxItem()
        {
        }

        public UIScrollListBoxItem(string imagePath, string mainLabel)
            : this(imagePath, mainLabel, null, null, null)
        {
        }

        public UIScrollListBoxItem(string imagePath, string mainLabel, string subLabel)
            : this(imagePath, mainLabel, subLabel, null, null)
        {
        }

        public UIScrollListBoxItem(string imagePath, string mainLabel, string subLabel, string itemIcon1Image, string itemIcon2Image)
        {
            m_ItemImage.Path = imagePath;
            MainText = mainLabel;
            // A null sub label leaves the list with only the main text entry. A null main label is
            // stored as an empty string.
            if (subLabel != null)
            {
                SubText1 = subLabel;
            }
            m_Icon1Image = itemIcon1Image;
            m_Icon2Image = itemIcon2Image;
        }

        public LBImage ItemImage
        {
            get { return m_ItemImage; }
            set { m_ItemImage = value; }
        }

        public List<LBText> Texts
        {
            get { return m_Texts; }
        }

        public string MainText
        {
            get { return GetText(0); }
            set { SetText(0, value); }
        }

        public string SubText1
        {
            get { return GetText(1); }
            set { SetText(1, value); }
        }

        public string SubText2
        {
            get { return GetText(2); }
            set { SetText(2, value); }
        }

        public string ItemIcon1Image
        {
            get { return m_Icon1Image; }
        }

        public string ItemIcon2Image
        {
            get { return m_Icon2Image; }
        }

        public object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        private string GetText(int index)
        {
            // Positions past the end read as empty, e.g. SubText2 of a row that has only a main
            // text.
            return index < m_Texts.Count ? m_Texts[index].ActualText : string.Empty;
        }

        private void SetText(int index, string value)
        {
            // Pads with empty texts up to the index: setting SubText2 on a new row creates three
            // entries, the first two empty.
            while (m_Texts.Count <= index)
            {
                m_Texts.Add(new LBText());
            }
            m_Texts[index].ActualText = value ?? string.Empty;
        }
    }
}
