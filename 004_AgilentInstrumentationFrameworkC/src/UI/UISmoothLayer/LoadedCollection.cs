/*
 * Keeps a list of loaded controls and offers bulk cleanup and lookup over them. DisposeControls
 * frees each entry in a way chosen by its type but leaves the entries in the list, so emptying the
 * list is the separate ClearControls step. Both indexers hand back only UIBase entries and return
 * null for any other type or for a miss.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UI.UIScrollLayer;

namespace Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer
{
	using Control = System.Windows.Forms.Control;
	/// <summary> 
	/// LoadCollection
	/// </summary>
	public class LoadedCollection : CollectionBase 
	{
		/// <summary>
		/// Add Control to CollectionBase
		/// </summary>
		public int Add(Control objControl)
		{
            // Returns the zero-based position of the new entry, e.g. 0 for the first control
            // added.
            return base.InnerList.Add(objControl);
		}

        /// <summary>
        /// Clear Control in collecton list
        /// </summary>
        public void ClearControls()
        {
            try
            {
                base.InnerList.Clear();
            }
            catch (Exception ex)
            {
                HandleException.Process("LoadedCollection.cs - ClearControls() : " + ex.Message);
            }
        }

		/// <summary>
		/// Release all resource in Control
		/// </summary>
		public void DisposeControls()
		{
            try
            {
                for (int i = 0; i < base.InnerList.Count; i++)
                {
                // UIBase entries go through DisposeBase and SmoothScrollListbox entries through
                // Dispose. Anything else is cast to Control, so an entry that is not a Control
                // throws, which ends the loop early and is reported to the handler.
                if (base.InnerList[i] is UIBase)
                {
                        ((UIBase)base.InnerList[i]).DisposeBase();
                }
                else if (base.InnerList[i] is SmoothScrollListbox)
                {
                        ((SmoothScrollListbox)base.InnerList[i]).Dispose();
                }
                else
                {
                        ((Control)base.InnerList[i]).Dispose();
                }
			}
			}
            catch (Exception ex)
			{
				HandleException.Process("LoadedCollection.cs - DisposeControls() : " + ex.Message);
			}
		}
		
        /// <summary>
		/// Release UIbase background image
		/// </summary>
        public void DisposeUILayerBackground()
        {
            try
            {
                for (int i = 0; i < base.InnerList.Count; i++)
                {
                    // Only UIBase entries have their background image released; other entries are
                    // skipped, and every entry stays in the list.
                    if (base.InnerList[i] is UIBase)
                    {
                        ((UIBase)base.InnerList[i]).DisposeBackgroundImage();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("LoadedCollection.cs - DisposeControls() : " + ex.Message);
            }
        }

		/// <summary>
		/// Use index to Get a UIBase Control
		/// </summary>
		public UIBase this[int Index]
		{
			get
			{
				try
				{
                    // An entry of another type yields null. An out-of-range index throws, and the
                    // catch reports it and also returns null.
                    if (base.List[Index] is UIBase)
                        return (UIBase)base.List[Index];
                    else
                        return null; 
				}
				catch (Exception )
				{
					HandleException.Process("LoadedCollection.cs - this return Null");
					return null; 
				}
			}
		}
		/// <summary>
		/// Use ControlName to Get a UIBase Control
		/// </summary>
		public UIBase this[string ControlName]
		{
			get
			{
                for (int i = 0; i < base.InnerList.Count; i++)
                {
                    if (base.InnerList[i] is UIBase)
                    {
					// The comparison is exact and case-sensitive, and the first UIBase with a
					// matching Name is returned; null is returned when none matches.
					if (((UIBase)base.InnerList[i]).Name == ControlName)
                        return (UIBase)base.InnerList[i];
				}
				}
				return null ;
			}
		}
	}
}
