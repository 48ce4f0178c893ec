/*
 * Two plain value holders that pair a column or row index with its start position and its width or
 * height. Neither class checks the values it is given.
 */
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.Exceptions;

namespace Agilent.Instrumentation.Framework.Bluejay.CustomComponents
{
    /// <summary>
    /// Column geometry. ColumnIndex, StartPosition and ColumnWidth are set independently, and
    /// nothing keeps them consistent or non-negative.
    /// </summary>
    public class ColumnDefinition
    {
        private int m_columnIndex;
        private int m_startPosition;
        private int m_columnWidth;

        public int ColumnIndex
        {
            get { return m_columnIndex; }
            set { m_columnIndex = value; }
        }

        public int StartPosition
        {
            get { return m_startPosition; }
            set { m_startPosition = value; }
        }

        public int ColumnWidth
        {
            get { return m_columnWidth; }
            set { m_columnWidth = value; }
        }

    }


    /// <summary>
    /// Row counterpart of ColumnDefinition, with RowHeight in place of ColumnWidth and the same
    /// lack of checks.
    /// </summary>
    public class RowDefinition
    {
        private int m_rowIndex;
        private int m_startPosition;
        private int m_rowHeight;

        public int RowIndex
        {
            get { return m_rowIndex; }
            set { m_rowIndex = value; }
        }

        public int StartPosition
        {
            get { return m_startPosition; }
            set { m_startPosition = value; }
        }

        public int RowHeight
        {
            get { return m_rowHeight; }
            set { m_rowHeight = value; }
        }

    }
}
