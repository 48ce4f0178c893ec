namespace Agilent.Instrumentation.Framework.EventBroker
{
    /// <summary>
    /// Restriction a publisher names for its publication. Every value the publishers use is
    /// listed; delivery does not depend on it: every subscriber of the topic is called.
    /// </summary>
    public enum HandlerRestriction
    {
        None,
        Any,
        All,
        ALL,
        Master,
        Core,
        ApplicationWideUnique,
        OneHandlerPerApplication,
        UserInterface
    }
}
