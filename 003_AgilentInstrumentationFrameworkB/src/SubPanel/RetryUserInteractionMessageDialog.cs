using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using System;
using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Bluejay.SubPanel
{
    /// <summary>
    /// Class RetryUserInteractionMessageDialog.
    /// </summary>
    /// <seealso cref="Agilent.Instrumentation.Framework.Core.App.AppBase" />
    internal class RetryUserInteractionMessageDialog : AppBase
    {
        /// <summary>
        /// Called when [load].
        /// </summary>
        public override void OnLoad ()
        {
            // The progress dialog is closed before the base load, so it does not stay over the
            // Retry/Skip/Abort prompt.
            StaticControl.Instance.CloseProgressDialog();
            base.OnLoad();
        }

        /// <summary>
        /// Event handler for the Retry button click event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        [EventSubscription("RetryUserInteractionMessageDialog.RetryButton.Click", typeof(UserInterface))]
        public void RetryButton_OnClick(object sender, EventArgs e)
        {
            // The caller receives DialogResult.Retry and decides what to repeat.
            this.CloseDialog(DialogResult.Retry);
        }
                /// <summary>
        /// Event handler for the Skip button click event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        [EventSubscription("RetryUserInteractionMessageDialog.SkipButton.Click", typeof(UserInterface))]
        public void Skip_OnClick(object sender, EventArgs e)
        {
            // Skip is reported as DialogResult.Ignore, so callers must test for Ignore. No
            // dedicated Skip result exists.
            this.CloseDialog(DialogResult.Ignore);
        }
        /// <summary>
        /// Event handler for the Abort button click event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        [EventSubscription("RetryUserInteractionMessageDialog.AbortButton.Click", typeof(UserInterface))]
        public void Abort_OnClick(object sender, EventArgs e)
        {
            // Abort maps directly to DialogResult.Abort.
            this.CloseDialog(DialogResult.Abort);
        }
    }
}
