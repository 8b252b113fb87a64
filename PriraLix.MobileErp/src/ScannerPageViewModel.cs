/*
 * View model for the barcode scanner page. It sets the toolbar flags and title and passes a
 * scanned value back through Entity.ReturnResult, or null when cancelled.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class ScannerPageViewModel : BaseViewModel
    {
        private string _returnValue;
        public string ReturnValue
        {
            get { return _returnValue; }
            set { SetProperty(ref _returnValue, value); }
        }
        public ScannerPageViewModel()
        {
            HasBackButton = true;
            HasFavoriteMenu = false;
            HasTitleOnToolbar = true;
            Title = "Barcode scanner";
        }

        public override void Init(object args = null)
        {
            base.Init(args);
        }

        public ICommand CancelCommand
        {
            get
            {
                // Each read of the property creates a new command; cancelling returns null as the
                // result.
                return new Xamarin.Forms.Command(async () =>
                {
                    await Entity.ReturnResult(null);
                });
            }
        }

        internal void ReturnResult(string result)
        {
            // If Entity is null, the result is dropped.
            this.Entity?.ReturnResult(result);
        }
    }
}
