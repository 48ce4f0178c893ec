using System.Collections;

namespace Agilent.Instrumentation.Framework.Core.Internals.CoreTimer
{
    /// <summary>
    /// Keeps the timer settings in the order they were read.
    /// </summary>
    public class TimerSettingCollection : CollectionBase
    {
        #region Methods

        public int Add(TimerSetting timerSetting)
        {
            return InnerList.Add(timerSetting);
        }

        #endregion

        #region Indexers

        public TimerSetting this[int Index]
        {
            get { return (TimerSetting)List[Index]; }
        }

        #endregion
    }
}
