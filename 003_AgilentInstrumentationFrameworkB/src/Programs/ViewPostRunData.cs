/*
 * Closes the shared progress dialog each time the page is entered from another form, then passes
 * the parameters to AppBase.
 */
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Core.App;

namespace Agilent.Instrumentation.Framework.Bluejay.Programs
{
    class ViewPostRunData : AppBase
    {
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            StaticControl.Instance.CloseProgressDialog();

            base.OnDataFromPreviousForm(objParams);
        }
    }
}
