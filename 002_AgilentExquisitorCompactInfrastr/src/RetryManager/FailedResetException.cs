/*
 * Exception carrying a message, the exception it wraps, and a constant error name.
 */
using System;

namespace Agilent.Exquisitor.Compact.Infrastructure.RetryManager
{
	public class FailedResetException : Exception
	{
		public FailedResetException(string message, Exception ex) : base(message, ex) { }

		/// <summary>
		/// Same for every instance, whatever the message.
		/// </summary>
		public string ErrorName { get { return "FAILED_RESET"; } }
	}
}
