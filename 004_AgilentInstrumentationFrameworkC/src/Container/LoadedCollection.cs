/*
 * Lists the UIBase controls loaded into a container, looked up by position or by Name, with null
 * when nothing matches. Add accepts any Control, but the indexers and DisposeControls cast items
 * to UIBase, so only UIBase instances should be added.
 */
namespace Agilent.Instrumentation.Framework.Core.Container
{
    using System.Windows.Forms;
    using Agilent.Instrumentation.Framework.Core.UIControlBase;

    public class LoadedCollection : System.Collections.CollectionBase
    {
        #region Constructors (1)

        public LoadedCollection()
        { }

        #endregion Constructors

        #region Properties (1)

        // Indexer method. Used how exactly we need it  
        public UIBase this[int Index]
        {
            get
            {
                try
                {
                    return ((UIBase)(List[Index]));
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
        }

        public UIBase this[string ControlName]
        {
            get
            {
                foreach (UIBase item in List)
                {
                    // Names are compared case-sensitively and the first match is returned.
                    if (item.Name == ControlName)
                        return item;
                }
                return null;
            }
        }

        #endregion Properties

        #region Methods (2)

        // Public Methods (2) 

        public int Add(Control objControl)
        {
            return InnerList.Add(objControl);
        }

        public void ClearControls()
        {
            InnerList.Clear();
        }
        public void DisposeControls()
        {
            // Items are disposed but stay in the list; call ClearControls afterwards to empty it.
            foreach (UIBase obj in InnerList)
            {
                obj.DisposeBase();
            }
        }

        #endregion Methods
    }
}
