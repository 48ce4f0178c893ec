using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Core.Runtime
{
	/// <summary>
	/// Runtime Loader Singleton class
	/// </summary>
	internal class RuntimeLoader
	{
	}
}
