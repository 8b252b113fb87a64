/*
 * Shows one image in a centred modal popup with a Cancel button, a share button in the title bar
 * and, on UWP, a save button. Init takes the image path from a PopupImageModel and resolves server
 * paths to a URI before storing it in ImageSource. The share and save commands are built on first
 * read and then cached. Each reads ImageSource when it runs, so it uses whatever value is current
 * then, and both pass Title along with the image.
 */
using Xamarin.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Windows.Input;

namespace PriraLix.MobileErp
{
    public class PopupImageViewModel : PopupBaseViewModel
    {
        /// <summary>
        /// Backing fields for the lazily created share and save commands, which are reused on every
        /// later read.
        /// </summary>
        ICommand _shareCommand;
        ICommand _searchCommand;
        
        public override OkCancelMode ButtonsMode => OkCancelMode.Cancel;
        public override PopupPosition Position => PopupPosition.Center;
        /// <summary>
        /// A new command is built on each read, and CancelButtonCommand reads this property, so
        /// Cancel also gets a fresh command each time.
        /// </summary>
        public override ICommand OkButtonCommand => new Xamarin.Forms.Command(async () => {
            await MyModel.ReturnResult(null);
        });
        /// <summary>
        /// Ok and Cancel both close the popup with null.
        /// </summary>
        public override ICommand CancelButtonCommand => OkButtonCommand;
        public override ICommand TitleButtonCommand
        {
            get
            {
                if (_shareCommand == null)
                {
                    _shareCommand = new Xamarin.Forms.Command(async () => {
                        // Share and save do nothing while there is no image.
                        if (ImageSource!=null)
                        {
                            await DependencyService.Get<IFileManagement>().Share(ImageSource, Title);
                        }
                    });
                }
                return _shareCommand;
            }
        }

        public override string TitleButtonIcon => "share";
        public override bool TitleButtonVisible => true;
        /// <summary>
        /// Saving is offered only on UWP.
        /// </summary>
        public override bool SearchButtonIsVisible => Device.RuntimePlatform == "UWP";
        public override string SearchButtonIcon => "downloadIcon";
        public override ICommand SearchButtonCommand
        {
            get
            {
                if (_searchCommand == null)
                {
                    _searchCommand = new Xamarin.Forms.Command(async () => { 
                        if (ImageSource != null)
                        {
                            await DependencyService.Get<IFileManagement>().SaveFileToLocalStorage(ImageSource, Title);
                        }
                    });
                }
                return _searchCommand;
            }
        }

        string _imageSource;
        public string ImageSource { get => _imageSource; set => SetProperty(ref _imageSource, value); }

        public override void Init(object args = null)
        {
            base.Init(args);
            // If args is not a PopupImageModel, model is null, and the ?. reads below pass null on
            // instead of throwing.
            var model = args as PopupImageModel; 
            IsModal = true;
            // Server files need an async URI build on the main thread. Until it finishes,
            // ImageSource keeps its old value, and share or save are skipped if that value is
            // null.
            if (WebServiceClient.IsServerFile(model?.ImageSource))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    string uri = await WebServiceClient.buildServerUriAsync(model?.ImageSource);
                    // The value is set inside the main-thread callback, so the bound image updates
                    // once the URI is ready.
                    ImageSource = uri;
                });
            }
            else
            {
                ImageSource = model?.ImageSource;
            }
            HasBackButton = false;
            HasFavoriteMenu = false;
        }
    }
}
