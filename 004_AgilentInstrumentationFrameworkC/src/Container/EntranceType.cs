namespace Agilent.Instrumentation.Framework.Core.Container
{
    /// <summary>
    /// How a container enters the screen. Appear (0) does not slide; Hidden stays off screen until
    /// shown; the others slide in from that edge.
    /// </summary>
    public enum EntranceType
    {
        Appear = 0,
        Hidden,
        Top,
        Bottom,
        Left,
        Right
    }
}
