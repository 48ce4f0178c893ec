namespace Agilent.Instrumentation.Framework.Core.Remote
{
    /// <summary>
    /// What raised a remote EventTrigger: a form loaded, a container shown or hidden, or a
    /// control's value changed.
    /// </summary>
    public enum TriggerType
    {
        FormEvent,
        ContainerEvent,
        ControlChange
    }
}
