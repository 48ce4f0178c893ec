/*
 * Keeps the program's ContainerBase objects in a CollectionBase and finds them by position or by
 * name, returning null instead of throwing when nothing matches. Add stamps the default, save and
 * active flags on each container as it is stored, and remembers the name of the last default.
 * SaveAllForms and ReloadAllForms work as a pair: the first detaches each panel's first control
 * into RemoteEnabledAssociatedForm, records Visible and hides the container, and the second
 * reattaches that form and restores the recorded visibility. ClearAllForms hands every non-empty
 * container to CoreForm.ClearForm and hides all of them.
 */
namespace Agilent.Instrumentation.Framework.Core.Container
{
    #region UsingDirective
    using System;
    using System.Collections;
    using System.Windows.Forms;
    using Agilent.Instrumentation.Framework.Core.Exceptions;

    using Agilent.Instrumentation.Framework.Core;
    using Agilent.Instrumentation.Framework.Core.Remote;

    using Agilent.Instrumentation.Framework.Core.CoreForm;
    #endregion

    public class ContainerCollection : System.Collections.CollectionBase
    {
        #region Constructors (1)

        public ContainerCollection() { }

        #endregion Constructors

        #region Fields (1)

        /// <summary>
        /// Name of the container most recently added with isDefault true; an earlier default keeps
        /// its own IsDefault flag set.
        /// </summary>
        private string strDefault = String.Empty;

        #endregion Fields

        #region Properties (3)

        public string DefaultContainer
        {
            get { return strDefault; }
        }

        // Indexer method. Used how exactly we need it  
        public ContainerBase this[int Index]
        {
            get
            {
                try
                {
                    // An out-of-range index is caught here and yields null.
                    return ((ContainerBase)(List[Index]));
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public ContainerBase this[string ContainerName]
        {
            get
            {
                try
                {
                    // Names are compared with ==, case-sensitively, and the first match wins,
                    // since Add does not reject duplicate names.
                    foreach (ContainerBase item in List)
                    {
                        if (item.ContainerName == ContainerName)
                            return item;
                    }
                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        #endregion Properties

        #region Methods (4)

        // Public Methods (4) 

        public int Add(ContainerBase objContainer, bool isDefault, bool isSave, bool isActiveContainer)
        {
            if (isDefault)
            {
                strDefault = objContainer.ContainerName;
                objContainer.IsDefault = true;
            }
            else
                objContainer.IsDefault = false;

            if (isSave)
            {
                objContainer.IsSave = true;
            }
            else
            {
                objContainer.IsSave = false;
            }

            if (isActiveContainer)
            {
                objContainer.IsActiveContainer = true;
            }
            else
            {
                objContainer.IsActiveContainer = false;
            }

            // InnerList.Add bypasses CollectionBase's OnInsert and OnValidate hooks and returns
            // the new item's index.
            return InnerList.Add(objContainer);
        }

        public void ReloadAllForms()
        {
            try
            {
                // One try wraps the whole loop, so an exception stops the remaining containers and
                // is only passed on to HandleException.Process.
                foreach (ContainerBase objContainer in List)
                {
                    if (objContainer.RemoteEnabledAssociatedForm != null)
                    {
                        objContainer.AssociatedPanel.Controls.Add(objContainer.RemoteEnabledAssociatedForm);
                        objContainer.RemoteEnabledAssociatedForm.Attach();
                    }

                    // Setting Visible also reports the change to a connected remote session.
                    objContainer.Visible = objContainer.VisibleStatusPriorRemote;
                }
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                HandleException.Process("ContainerCollection.cs - ReloadAllForms() : " + ex.Message);
            }
        }

        public void SaveAllForms()
        {
            try
            {
                foreach (ContainerBase objContainer in List)
                {
                    // Only the first control is kept, and it must be a SmoothListbox; Clear then
                    // removes every control from the panel. A container with an empty panel keeps
                    // whatever form it already held.
                    if (objContainer.AssociatedPanel.Controls.Count > 0)
                    {
                        objContainer.RemoteEnabledAssociatedForm = ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.SmoothListbox)objContainer.AssociatedPanel.Controls[0]);
                        objContainer.RemoteEnabledAssociatedForm.Detach();

                        objContainer.AssociatedPanel.Controls.Clear();
                    }
                    // Visibility is recorded before hiding, so that ReloadAllForms can restore it.
                    objContainer.VisibleStatusPriorRemote = objContainer.Visible;
                    objContainer.Visible = false;
                }
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                HandleException.Process("ContainerCollection.cs - SaveAllForms() : " + ex.Message);
            }
        }

        public void ClearAllForms()
        {
            try
            {
                foreach (ContainerBase objContainer in List)
                {
                    if (objContainer.AssociatedPanel.Controls.Count > 0)
                    {
                        // ClearForm receives the container name, not the panel; empty containers
                        // are only hidden.
                        CoreForm.ClearForm(objContainer.ContainerName);
                    }
                    objContainer.Visible = false;
                }
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                HandleException.Process("ContainerCollection.cs - ClearAllForms() : " + ex.Message);
            }
        }
        #endregion Methods
    }
}
