/*
 * Keeps an in-memory list of breakpoints and lets callers add, remove, toggle, and enable or
 * disable them all at once. Adding and toggling keep at most one entry per operation ID. The list
 * is saved to a named file through a generic file manager, and loading replaces the whole list
 * instead of merging.
 */
using System.Collections.Generic;
using System.Linq;
using Agilent.Exquisitor.Compact.Infrastructure;


namespace Agilent.Exquisitor.Compact.ProtocolServices
{
    public class BreakPointsManager
    {
        public BreakPointsManager()
        {
            m_breakPoints = new List<BreakPoint>();
            m_fileManager = new FileManager<List<BreakPoint>>();
        }
        public void AddBreakPoint(int operationID)
        {
            // An ID that is already present is left as it is, so adding an ID whose breakpoint is
            // disabled does not re-enable it.
            if (!m_breakPoints.Any(n => n.OperationID == operationID))
            {
                m_breakPoints.Add(new BreakPoint(operationID));
            }

        }
        public void RemoveBreakPoint(int operationID)
        {

            if (m_breakPoints.Any(n => n.OperationID == operationID))
            {
                m_breakPoints.Remove(m_breakPoints.First(n => n.OperationID == operationID));
            }

        }

        /// <summary>
        /// An unknown ID is added as enabled, and a known ID has its flag flipped but stays in the
        /// list: toggling 5 twice leaves 5 present and disabled.
        /// </summary>
        public void ToggleBreakPoint(int operationID)
        {
            if (!m_breakPoints.Any(n => n.OperationID == operationID))
            {
                m_breakPoints.Add(new BreakPoint(operationID));
            }
            else
            {
                m_breakPoints.First(n => n.OperationID == operationID).IsEnabled = !m_breakPoints.First(n => n.OperationID == operationID).IsEnabled;
            }

        }

        public void EnableAllBreakPoints()
        {
            if (m_breakPoints != null)
                m_breakPoints.ForEach(n => n.IsEnabled = true);
        }

        public void DisableAllBreakPoints()
        {
            if (m_breakPoints != null)
                m_breakPoints.ForEach(n => n.IsEnabled = false);
        }

        /// <summary>
        /// Returns the manager's own list rather than a copy, so changes a caller makes to it show
        /// up here too.
        /// </summary>
        public List<BreakPoint> GetBreakPoints()
        {
            return m_breakPoints;
        }

        public void WriteBreakPoints(string fileName)
        {
            m_fileManager.Write(m_breakPoints, fileName);
        }

        public void LoadBreakPoints(string fileName)
        {
            // Discards the current list, including any breakpoints that were never written.
            m_breakPoints = m_fileManager.Load(fileName);
        }

        private List<BreakPoint> m_breakPoints;
        private FileManager<List<BreakPoint>> m_fileManager;

    }
}
