using System.Drawing;

namespace Agilent.Instrumentation.Framework.Core.UI
{
    /// <summary>
    /// A surface that keeps its composed look, so the controls on it can draw that part of it
    /// under their own transparent areas.
    /// </summary>
    public interface IControlBackground
    {
        Image BackgroundImage { get; set; }
    }
}
