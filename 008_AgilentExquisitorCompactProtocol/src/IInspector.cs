/*
 * Contract for an observer that is told of completed operations and writes log text through a
 * settable output delegate.
 */
using System;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.ProtocolServices
{
	public interface IInspector
	{
		void OnOperationCompleted(Operation operation);

		Action<string> LogOutput { get; set; }

		void Log(string data);
	}
}
