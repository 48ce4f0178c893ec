/*
 * Lists the connection kinds available: CAN, Ethernet or a simulator, with CAN as the zero value.
 */
namespace Agilent.Exquisitor.Compact.Infrastructure
{
    public enum ConnectionType
    {
        CAN = 0,
        Ethernet = 1,
        Simulator = 2
    }

}
