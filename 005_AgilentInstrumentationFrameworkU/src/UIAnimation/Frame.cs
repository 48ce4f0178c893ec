using System.Drawing;

namespace Agilent.Instrumentation.Framework.UI.UIAnimation
{
    /// <summary>
    /// One frame of an animation: the picture shown for it.
    /// </summary>
    public class Frame
    {
        public Image Picture { get; set; }
    }
}
