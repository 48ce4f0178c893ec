/*
 * A form page that adds only one step to its AppBase lifecycle: when data arrives from the
 * previous form, it first closes the shared progress dialog and then passes the parameters on
 * unchanged.
 */
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Exceptions;

namespace Agilent.Instrumentation.Framework.Bluejay
{
    class InstrumentDiagnostic : AppBase
    {
        public override void OnLoad()
        {
            base.OnLoad();
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            Bar.StaticControl.Instance.CloseProgressDialog();

            base.OnDataFromPreviousForm(objParams);

        }


        public override void OnDispose()
        {

            base.OnDispose();
        }

    }
}
