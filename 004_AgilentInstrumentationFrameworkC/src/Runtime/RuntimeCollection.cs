namespace Agilent.Instrumentation.Framework.Core.Runtime
{
	/// <summary>
	/// Runtime App collection
	/// </summary>
	internal class RuntimeCollection
	{
	}
}
