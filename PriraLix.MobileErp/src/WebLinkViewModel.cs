/*
 * View model for a page showing one web link, with toolbar commands to share, to download (UWP
 * only) and to print. Init reads WebModelArguments. On UWP it shows a temporary local copy of the
 * URL, while originalUrl keeps the source for downloads. getPDF builds a local file at most once:
 * HTML pages are converted through the web service, server links are made absolute, then the file
 * is downloaded and a missing or empty result becomes null. Share and download pass that file to
 * IFileManagement. Print opens it, or falls back to downloading the URL to a temporary file.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{

	public class WebLinkViewModel : BaseViewModel
	{

		/// <summary>
		/// This is set only on UWP. Elsewhere it is null, so url_for_downloading falls back to
		/// Link.Url.
		/// </summary>
		private string originalUrl { get; set; }

		private string url_for_downloading
		{
			get => originalUrl ?? Link.Url;
		}

        string pdfFile;
		bool pdfConverted;
		private async Task<string> getPDF()
        {
			// A PdfFile given in the arguments, or any earlier attempt, returns at once. The flag
			// is set before the first await, so a call made during conversion returns the current
			// pdfFile, possibly null.
			if (pdfConverted || !String.IsNullOrEmpty(pdfFile))
				return pdfFile;
			pdfConverted = true;
			string url = url_for_downloading;
			bool htmlFileSource = !String.IsNullOrEmpty(UrlToShare) && (UrlToShare.EndsWith(".htm", StringComparison.OrdinalIgnoreCase)
				|| UrlToShare.EndsWith(".html", StringComparison.OrdinalIgnoreCase));
			if (!String.IsNullOrEmpty(UrlToShare))
			{
				Uri sourceUrl;
				if (htmlFileSource && Uri.TryCreate(UrlToShare, UriKind.Absolute, out sourceUrl) && !sourceUrl.IsFile)
				{
					url = UrlToShare;
				}
			}
			htmlFileSource = url.EndsWith(".htm", StringComparison.OrdinalIgnoreCase) || url.EndsWith(".html", StringComparison.OrdinalIgnoreCase);
			// Without a web service client the raw URL is downloaded unconverted.
			string link = htmlFileSource && WebServiceClient.INSTANCE != null ? (await WebServiceClient.INSTANCE.Html2PDF(url)) : url;
			if (WebServiceClient.IsServerFile(link))
				link = WebServiceClient.buildServerUri(link);
			if (String.IsNullOrEmpty(link))
				return null;
			pdfFile = App.INSTANCE != null ? (await App.INSTANCE.downloadFile(Title, link)) : null;
			// A download that is missing or has a size of 0 counts as failed.
			if (pdfFile == null || DependencyService.Get<IFileManagement>().GetFileSize(pdfFile) <= 0)
				pdfFile = null;
			return pdfFile;
		}

		WebLink _link;
		public WebLink Link
        {
			get => _link;
			set
			{
				_link = value;
				SetProperty(ref _link, value, nameof(Link));
			}
        }

		public WebLinkViewModel()
        {
        }

		public override void Init(object args)
		{
			base.Init(args);
			WebLink link = new WebLink();
			WebModelArguments extraArgs = args as WebModelArguments;
			// args must be a WebModelArguments; any other value leaves extraArgs null, and this
			// line throws.
			Title = extraArgs.Title;
			String url = extraArgs.Url;
			
			originalUrl = null;
			if (Device.RuntimePlatform == Device.UWP)
			{
				// create temporary local copy of URL
				url = DependencyService.Get<IFileManagement>().GetTempUrl(url);
				originalUrl = extraArgs.Url;
			}

			link.Url = url;
			pdfFile = extraArgs.PdfFile;
			UrlToShare = extraArgs.ShareUrl;
			Link = link;
			// This runs last because the toolbar reads Link through url_for_downloading, and it
			// also reads UrlToShare.
			InitToolbarItems();
		}

        private bool isShareDisallowed()
        {
			// App settings take precedence. Otherwise sharing is disallowed only when
			// StartCommands has a ShareRepRestricted column and some row holds 1. A missing table,
			// column or connection allows sharing.
			if (AppSettings.HasAppSettings)
				return !AppSettings.CanShareReports;
			BaseTable table = BaseTable.GetTable("StartCommands");
			if (table?.Columns == null || !table.Columns.Any(c => c.Name.Equals("ShareRepRestricted")))
				return false;
			Connection connection = Connection.ActiveConnection;
			if (connection == null)
				return false;
			return connection.ExecuteQuery("select 1 from StartCommands where ShareRepRestricted = 1", typeof(int)).Any();
        }

        protected override void InitToolbarItems()
        {
			base.InitToolbarItems();
			// Nothing is added when sharing is disallowed or the link is a local file of size 0 or
			// less. Share also needs UrlToShare, Download is UWP only, and Print is left out on
			// iOS.
			if (!isShareDisallowed() && !linkIsEmptyFile(url_for_downloading))
			{
				if (!String.IsNullOrEmpty(UrlToShare))
					ToolbarItems.Add(ShareCommand);
				if (Device.RuntimePlatform == Device.UWP)
					ToolbarItems.Add(DownloadFileCommand);
				if (Device.RuntimePlatform != Device.iOS)
					ToolbarItems.Add(PrintCommand);
			}
		}

		public String UrlToShare
		{
			get; private set;
		}

		Command _shareCommand;
		public Command ShareCommand
		{
			get
			{
				if (_shareCommand == null)
					_shareCommand = new Command()
					{
						MenuItemTitle = "Share",
						MenuItemIcon = "share",
						IsPrimary = true,
						MenuItemCommand = new Xamarin.Forms.Command(async () =>
						{
							// The loading popup covers the whole operation and is hidden even when
							// there is no file to share.
							PopupMenu.ShowLoading(Title + "...", false, true);
							
							string shareFile = await getSharedFile();

							if (!String.IsNullOrEmpty(shareFile))
								await DependencyService.Get<IFileManagement>().Share(shareFile, Title);

							PopupMenu.HideLoading();
						})
					};
				return _shareCommand;
			}
		}

		Command _downloadFileCommand;
		public Command DownloadFileCommand
		{
			get
			{
				if (_downloadFileCommand == null)
					_downloadFileCommand = new Command()
					{
						MenuItemTitle = "Download",
						MenuItemIcon = "downloadIcon",
						IsPrimary = true,
						MenuItemCommand = new Xamarin.Forms.Command(async () =>
						{
							string shareFile = await getSharedFile();
							await DependencyService.Get<IFileManagement>().SaveFileToLocalStorage(shareFile, Title);
						})
                    };
				return _downloadFileCommand;
			}
		}

		private async Task<string> getSharedFile()
        {
			// An image URL is shared directly, without PDF conversion.
			if (Peripherals.FileIsImage(UrlToShare))
				return UrlToShare;
			string file = await getPDF();
			//In UWP temporary files are deleted so link can have value, but file must be null in such case
			if (String.IsNullOrEmpty(file))
			{
				// The fallback order is the PDF file, then UrlToShare, then url_for_downloading.
				// With no PDF, an empty download URL or an empty local file gives null.
				if (String.IsNullOrEmpty(url_for_downloading) || linkIsEmptyFile(url_for_downloading))
					return null;
			}
			return !String.IsNullOrEmpty(file) ? file : (!String.IsNullOrEmpty(UrlToShare) ? UrlToShare : url_for_downloading);
		}

        private bool linkIsEmptyFile(string link)
        {
			IFileManagement fileMengement = DependencyService.Get<IFileManagement>();
			// Both callers pass url_for_downloading, so this is true only for a file URL whose
			// size is 0 or less.
			return fileMengement.IsFileUrl(link) && (fileMengement.GetFileSize(url_for_downloading) <= 0);
		}

		Command _printCommand;
		public Command PrintCommand
		{
			get
			{
				if (_printCommand == null)
					_printCommand = new Command()
					{
						MenuItemTitle = "Print",
						MenuItemIcon = "print",
						IsPrimary = true,
						MenuItemCommand = new Xamarin.Forms.Command(async () =>
						{
							string file = await getPDF();
							if (!String.IsNullOrEmpty(file))
								await DependencyService.Get<IFileManagement>().OpenFile(file);
							else
							{
								// With no PDF, url_for_downloading is fetched into a temporary
								// file named from it, and that file is opened.
								string localFileLink = await DependencyService.Get<IHttpClient>().DownloadFile(url_for_downloading, DependencyService.Get<IFileManagement>().TempFileName(url_for_downloading));
								await DependencyService.Get<IFileManagement>().OpenFile(localFileLink);
							}
						})
					};
				return _printCommand;
			}
		}

		ICommand _cancelCommand;
		public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new Xamarin.Forms.Command(async () =>
		{
			await OnCancel();
		}));

		async Task OnCancel()
		{
			await App.INSTANCE.NavigateBack();
		}
	}

	/// <summary>
	/// The setters are private, so values come only from the four-argument constructor; the
	/// parameterless one leaves every property null.
	/// </summary>
	public class WebModelArguments
	{
		public String Url { get; private set; }
		public String Title { get; private set; }
		public String PdfFile { get; private set; }
		public String ShareUrl { get; private set; }

		public WebModelArguments()
        {
        }

		public WebModelArguments(string url, string title, string pdfFile = null, string shareUrl = null)
		{
			Title = title; Url = url; PdfFile = pdfFile; ShareUrl = shareUrl;
		}
	}

}
