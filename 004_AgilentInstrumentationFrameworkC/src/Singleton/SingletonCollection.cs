using System.Windows.Forms;
using System;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using System.Collections;

namespace Agilent.Instrumentation.Framework.Core.Singleton
{
    using Logger = Agilent.Instrumentation.Framework.Core.Exceptions.Logger;
    /// <summary>
    /// Holds controls keyed by Name for reuse across screens; lookups and disposal cast every item
    /// to SmoothListbox, so other control types added here make those calls throw.
    /// </summary>
    public class SingletonCollection : CollectionBase
    {
        /// <summary>
        /// Add a control to the list unless one with the same name exists
        /// </summary>
        /// <param name="objControl"></param>
        /// <returns></returns>
        public int Add(System.Windows.Forms.Control objControl)
        {
            // Names act as unique keys; a duplicate returns -1 and the existing control stays in
            // place.
            if (!ContainsObject(objControl.Name))
                return (InnerList.Add(objControl));

            return -1;
        }

        /// <summary>
        /// Clears the list.
        /// </summary>
        public void ClearList()
        {
            InnerList.Clear();
        }

        public void DisposeObject()
        {
            // Disposes the items but leaves them in the list; call ClearList afterwards so
            // disposed controls are not handed out again.
            foreach (SmoothListbox item in InnerList)
            {
                item.Dispose();
            }
        }

        /// <summary>
        /// This will check to see if the object exists in the collection and return boolean
        /// </summary>
        /// <param name="SingletonName"></param>
        /// <returns></returns>
        public bool ContainsObject(string SingletonName)
        {
            foreach (SmoothListbox sltb in List)
            {
                if (sltb.Name == SingletonName)
                    return true;
            }

            return false;
        }

        public SmoothListbox this[int Index]
        {
            get
            {
                // An out-of-range index is logged and yields null instead of throwing, so callers
                // must check for null.
                try
                {
                    return (SmoothListbox)List[Index];
                }
                catch (Exception)
                {
                    Logger.LogDebug("SingletonCollection.cs - this return Null");
                    return null;
                }
            }
        }

        public SmoothListbox this[string ControlName]
        {
            get
            {
                // Linear scan returning the first control with an exactly matching, case-sensitive
                // name, or null when none matches.
                foreach (SmoothListbox sltb in List)
                {
                    if (sltb.Name == ControlName)
                        return sltb;
                }

                return null;
            }
        }
    }
}
