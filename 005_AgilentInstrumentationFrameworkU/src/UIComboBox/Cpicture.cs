/*
 * Stores a combo box picture's settings: a background color, an image held as a string, a
 * PictureBoxSizeMode and a size. Each setter writes only when the new value differs, with no
 * validation or notification, so the object is plain data for other code to read.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.UI.UIComboBox
{
    /// <summary>
    /// Object representing the Combobox picture properties.
    /// </summary>
    public class Cpicture
    {
        #region "Properties"

        /// <summary>
        /// Never initialized here, so it starts as Size.Empty (0 by 0) until PictureSize is set.
        /// </summary>
        private Size m_Size;
        private Color m_BackColor = Color.White;
        /// <summary>
        /// Null means no image has been assigned, and the setter accepts null or any string
        /// unchecked.
        /// </summary>
        private String m_Image = null;
        private PictureBoxSizeMode m_Mode = PictureBoxSizeMode.StretchImage;

        public Color BackColor
        {
            get
            {
                return m_BackColor;
            }
            set
            {
                if (m_BackColor != value)
                {
                    m_BackColor = value;
                }
            }
        }

        public string Image
        {
            get
            {
                return m_Image;
            }
            set
            {
                // String inequality compares contents, so assigning an equal but distinct string
                // keeps the stored instance.
                if (m_Image != value)
                {
                    m_Image = value;
                }
            }
        }

        public PictureBoxSizeMode Mode
        {
            get
            {
                return m_Mode;
            }
            set
            {
                if (m_Mode != value)
                {
                    m_Mode = value;
                }
            }
        }

        public Size PictureSize
        {
            get
            {
                return m_Size;
            }
            set
            {
                if (m_Size != value)
                {
                    m_Size = value;
                }
            }
	    }
        #endregion //Properties

        #region "Constructor"
        /// <summary>
        /// Create new instance of Cpicture.
        /// </summary>
        public Cpicture()
        {
        }
        #endregion //Constructor
    }
}
