/*
 * Initialization panel that adds no behaviour of its own beyond closing any open progress dialog
 * when it loads. The data and visibility overrides pass straight to the base, and the visibility
 * call forwards only the flag.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.SubPanel
{
    #region Using Directives


    using Agilent.Instrumentation.Framework.Bluejay.Bar;
    using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
    using Agilent.Instrumentation.Framework.Core;
    using Agilent.Instrumentation.Framework.Core.Exceptions;
    using Agilent.Instrumentation.Framework.Core.UIControlBase;

    using App = Agilent.Instrumentation.Framework.Core.App;

    #endregion

	internal class Initialization : App.AppBase
	{
        #region Public Overrides

		/// <summary>
		/// The progress dialog is closed before the base load so it does not stay open over this
		/// panel.
		/// </summary>
		public override void OnLoad()
		{
            //Close progress dialog.
            StaticControl.Instance.CloseProgressDialog();

            base.OnLoad();
		}

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
             base.OnDataFromPreviousForm(objParams);
        }

        public override void OnContainerVisible(bool Visible, params object[] objParams)
        {
            base.OnContainerVisible(Visible);
        }

        #endregion
	}
}
