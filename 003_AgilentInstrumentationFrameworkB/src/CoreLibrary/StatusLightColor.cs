using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;

namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    /// <summary>    
	/// Class Name:     StatusLightColor
	/// Date:           13 May 2011    
	/// History:        06 Jun 2011 - Initial relase
	/// </summary>
    public enum StatusLightColor
    {       
        /// <summary>
        /// None is 0, so an uninitialised value means no colour.
        /// </summary>
        None = 0,
        White = 1,
        Red = 2,
        Blue = 3,
        Green = 4,
    }
}
