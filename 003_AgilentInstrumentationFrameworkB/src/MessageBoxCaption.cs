using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.Bluejay
{
    /// <summary>
    /// Captions are built once, when the class is first used, so a later change to
    /// AppSetting.ProductName does not show up in them.
    /// </summary>
    public static class MessageBoxCaption
    {
        /// <summary>
        /// Caption for information type messagebox - "[Product name] – Information"
        /// </summary>
        public static readonly string Information = string.Format("{0} – Information", AppSetting.ProductName);

        /// <summary>
        /// Caption for warning type messagebox - "[Product name] – Warning"
        /// </summary>
        public static readonly string Warning = string.Format("{0} – Warning", AppSetting.ProductName);

        /// <summary>
        /// Caption for error type messagebox - "[Product name] – Error"
        /// </summary>
        public static readonly string Error = string.Format("{0} – Error", AppSetting.ProductName);

        /// <summary>
        /// Caption for question type messagebox - "[Product name] – Question"
        /// </summary>
        public static readonly string Question = string.Format("{0} – Question", AppSetting.ProductName);

        /// <summary>
        /// Caption for none type messagebox - "[Product name]"
        /// </summary>
        public static readonly string None = AppSetting.ProductName;
    }
}
