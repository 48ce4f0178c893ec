namespace Agilent.Instrumentation.Framework.Bluejay.DataDefinition
{
    /// <summary>
    /// One named module value: its display name and the tuning code it is read with.
    /// </summary>
    public class DataMapItem
    {
        public DataMapItem(string name, byte code)
        {
            Name = name;
            Code = code;
        }

        public string Name { get; private set; }

        public byte Code { get; private set; }
    }
}
