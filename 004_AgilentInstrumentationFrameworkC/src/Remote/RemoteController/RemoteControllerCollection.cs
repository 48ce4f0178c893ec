using System;
using System.Collections.Generic;
using System.Collections;

namespace Agilent.Instrumentation.Framework.Core.Remote.RemoteController
{
    /// <summary>
    /// RemoteContoller collection class.
    /// </summary>
    public class RemoteControllerCollection : CollectionBase 
    {
        /// <summary>
        /// Remove the remote controller from collection
        /// </summary>
        /// <param name="ConnectionName">Specify, remote controller to remove.</param>
        public void Remove(string ConnectionName)
        {
            // Only the first entry whose name matches is removed. If none matches, i ends equal to
            // Count and RemoveAt throws ArgumentOutOfRangeException, so the name must be present.
            int i = 0;
            foreach (RemoteControllerBase i2 in List)
            {
                if (i2.ConnectionName == ConnectionName)
                {
                    break;
                }
                i++;
            }

            RemoveAt(i);
        }

        /// <summary>
        /// Add remote cotroller to collection.
        /// </summary>
        /// <param name="colApp"></param>
        /// <returns>Returns RemoteController Index Location in Collection</returns>
        public int Add(RemoteControllerBase colApp)
        {
            return InnerList.Add(colApp);
        }

        /// <summary>
        /// Specify Remote controller collection index location
        /// </summary>
        public RemoteControllerBase this[int Index]
        {
            get
            {
                // An out-of-range index yields null instead of throwing, so callers must test the
                // result for null.
                try
                {
                    //-- Get the Control from specified index
                    return (RemoteControllerBase)List[Index];
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Sepcify the remote controller name 
        /// </summary>
        public RemoteControllerBase this[string ControlName]
        {
            get
            {
                // Returns the first match in insertion order, or null when no entry has that name.
                foreach (RemoteControllerBase bControl in List)
                {
                    if (bControl.ConnectionName == ControlName) return bControl;
                }
                return null;
            }
        }
    }
}
