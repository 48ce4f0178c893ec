using System;
using System.Collections.Generic;

namespace Agilent.Instrumentation.Framework.Core.UI.UIKeyBoard
{
    public class KeyboardBase
    {
        #region Members
        string m_Name;
        string m_Form;        
        bool m_IsDefault;
        #endregion

        #region Properties
        
        /// <summary>
        /// Name of the this keyboard
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// Name of the form
        /// </summary>
        public string Form
        {
            get { return m_Form; }
            set { m_Form = value; }
        }

        /// <summary>
        /// To be whether this keyboard is default or not
        /// </summary>
        public bool IsDefault
        {
            get { return m_IsDefault; }
            set { m_IsDefault = value; }
        }
        
        #endregion
    }

    /// <summary>
    /// Keeps the on-screen keyboards in the order they were added.
    /// </summary>
    public class KeyboardCollection : System.Collections.CollectionBase
    {
        #region Methods

        public int Add(KeyboardBase keyboard)
        {
            return InnerList.Add(keyboard);
        }

        #endregion

        #region Indexers
        /// <summary>
        /// An index out of range returns null instead of throwing.
        /// </summary>
        public KeyboardBase this[int Index]
        {
            get
            {
                try
                {
                    return (KeyboardBase)List[Index];
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

		// anyone can make use of this property to fetch an object by giving a name. 
        public KeyboardBase this[string KeyboardName]
        {			
			get
			{
				foreach(KeyboardBase commandEntry in this.List)
				{
					if (commandEntry.Name == KeyboardName)
						return commandEntry ;
				}
				return null ;
			}
        }

        #endregion

    }
}
