/*
 * Manages the on-disk image cache: shows current usage and file count, and lets the user change
 * the maximum size, clear the cache or pre-download images. On Init, image URLs are collected from
 * the active connection's tables, from URL columns that lists show. LoadImages hands those URLs to
 * ImageCache.LoadImages with index-based callbacks that mark each entry as loaded or failed and
 * recompute the progress ratio. When every entry has settled, a summary is shown and the state is
 * reset. The maximum size is stored under the imageCacheSize preference, which GetMaxCacheSize
 * reads back.
 */
namespace PriraLix.MobileErp
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows.Input;
	using Xamarin.Forms;
	using PriraLix.MobileErp.Models;

	public class ImageCacheViewModel : BaseViewModel
	{
		ICommand _setMaxSizeCmd, _clearCacheCmd, _loadImagesCmd;
		int maxCacheSize;
		double loadedRatio;
		/// <summary>
		/// Serializes the callbacks' progress updates and the end-of-run reset.
		/// </summary>
		object lockObj = new object();
		public override void Init(object args = null)
		{
			base.Init(args);
			Title = TranslateExtensions.translateDictKey("image_cache_title");
			updateUrls();
			MaxCacheSize = GetMaxCacheSize();
			HasFavoriteMenu = false;
		}

		public static int GetMaxCacheSize()
		{
			var value = Preference.GetValue("imageCacheSize");
			// A missing or non-numeric preference falls back to 250; for example "abc" gives 250.
			if (string.IsNullOrEmpty(value) || !int.TryParse(value, out int cacheSize))
				cacheSize = 250;
			return cacheSize;
		}

		public static void UpdateCurrentText()
		{
			// Refreshes the counters only when this page is the current view model; otherwise the
			// call does nothing.
			var current = App.INSTANCE?.CurrentViewModel as ImageCacheViewModel;
			current?.OnPropertyChanged(nameof(CurrentUsageText));
			current?.OnPropertyChanged(nameof(CurrentFileCountText));
		}

		public string CurrentUsage => ImageCache.GetCacheSize().ToString();
		public string CurrentFileCount => ImageCache.GetCacheFileCount().ToString();

		public string MaxSizeText => TranslateExtensions.translateDictKey("image_cache_max_size_text");
		public string ClearCacheText => TranslateExtensions.translateDictKey("image_cache_clear_cache_text");

		/// <summary>
		/// Includes MaxCacheSize, so this text is refreshed whenever that value changes.
		/// </summary>
		public string CurrentUsageText => string.Format(TranslateExtensions.translateDictKey("image_cache_current_usage_text"), CurrentUsage, MaxCacheSize);
		public string CurrentFileCountText => string.Format(TranslateExtensions.translateDictKey("image_cache_current_files_text"), CurrentFileCount);

		public string LoadImagesText => TranslateExtensions.translateDictKey("image_cache_load_text");

		public async Task LoadImages()
		{
			if (DependencyService.Get<ISystemMethods>().ConnectionAvaliable)
			{
				// The URLs keep the order of pictureUrls, so callback indexes point back into that
				// list.
				var urls = pictureUrls?.Select(pu => pu?.Url);
				if (urls == null || urls.Count() == 0)
					return;
				await ImageCache.LoadImages(urls, onSuccess, onError);
				OnPropertyChanged(nameof(CurrentUsageText));
				OnPropertyChanged(nameof(CurrentFileCountText));
			}
			else
				await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("no_internet_connection_warning_message"));
		}

		private void onError(System.Exception e, int index)
		{
			Logger.AddMessageToLog($"{e?.Message}\r\nwhile downloading {(pictureUrls != null && pictureUrls.Count > index ? pictureUrls[index] : null)}");
			var pu = pictureUrls[index];
			if (pu != null)
				pu.IsLoaded = false;
			calculateLoadedRatio();
		}

		private void onSuccess(int index)
		{
			var pu = pictureUrls != null && pictureUrls.Count > index ? pictureUrls[index] : null;
			if (pu != null)
				pu.IsLoaded = true;
			calculateLoadedRatio();
		}

		private void calculateLoadedRatio()
		{
			lock (lockObj)
			{
				// Ratio of settled entries (IsLoaded not null) to entries that have a URL; for
				// example, 3 settled out of 4 gives 0.75.
				LoadedRatio = (double)pictureUrls.Where(pu => !string.IsNullOrEmpty(pu.Url) && pu.IsLoaded.HasValue).Count() / (double)pictureUrls.Where(pu => !string.IsNullOrEmpty(pu.Url)).Count();
				if (LoadedRatio == 1)
				{
					OnPropertyChanged(nameof(CurrentUsageText));
					OnPropertyChanged(nameof(CurrentFileCountText));
					var errors = pictureUrls.Where(pu => pu.IsLoaded.HasValue && pu.IsLoaded.Value).Count();
					var successes = pictureUrls.Where(pu => pu.IsLoaded.HasValue && !pu.IsLoaded.Value).Count();
					string msg = string.Format(TranslateExtensions.translateDictKey("image_cache_finished_loading_msg"), (successes + errors), errors, successes);
					if (successes > 0)
					{
						var exampleErrors = pictureUrls.Where(pu => pu.IsLoaded.HasValue && !pu.IsLoaded.Value).Select(pu => pu.Url).Take(3).ToList();
						msg += "\n" + Translate.getTranslation("errors_for_example") + ": " + string.Join("\n", exampleErrors);
					}
					// Every entry goes back to unsettled and progress to 0, so the next load
					// starts fresh.
					foreach (var pu in pictureUrls)
						pu.IsLoaded = null;
					LoadedRatio = 0;
					App.INSTANCE.ShowError(msg, false);
				}
			}
		}

		public void ClearCache()
		{
			ImageCache.ClearCache();
			OnPropertyChanged(nameof(CurrentUsageText));
			OnPropertyChanged(nameof(CurrentFileCountText));
		}

		public ICommand SetMaxSizeCmd => _setMaxSizeCmd ?? (_setMaxSizeCmd = new Xamarin.Forms.Command(async () => await SetMaxCacheSize()));

		public ICommand ClearCacheCmd => _clearCacheCmd ?? (_clearCacheCmd = new Xamarin.Forms.Command(() => ClearCache()));

		public ICommand LoadImagesCmd => _loadImagesCmd ?? (_loadImagesCmd = new Xamarin.Forms.Command(async () => await LoadImages()));

		public async Task SetMaxCacheSize()
		{
			var dm = new PopupEntryDialogModel("image_cache_max_size_title", MaxCacheSize.ToString());
			var field = new Field(new Column { Name = "MaxCacheSize", Type = ColType.INTEGER });
			field.Value = MaxCacheSize;
			dm.BindingContext = field;

			// Any integer the dialog returns is saved and shown; ImageCache.ResetMaxCacheSize runs
			// even when the dialog returns nothing.
			var result = await dm.Present();

			if (result != null && int.TryParse(result.ToString(), out int newSize))
			{
				MaxCacheSize = newSize;
				Preference.UpdateValue("imageCacheSize", newSize.ToString());
			}
			ImageCache.ResetMaxCacheSize();
		}

		public int MaxCacheSize
		{
			get => maxCacheSize;
			set
			{
				SetProperty(ref maxCacheSize, value);
				OnPropertyChanged(nameof(CurrentUsageText));
			}
		}

		public double LoadedRatio
		{
			get => loadedRatio;
			set
			{
				SetProperty(ref loadedRatio, value);
			}
		}

		class CachedPicture
		{
			public string Url { get; set; }
			/// <summary>
			/// Null until a download finishes; then true for success and false for failure.
			/// </summary>
			public bool? IsLoaded { get; set; }
			public CachedPicture(string url)
			{
				Url = url;
				IsLoaded = null;
			}
		}

		List<CachedPicture> pictureUrls { get; set; }

		static string quoteIdentifier(string name)
		{
			// Wraps a name in double quotes and doubles any quote inside it, so a"b becomes
			// "a""b"; null becomes "".
			return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
		}

		private void updateUrls()
		{
			// Without an active, valid connection, pictureUrls keeps its previous value.
			if (Connection.IsActiveAndValid)
			{
				// Finds each table and URL-flagged column that some list built on that table shows
				// (ToShow = 1).
				var tables = Connection.ActiveConnection.ExecuteQuery(@"select distinct C.TableName, C.Name from TableColumn C where C.IsUrl = 1 and exists 
									(select 1 from ListItems LI, Lists L where L.BaseTableName = C.TableName and LI.ListName = L.ListName and LI.ColumnName = C.Name and LI.ToShow = 1) ;",
							typeof(string), typeof(string))?.Select(
													res => new Tuple<string, string>(res[0] as string, res[1] as string)).Distinct()?.ToList() ?? new List<Tuple<string, string>>();

				pictureUrls = new List<CachedPicture>();
				foreach (var table in tables)
				{
					// Each such column adds its distinct non-empty values.
					pictureUrls = pictureUrls.Union(
							Connection.ActiveConnection.ExecuteQuery($"select distinct {quoteIdentifier(table.Item2)} from {quoteIdentifier(table.Item1)} where {quoteIdentifier(table.Item2)} <> '';", typeof(string))?.Select(
													r => new CachedPicture(r[0] as string))
								).ToList();
				}
				// Keeps only entries whose URL starts with http or is a server file, and that
				// Peripherals.FileIsImage accepts.
				pictureUrls = pictureUrls.Where(p => {
					if (!string.IsNullOrEmpty(p.Url))
						return ((p.Url.StartsWith("http") || WebServiceClient.IsServerFile(p.Url)) && Peripherals.FileIsImage(p.Url));
					return false;
				}).ToList();
			}
		}
	}
}
