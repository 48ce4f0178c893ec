/*
 * Three numbered levels, 0 to 2: master, slave, or both together.
 */
using System.Windows.Forms;

using Agilent.Instrumentation.Framework.Bluejay.Enums;

namespace Agilent.Instrumentation.Framework.Bluejay.CustomComponents
{
    public enum CheckBoxLevel
    {
        Master = 0,
        Slave = 1,
        MasterAndSlave = 2,
    }
}
