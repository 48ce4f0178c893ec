namespace Agilent.Exquisitor.Compact.RemoteCAN.Properties
{
    internal class Resources 
    {
		
        private static System.Resources.ResourceManager _resMgr;
        
        
        private static System.Globalization.CultureInfo _resCulture;
        
        
        internal Resources()
        {
		}

		
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(_resMgr, null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Agilent.Exquisitor.Compact.RemoteCAN.Properties.Resources", typeof(Resources).Assembly);
                    _resMgr = temp;
                }
                return _resMgr;
            }
        }
        
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get
            {
                return _resCulture;
            }
            set
            {
                _resCulture = value;
            }
        }
    }
}
