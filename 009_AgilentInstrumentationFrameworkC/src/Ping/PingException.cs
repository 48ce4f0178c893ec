using System;

namespace Agilent.Instrumentation.Framework.Comm.Ping
{
   /// <summary>
   ///	<para>The exception that is thrown when an exception is raised during transmission
   ///	    of an echo message.</para>
   /// </summary>
	/// <remarks>
	/// Consult the definition of InnerException for additional info. InnerException wraps inner exception
	///		messages that were captured when attempting to send or receive an echo message.
	/// </remarks>
   public class PingException : Exception 
   {
       /// <summary>
        /// Constructs a PingException.
       /// </summary>
        public PingException(string message) : base(message) 
        {
        }

       /// <summary>
       /// Constructs a PingException, wrapping another exception.
       /// </summary>
        public PingException(string message, Exception innerException) : base(message, innerException) 
        {
        }
   }
}
