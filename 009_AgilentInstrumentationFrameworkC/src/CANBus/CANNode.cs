/*
 * Holds a CAN node's name and byte ID; CANBase keeps a reference to one and uses its ID as
 * DeviceID.
 */
namespace Agilent.Instrumentation.Framework.Comm.CANBus
{
    public class CANNode
    {
        public string Name { get; set; }
        public byte ID { get; set; }

        public CANNode()
        {

        }
        public CANNode(string name, byte id)
        {
            this.Name = name;
            this.ID = id;
        }
    }
}
