namespace Agilent.Instrumentation.Framework.Core.Container
{
    /// <summary>
    /// Screen edge a container is docked to (the container file's "dock" attribute).
    /// </summary>
    public enum ContainerDock
    {
        None = 0,
        Top,
        Bottom,
        Left,
        Right
    }
}
