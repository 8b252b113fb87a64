/*
 * Backs an image editing page: Init takes the page's title and source image and turns off the back
 * button and favorites menu, and the OK and Cancel commands end editing. OK copies the file named
 * by EditedFile into a new temp file and puts that path in Entity.ReturnValue, while Cancel sets
 * ReturnValue to null.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using PriraLix.MobileErp.Models;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Plugin.Permissions;
using Newtonsoft.Json.Converters;
using Xamarin.Essentials;
using System.Windows.Input;

namespace PriraLix.MobileErp
{
    public class ImageEditorViewModel : BaseViewModel
    {
		string _source;
		public string Source
		{
			get { 
				return _source; 
			} 
			set 
			{ 
				SetProperty(ref _source, value); 
			}

		}

		string _editedFile;
		public string EditedFile
		{
			get { 
				return _editedFile; 
			} 
			set 
			{ 
				SetProperty(ref _editedFile, value); 
			}

		}

        public OkCancelMode OkCancelMode = OkCancelMode.Cancel;
		
		public ImageEditorViewModel()
        {
        }

		public override void Init(object args)
        {
            base.Init(args);

			// Any args that is not an ImageEditorPage leaves Title null and Source unchanged.
			Title = (args as ImageEditorPage)?.Title;

			if(args is ImageEditorPage editor)
				Source = editor.Source;
			
			HasBackButton = false;
			HasFavoriteMenu = false;
		}

		protected override void InitToolbarItems()
        {
		}

		protected override void ReinitRecordCommands()
        {
		}

		ICommand _editOkCommand;
		public ICommand EditOkCommand
		{ 
			get => _editOkCommand ?? (_editOkCommand =  new Xamarin.Forms.Command(
				() => {
					stopEdit(true);
				})); 
		}

		ICommand _editCancelCommand;
		public ICommand EditCancelCommand
		{ 
			get => _editCancelCommand ?? (_editCancelCommand =  new Xamarin.Forms.Command(
				() => {
					stopEdit(false);
				})); 
		}

		/// <summary>
		/// The temp name gets EditedFile's extension appended unless it already ends with it, e.g.
		/// a temp name tmp42 and an edited file with extension .png give tmp42.png; because of the
		/// copy, the returned path does not point at EditedFile itself.
		/// </summary>
		protected bool stopEdit(bool isOk)
        {
			if (isOk)
			{
				var fileMan = DependencyService.Get<IFileManagement>();
				var ext = WebServiceClient.getUriExtension(EditedFile);
				var fileName = fileMan.TempFileName();
				if (!fileName.EndsWith(ext))
					fileName += ext;
				fileMan.CopyFile(EditedFile, fileName);

				this.Entity.ReturnValue = fileName;
			}
			else
				this.Entity.ReturnValue = null;
			return isOk;
		}
	}
}
