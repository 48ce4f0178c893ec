/*
 * Bundles an error's event arguments with an AutoResetEvent so both can be passed around as one
 * object. The constructor fills both through the public read-write properties, and either can be
 * replaced later.
 */
using Agilent.Exquisitor.Compact.Infrastructure;
using System.Threading;

namespace Agilent.Instrumentation.Framework.Bluejay.RunPage
{
  public class RunTimeErrorInfo
  {
    private ErrorDelegatedEventArgs m_errorDelegatedEventArgs;
    private AutoResetEvent m_autoResetEvent;

    public ErrorDelegatedEventArgs ErrorDelegatedEventArgs
    {
      get { return m_errorDelegatedEventArgs; }
      set { m_errorDelegatedEventArgs = value; }
    }

    public AutoResetEvent AutoResetEvent
    {
      get { return m_autoResetEvent; }
      set { m_autoResetEvent = value; }
    }

    public RunTimeErrorInfo(ErrorDelegatedEventArgs args, AutoResetEvent autoResetEvent)
    {
      ErrorDelegatedEventArgs = args;
      AutoResetEvent = autoResetEvent;
    }
  }
}
