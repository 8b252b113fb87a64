/*
 * Crash-report dialog model. It builds an OK/Cancel dialog that is not a warning, with the given
 * title and message. It passes false for removeUrl, so a link found in the message is exposed raw
 * through WebAddressURL and WebAddressText. The dialog is shown through the crash dialog view
 * model.
 */
using System;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    public class PopupCrashDialogModel : PopupDialogModel
    {
        const string crashReportLabel = "crash_report_label";
        const string crashReportTitle = "crash_report_title";

        public PopupCrashDialogModel(string title, string message)
            : base(message, false, title, OkCancelMode.OkCancel, false)
        {}

        public override Type GetViewModelType() => typeof(PopupCrashDialogViewModel);
    }
}
