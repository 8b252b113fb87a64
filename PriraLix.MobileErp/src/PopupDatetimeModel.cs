/*
 * Date/time picker popup model. It carries the column type, the current value and spinner
 * settings, and it expects a returned result.
 */
using System;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    public class PopupDatetimeModel : PopupBaseModel
    {
        public PopupDatetimeModel(ColType type, DateTime? currentValue, string title, bool isSpinner = false, int spinnerTimeInterval = 1)
        {
            // An empty or null title is logged and replaced with an empty string. Any other title
            // is stored as given, without translation.
            if (string.IsNullOrEmpty(title))
            {
                Logger.AddMessageToLog("PopupDate title is empty", false, false, false);
                title = string.Empty;
            }

            HasReturnTask = true;
            Title = title;
            ColType = type;
            CurrentValue = currentValue;
            Items = null;
            IsSpinner = isSpinner;
            SpinnerTimeInterval = spinnerTimeInterval;
        }

        public ColType ColType { get; set; }
        public DateTime? CurrentValue { get; set; }

        public override Type GetViewModelType() => typeof(PopupDatetimeViewModel);
        public bool IsSpinner { get;set; }
        public int SpinnerTimeInterval { get;set; }
    }
}
