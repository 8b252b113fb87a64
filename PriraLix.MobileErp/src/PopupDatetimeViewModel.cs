/*
 * Date or time picker popup. Init takes the column type, the starting value (device current time
 * when none is given) and the spinner settings from a PopupDatetimeModel. For time spinners it
 * rounds the start time to the spinner interval. OK returns CurrentValue, Cancel returns null, the
 * title button returns an empty string, and the search button returns DateTime.Now. Callers
 * therefore must check the type of the result; the search button is hidden for time columns.
 */
using Xamarin.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    public class PopupDatetimeViewModel : PopupBaseViewModel
    {
        public override void Init(object args = null)
        {
            base.Init(args);
            IsModal = true;
            var popupDateTimeModel = args as PopupDatetimeModel;
            Type = popupDateTimeModel.ColType;
            CurrentValue = popupDateTimeModel.CurrentValue ?? DependencyService.Get<IFileManagement>().DeviceCurrentTime;
            IsSpinner = popupDateTimeModel.IsSpinner;
            SpinnerTimeInterval = popupDateTimeModel.SpinnerTimeInterval;
            // An interval of 1 or less leaves the minutes as they are.
            if (IsSpinner && Type == ColType.Time && SpinnerTimeInterval > 1)
            {
                CurrentValue = updateTimeForSpinner(CurrentValue, SpinnerTimeInterval);
            }
        }

        public ColType Type { get; set; }
        public bool IsTime => Type == ColType.Time;
        public bool IsSpinner { get; set; }
        public int SpinnerTimeInterval { get; set; }

        public DateTime CurrentValue { get; set; }
        public override OkCancelMode ButtonsMode => OkCancelMode.OkCancel;
        public override PopupPosition Position => PopupPosition.Center;
        public override ICommand OkButtonCommand => new Xamarin.Forms.Command(async () =>
        {
            await MyModel.ReturnResult(CurrentValue);
        });

        public override ICommand CancelButtonCommand => new Xamarin.Forms.Command(async () =>
       {
           await MyModel.ReturnResult(null);
       });

        public override ICommand TitleButtonCommand => new Xamarin.Forms.Command(async () =>
        {
            await MyModel.ReturnResult(string.Empty);
        });

        public override bool TitleButtonVisible => true;

        public override ICommand SearchButtonCommand => new Xamarin.Forms.Command(async () =>
        {
            await MyModel.ReturnResult(DateTime.Now);
        });

        public override bool SearchButtonIsVisible => !IsTime;
        public override string SearchButtonIcon => "calendarNow";

        /// <summary>
        /// Rounds minutes to the nearest multiple of the interval and drops seconds by rebuilding
        /// from the date. Interval 15: 10:07 gives 7/15 = 0.47, which rounds to 0, so 10:00; 10:53
        /// gives 3.53, which rounds to 4, so 60 minutes roll over to 11:00. Math.Round rounds
        /// halves to even, so interval 10 at 25 minutes gives 2.5, which rounds to 2, so 20. At
        /// 23:58 the result is 24:00, which lands on the next day.
        /// </summary>
        private DateTime updateTimeForSpinner(DateTime val, int interval)
        {
            var mins = val.Minute;
            var hrs = val.Hour;
            if (mins != interval)
            {
                mins = (int)(interval * Math.Round(((double)mins / (double)interval)));
                if (mins > 59)
                {
                    hrs++;
                    mins = 0;
                }
            }
            return val.Date.AddHours(hrs).AddMinutes(mins);
        }
    }
}
