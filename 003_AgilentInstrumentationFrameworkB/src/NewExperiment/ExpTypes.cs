/*
 * Screen controller for choosing an experiment type, hooked into the application framework through
 * AppBase overrides and event-broker subscriptions. On arriving from the previous form it closes
 * the shared progress dialog before the base handling runs. The six profile buttons share one
 * handler with an empty body. The templates button loads the "Template" form.
 */
using System;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.Bluejay.Bar;

namespace Agilent.Instrumentation.Framework.Bluejay.NewExperiment
{
    internal class ExpTypes: AppBase
    {
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // The dialog is closed before the base call, so it is gone by the time the base
            // handling for the incoming data runs.
            StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm(objParams);
        }

        public override void OnRecall_FromHistory(params object[] args)
        {
            base.OnRecall_FromHistory(args);
        }

        public override void OnLoad()
        {
            base.OnLoad();
        }

        public override void OnDispose()
        {
            base.OnDispose();
        }

        /// <summary>
        /// Six button-click topics are routed by name to this one method, so a renamed button needs
        /// its topic string changed here.
        /// </summary>
        [EventSubscription("ExpTypes.btnProfile3.Click", typeof(UserInterface))]
        [EventSubscription("ExpTypes.btnProfile1.Click", typeof(UserInterface))]
        [EventSubscription("ExpTypes.btnProfile2.Click", typeof(UserInterface))]
        [EventSubscription("ExpTypes.btnProfile4.Click", typeof(UserInterface))]
        [EventSubscription("ExpTypes.btnProfile6.Click", typeof(UserInterface))]
        [EventSubscription("ExpTypes.btnProfile5.Click", typeof(UserInterface))]
        public void Item_ClickEvent(object sender, System.EventArgs e)
        {
        }

        [EventSubscription("ExpTypes.btnOpenTemplates.Click", typeof(UserInterface))]
        public void OpenTemplates_ClickEvent(object sender, System.EventArgs e)
        {           
            // LoadForm picks the next form by this name, which must match a form the framework
            // knows.
            LoadForm("Template"); 
        }
    }
}
