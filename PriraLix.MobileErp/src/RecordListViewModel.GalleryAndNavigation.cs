using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PriraLix.MobileErp.Models;
using Plugin.Media.Abstractions;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Position = Xamarin.Forms.Maps.Position;

namespace PriraLix.MobileErp
{
	public partial class RecordListViewModel : BaseViewModel, IScanHandle
	{
		/// <summary>
		/// Produces NoImage and ImageOnSide entries, then one ImageUp entry per cell count from 1
		/// to galleryMaxCellsNumber; with a maximum of 3 that gives five entries, the last three
		/// titled "1", "2" and "3".
		/// </summary>
		private List<CommandLink> createGalleryItems()
		{
			List<CommandLink> items = new List<CommandLink>();
			items.Add(createViewImageOnelineOptionCommand(GalleryViewMode.NoImage, Translate.getTranslation(galleryNoImage)));
			items.Add(createViewImageOnelineOptionCommand(GalleryViewMode.ImageOnSide, Translate.getTranslation(galleryImageOnSide)));
			// i holds the maximum and num counts from 1 up to it inclusive, so a maximum of zero
			// or less adds no ImageUp entries.
			for (int i = galleryMaxCellsNumber, num = 1; num <= i; num++)
			{
				items.Add(createViewImageOnelineOptionCommand(GalleryViewMode.ImageUp, num.ToString()));
			}
			return items;
		}
		/// <summary>
		/// For ImageUp the title is the cell count, so "1" gets the single-cell text, "3" becomes
		/// "3 " plus the cells-in-row text, and the icon becomes "3cellIcons". ImageUp commands
		/// pass the count as a string with -1, other modes pass null with 1, so setCellsNumber
		/// parses the string for ImageUp and uses 1 otherwise.
		/// </summary>
		private CommandLink createViewImageOnelineOptionCommand(GalleryViewMode mode, string title)
		{
			return new CommandLink
			{
				Name = title,
				MenuItemTitle = mode == GalleryViewMode.ImageUp ? ("1".Equals(title)? Translate.getTranslation(galleryOneCellInRowText) : title + " " + Translate.getTranslation(galleryCellsInRowText)) : title,
				Icon = mode == GalleryViewMode.ImageUp ? title + "cellIcons" : (mode == GalleryViewMode.ImageOnSide ? "sideCellIcons" : "noCellIcons"),
				MenuItemCommand = new Xamarin.Forms.Command(() => updateImageOptionState(mode, mode == GalleryViewMode.ImageUp ? title : null, mode == GalleryViewMode.ImageUp ? -1 : 1)),
				AddSeparatorAfter = mode != GalleryViewMode.ImageUp,
				LinkOrder = 3
			};
		}
		private void updateImageOptionState(GalleryViewMode mode, string cellNumberStr, int cellNumber)
		{
			// Returns only when the mode is unchanged and either it is not ImageUp or the count
			// parses to the current CellsInRow. For example, with ImageUp at 2 cells, picking "2"
			// returns and picking "3" continues; a null count string never parses, so an unchanged
			// ImageUp still continues.
			if (!(mode != GalleryImageState || (mode == GalleryViewMode.ImageUp) && (!int.TryParse(cellNumberStr, out int num) || num != CellsInRow))) return;

			dontMarkLastVisible = true;
			// Blocks HasToRestoreUserImageSettings while the new layout is applied; the flag is
			// cleared again before the rebuild.
			donotRestoreImageState = true;
			// The count is set before the mode so that updateListGalleryViewMode can cap it when
			// switching to ImageOnSide.
			setCellsNumber(cellNumberStr, cellNumber);
			updateListGalleryViewMode(mode);
			donotRestoreImageState = false;
			QuickRebuild();
		}

		/// <summary>
		/// Applies a layout for display only. The stored count and mode are read first, then the
		/// change is applied (which writes both preferences), then the earlier values are written
		/// back.
		/// </summary>
		public void SetManualImageState(GalleryViewMode state, int num)
		{
			if (!HasPicture) return;
			var cellsNum = Preference.GetValue(listGalleryCellsNumberState, null, galleryStateCellsNumberKey);
			var mode = Preference.GetValue(listGalleryViewModeState, null, galleryViewModeKey);
			// A null count string makes setCellsNumber use num directly.
			updateImageOptionState(state, null, num);
			Preference.UpdateValue(listGalleryCellsNumberState,cellsNum);
			Preference.UpdateValue(listGalleryViewModeState,mode);
		}

		/// <summary>
		/// Re-applies the stored user layout when it differs from the current one. Stored mode
		/// strings are matched against enum names, and any other text falls back to NoImage.
		/// </summary>
		public void HasToRestoreUserImageSettings()
		{
			if (donotRestoreImageState) return;
			var cellsNum = Preference.GetValue(listGalleryCellsNumberState, null, galleryStateCellsNumberKey);
			var mode = Preference.GetValue(listGalleryViewModeState, null, galleryViewModeKey);
			if (cellsNum == null || mode == null) return;
			if (cellsNum.Equals(CellsInRow.ToString()) && mode.Equals(GalleryImageState.ToString())) return;
			// An unparsable count leaves num at 0, which setCellsNumber turns into 1.
			int.TryParse(cellsNum, out int num);
			var newMode = (mode.Equals(GalleryViewMode.ImageOnSide.ToString())) ? GalleryViewMode.ImageOnSide :
				mode.Equals(GalleryViewMode.ImageUp.ToString()) ? GalleryViewMode.ImageUp :
				GalleryViewMode.NoImage;
			// Queued on the main thread rather than run inline, because SetManualImageState ends
			// in a list rebuild.
			Device.BeginInvokeOnMainThread(() => SetManualImageState(newMode, num));
		}

		/// <summary>
		/// A non-null string takes precedence over num, and a failed parse yields 0. Values outside
		/// 1..galleryMaxCellsNumber become 1, not the maximum: with a maximum of 4, "5" gives 1.
		/// </summary>
		private void setCellsNumber(string stringNumber, int num) {
			int number = 0;
			if (stringNumber != null) int.TryParse(stringNumber, out number); else number = num;
			number = (number > 0 && number <= galleryMaxCellsNumber) ? number : 1;
			CellsInRow = number;
			Preference.UpdateValue(listGalleryCellsNumberState, number.ToString());
		}

		/// <summary>
		/// Only for tile lists, and only when neither preference holds a value, it seeds ImageUp
		/// with two cells per row.
		/// </summary>
		private void setDefaultGalleryState()
		{
			if (RecList.ListType != ListType.TileList) return;
			var cellsNum = Preference.GetValue(listGalleryCellsNumberState, null, galleryStateCellsNumberKey);
			var state = Preference.GetValue(listGalleryViewModeState, null, galleryViewModeKey);
			if (!string.IsNullOrEmpty(cellsNum) || !string.IsNullOrEmpty(state)) return;
			Preference.UpdateValue(listGalleryViewModeState, GalleryViewMode.ImageUp.ToString());
			Preference.UpdateValue(listGalleryCellsNumberState, "2");
		}

		/// <summary>
		/// Switching to ImageOnSide caps the cell count at 1 on phones and 3 on other idioms. For
		/// example, a phone at 2 cells drops to 1, while a tablet at 2 keeps 2.
		/// </summary>
		private void updateListGalleryViewMode(GalleryViewMode state)
		{ 
			if (GalleryImageState == state) return;
			int num = Device.Idiom == TargetIdiom.Phone ? 1 : 3;
			if (state == GalleryViewMode.ImageOnSide && CellsInRow > num) {
				setCellsNumber(null, num);
			}
			GalleryImageState = state;
			Preference.UpdateValue(listGalleryViewModeState, state.ToString());
		}

		public bool NavigationEnabled
		{
			get
			{				
				// Computed on first read and cached, so later changes to RecList columns or type
				// are not picked up. It requires a list that is neither Gallery nor Index and that
				// has both a latitude and a longitude column.
				if ((navigationEnabled == null || !navigationEnabled.HasValue))
					navigationEnabled = RecList.ListType != ListType.Gallery &&
					RecList.ListType != ListType.Index && RecList.Columns.FirstOrDefault(col => col.IsLatitude) != null &&
					RecList.Columns.FirstOrDefault(col => col.IsLongitude) != null;
				return navigationEnabled.Value;
			}
				
		}
		/// <summary>
		/// Each read creates a new CommandLink, but all of them share the single cached
		/// showNavigationOptions command.
		/// </summary>
		private ICommandMenuItem navigationCmd
		{
			get
			{
				return new CommandLink
				{
					Name = "Map",
					Icon = "Map",
					MenuItemTitle = Translate.getTranslation("map_icon_title"),
					MenuItemIcon = "map",
					MenuItemCommand = showNavigationOptions,
					MenuItemCommandParameter = null,
					CmdType = CommandType.List,
					IsPrimary = true,
					LinkOrder = 5
				};
			}
		}
		/// <summary>
		/// Set by getOptimalRoute to the device's last known position, which is also the route's
		/// end point.
		/// </summary>
		public Position DestinationPosition { get; private set; }

		private Xamarin.Forms.Command _showNavigationOptions { get; set; }
		/// <summary>
		/// Built once. The option list is created up front and reused on every tap. In design mode
		/// the design menu is shown instead, and without location permission nothing is presented.
		/// </summary>
		private Xamarin.Forms.Command showNavigationOptions
		{
			get
			{
				if (_showNavigationOptions != null) return _showNavigationOptions;
				var items = createNavigationOptions();
				return _showNavigationOptions = new Xamarin.Forms.Command(async () =>
				{
					if (DesignModeEnabled)
					{
						DesignShowMenuOfType(CommandLinkType.List);
						return;
					}
					if (!await PermissionsCheck.CheckLocationPermissionsAsync()) return;
					PopupMenuModel popupMenu = new PopupMenuModel(
						items,
						Translate.getTranslation("navigation_options_title"),
						RecList?.ParentRecord);
					if (popupMenu != null) await popupMenu.Present();
				});
			}
		}

		/// <summary>
		/// Six options on every platform, plus the Google Maps export on Android only.
		/// </summary>
		private IEnumerable<ICommandMenuItem> createNavigationOptions()
		{
			var list = new List<ICommandMenuItem>();
			list.Add(createCommand(Translate.getTranslation(sortDistance), new Xamarin.Forms.Command(() => sortItemsByDistance())));
			list.Add(createCommand(Translate.getTranslation(sortOptimal), new Xamarin.Forms.Command(async () => await sortItemsByOptimalRoute())));
			list.Add(createCommand(Translate.getTranslation(sortRegular), new Xamarin.Forms.Command(() => rebuildItems(false, null, false))));
			list.Add(createCommand(ShowMap.ShowOnMapCommandTitle, new Xamarin.Forms.Command(async () => await showPositionOnMapCmd())));
			list.Add(createCommand(Translate.getTranslation(navigationRoute), new Xamarin.Forms.Command(async () => await showNavigationRouteCmd())));
			list.Add(createCommand(Translate.getTranslation(routeByTime), new Xamarin.Forms.Command(async () => await showRouteByTime())));
			if (Device.RuntimePlatform == Device.Android)
				list.Add(createCommand(Translate.getTranslation(exportToGoogleMaps), new Xamarin.Forms.Command(async () => await exportPositionsToGoolgeMaps())));
			return list;
		}
		private Command createCommand(string title, Xamarin.Forms.Command cmd)
		{
			return new Command() { MenuItemTitle = title, MenuItemCommand = cmd };
		}

		/// <summary>
		/// Shared entry for other callers. It fails with a shown error when maps are unavailable,
		/// no GPS fix exists, or no record has a valid position. Otherwise it draws a line through
		/// the valid records in the given order, without adding the current position.
		/// </summary>
		internal static async Task<bool> ShowRouteByTime(string title, List<ListRecord> itemsList, bool ignoreDetails = false, bool ignoreNavigation = false)
		{
			string err;
			var mgr = DependencyService.Get<INavigationManager>();
			if (!mgr.IsMapAvaliable(out err))
			{
				await Record.ShowMapIsNotAvailableMessage(err);
				return false;
			}
			if (App.INSTANCE.LastKnownPosition == null) 
			{
				App.INSTANCE.ShowError(ShowMap.NoGPSError);
				return false;
			}
			List<ListRecord> all = itemsList.Where(r => r.GeoPositionIsValid()).ToList();
			if (all == null || all.Count == 0)
			{
				App.INSTANCE.ShowError(ShowMap.LocationsNotAvaliableError);
				return false;
			}
			List<Models.Position> directionPoints = all.Select(r => new Models.Position()
			{
				Longitude = (double)r.GeoPosition.Value.Longitude,
				Latitude = (double)r.GeoPosition.Value.Latitude
			}).ToList();
			ShowMap show = new ShowMap(all, title)
			{
				DirectionLines = directionPoints,
				AddCurrentPosition = false, IgnorePinDetails = ignoreDetails, IgnorePinNavigate = ignoreNavigation
			};
			await App.INSTANCE.NavigateTo<ShowMapViewModel>(show);
			return true;
		}

		private async Task showRouteByTime()
		{
			if (!canShowMap()) return;
			List<ListRecord> all = Items.Where(canDrawOnRoute).ToList();
			if (all == null || all.Count == 0)
			{
				App.INSTANCE.ShowError(ShowMap.LocationsNotAvaliableError);
				return;
			}
			List<Models.Position> directionPoints = all.Select(r => new Models.Position()
			{
				Longitude = r?.Fields?.FirstOrDefault(f => f.IsLongitude)?.FieldValue is double d ? d : 0,
				Latitude = r?.Fields?.FirstOrDefault(f => f.IsLatitude)?.FieldValue is double d1 ? d1 : 0
			}).ToList();
			string err;
			var mgr = DependencyService.Get<INavigationManager>();
			if (!mgr.IsMapAvaliable(out err))
			{
				await Record.ShowMapIsNotAvailableMessage(err);
				return;
			}
			ShowMap show = new ShowMap(all, Title, null, copyRights, warningMessage)
			{
				DirectionLines = directionPoints,
				AddCurrentPosition = false
			};
			await App.INSTANCE.NavigateTo<ShowMapViewModel>(show);
		}

		/// <summary>
		/// generate Google maps page with full or partial selection addresses
		/// </summary>
		/// <returns></returns>
		private async Task exportPositionsToGoolgeMaps()
		{
			// Collects distinct positions, limited to selected records when MultipleSelection is
			// on. At least two distinct positions are required.
			var all = Items
				?.Where(r => r.GeoPosition.HasValue && (!MultipleSelection || r.MultiSelected))
				.Select(r => r.GeoPosition.Value)
				.Distinct()
				.ToList();
			if (all == null || all.Count <= 1)
			{
				await App.INSTANCE.ShowErrorAndWait("google_maps_at_least_two_points".translateDictKey());
				return;
			}
			// The first position becomes the origin, the last the destination, and any in between
			// become waypoints joined with "|". For A, B, C, D that gives origin A, destination D,
			// waypoints B|C; for A, B there are no waypoints.
			Position origin = all.FirstOrDefault();
			all.Remove(origin);
			string url = $@"https://www.google.com/maps/dir/?api=1&origin={origin.Latitude}" + "," + $@"{origin.Longitude}";
			Position destination = all.Count > 0 ? all.LastOrDefault() : origin;
			if (all.Contains(destination)) all.Remove(destination);
			url += $@"&destination={destination.Latitude}" + "," + $@"{destination.Longitude}";
			if (all != null && all.Count > 0)
			{
				var waypoints = all == null || all.Count == 0 ? string.Empty : string.Join("|", all.Select(p => $"{p.Latitude},{p.Longitude}"));
				url += $@"&waypoints={waypoints}";
			}
			url += $@"&travelmode=driving";
			DependencyService.Get<INavigationManager>().ExportToMaps(url);
		}

		private async Task showPositionOnMapCmd()
		{
			// Passing true lets the map open without a GPS fix. At most userMaxItemsForPresent
			// distinct positions are shown.
			if (!canShowMap(true)) return;
			var items = (!MultipleSelection ? Items : Items.Where(r => r.MultiSelected)).Where(r => r.GeoPosition.HasValue).DistinctBy(r => r.GeoPosition).Take(userMaxItemsForPresent);
			if (!items.Any(r => r.GeoPosition.HasValue))
			{
				App.INSTANCE.ShowError(ShowMap.LocationsNotAvaliableError);
				return;
			}
			string err;
			var mgr = DependencyService.Get<INavigationManager>();
			if (!mgr.IsMapAvaliable(out err))
			{
				await Record.ShowMapIsNotAvailableMessage(err);
				return;
			}
			await App.INSTANCE.NavigateTo<ShowMapViewModel>(new ShowMap(items, RecList.SubstitutedTitle));
		}

		private async Task showNavigationRouteCmd()
		{
			if (!canShowMap()) return;
			// Optimal routing needs a connection to a server that supports it; a loading indicator
			// covers the server call.
			if (!await ConnectionSupportsOptimalRoute()) return;
			DependencyService.Get<IPopupMenu>().ShowLoading(Translate.getTranslation(navigationRouteCalculate));
			var all = await getOptimalRouteItems(false);
			DependencyService.Get<IPopupMenu>().HideLoading();
			if (all == null || all.Count == 0)
			{
				string err = all != null && all.Count == 0 ? Translate.getTranslation(routeNoValidAddress) : Translate.getTranslation(routeError);
				await App.INSTANCE.ShowErrorAndWait(err);
				return;
			}
			string errMap;
			var mgr = DependencyService.Get<INavigationManager>();
			if (!mgr.IsMapAvaliable(out errMap))
			{
				await Record.ShowMapIsNotAvailableMessage(errMap);
				return;
			}
			await App.INSTANCE.NavigateTo<ShowMapViewModel>(new ShowMap(all, RecList.SubstitutedTitle, navigationRoutePoints, copyRights, warningMessage));
		}
		/// <summary>
		/// The first tab-separated field of the optimal route response.
		/// </summary>
		private string navigationRoutePoints { get; set; }

		private void sortItemsByDistance()
		{
			if (!canShowMap()) return;
			changeMapIcon(true);
			var pos = App.INSTANCE.LastKnownPosition;
			// Records without a position get double.MaxValue and sort last; ties fall back to
			// RecList.CompareForSort.
			assignGeoDistance(Items);
			geoSort(isRoute: false);
			// The list is sorted in place, then Items is reassigned with a copy so its setter runs
			// with a new instance.
			Items = new List<ListRecord>(Items);
		}
		private void changeMapIcon(bool sorted = true)
		{
			var mapItem = ToolbarItems?.FirstOrDefault(c => "Map".Equals(c?.MenuItemTitle));
			if (mapItem != null) mapItem.MenuItemIcon = sorted ? "map_sorted" : "map";
		}
		/// <summary>
		/// Stores each record's distance so geoSort can compare without recomputing it.
		/// </summary>
		private void assignGeoDistance(List<ListRecord> items)
		{
			foreach (var r in items) 
				r.geoDistance = calculateGeoDistance(r);
		}
		private double calculateGeoDistance(ListRecord r)
		{
			var pos = r.GeoPosition;
			if (pos.HasValue && App.INSTANCE.LastKnownPosition != null)
				return ShowMapViewModel.CalculateGeoDistance(pos.Value.Latitude, pos.Value.Longitude,
														App.INSTANCE.LastKnownPosition.Latitude, App.INSTANCE.LastKnownPosition.Longitude,
														MultipleSelection && r.MultiSelected);
			return double.MaxValue;
		}
		/// <summary>
		/// Resets every geoOrder to int.MaxValue first, so records left out of the route (no
		/// position, not selected, or beyond the limit) sort after routed ones. If the route fails,
		/// Items comes back unchanged, so the error shows only when Items is null or empty.
		/// </summary>
		private async Task sortItemsByOptimalRoute()
		{
			if (!canShowMap()) return;
			if (!await ConnectionSupportsOptimalRoute()) return;
			changeMapIcon(true);
			assignOptimalOrder();
			var all = await getOptimalRouteItems(true);
			if (all == null)
			{
				await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation(routeError));
				return;
			}
			var items = new List<ListRecord>(all);
			Items = new List<ListRecord>(items);
		}
		private void assignOptimalOrder()
		{
			foreach (var item in Items) item.geoOrder = int.MaxValue;
		}
		/// <summary>
		/// Returns a permutation with positioned records first, then the rest, each group in
		/// original order: [A(pos), B(none), C(pos)] gives [0, 2, 1].
		/// </summary>
		private int[] sortItemsByGeoPosition(IEnumerable<ListRecord> items)
		{
			var all = items;
			int[] index = new int[all.Count()];
			int j = 0;
			int jj = index.Length - all.Count(r => !r.GeoPosition.HasValue);
			for (int i = 0; i < all.Count(); i++)
			{
				if (!all.ElementAt(i).GeoPosition.HasValue) { index[jj] = i; jj++; }
				else { index[j] = i; j++; }
			}
			return index;
		}
		/// <summary>
		/// Sends the current latitude and longitude twice (start and end), then each record's pair,
		/// all tab-separated. Any exception, such as a missing GPS fix or a bad index, is logged
		/// and yields false.
		/// </summary>
		private async Task<bool> getOptimalRoute(IEnumerable<ListRecord> items)
		{
			if (items == null || items.Count() <= 0) return false;

			try
			{
				var aggregatedCoordinates = new StringBuilder();
				DestinationPosition = new Position(App.INSTANCE.LastKnownPosition.Latitude, App.INSTANCE.LastKnownPosition.Longitude);
				aggregatedCoordinates.Append(App.INSTANCE.LastKnownPosition.Latitude.ToString() + "\t");
				aggregatedCoordinates.Append(App.INSTANCE.LastKnownPosition.Longitude.ToString() + "\t");
				aggregatedCoordinates.Append(App.INSTANCE.LastKnownPosition.Latitude.ToString() + "\t");
				aggregatedCoordinates.Append(App.INSTANCE.LastKnownPosition.Longitude.ToString() + "\t");
				foreach (var record in items)
				{
					var pos = record.GeoPosition;
					if (pos != null)
					{
						aggregatedCoordinates.Append(pos.Value.Latitude.ToString() + "\t");
						aggregatedCoordinates.Append(pos.Value.Longitude.ToString() + "\t");
					}
				}
				var result = await WebServiceClient.INSTANCE.OptimalRoute(aggregatedCoordinates.ToString());
				if (string.IsNullOrEmpty(result)) return false;
				var allCoordinates = result.Split('\t');
				if (allCoordinates.Length < 4) return false;
				navigationRoutePoints = allCoordinates[0];
				copyRights = allCoordinates[1];
				warningMessage = allCoordinates[2];
				var pairOriginalAndOrdered = allCoordinates[3].Split(':');
				// For example, "0:2:1:0" gives item 0 order 2 and item 1 order 0. Indices refer to
				// the passed list, not to Items, and an unpaired trailing value is ignored.
				for (int i = 0; i + 1 < pairOriginalAndOrdered.Length; i += 2)
				{
					int originalIndex = Int32.Parse(pairOriginalAndOrdered[i]);
					int orderedIndex = Int32.Parse(pairOriginalAndOrdered[i + 1]);
					items.ElementAt(originalIndex).geoOrder = orderedIndex;
				}
				return true;
			}
			catch (Exception ex)
			{
				Logger.AddErrorToLog(ex);
				return false;
			}
		}

		private async Task<bool> ConnectionSupportsOptimalRoute()
		{
			if (!Connection.IsActiveAndValid) return false;
			// The server version is compared as an ordinal string against a fixed value; at or
			// below it, a message is shown and routing is refused.
			if (string.CompareOrdinal(Connection.ActiveConnection.ServerVersion, "4.0.6879.24104") <= 0) 
			{
				await App.INSTANCE.ShowErrorAndWait("no_optimal_route_on_server".translateDictKey());
				return false;
			}
			return true;
		}

		/// <summary>
		/// try to order items by optimal route
		/// if the route could not be calculated return all items unchanged, or null when only route items were requested
		/// </summary>
		/// <param name="allItems">if true return all sorted items, false return the route items only</param>
		/// <returns>null on error</returns>
		private async Task<List<ListRecord>> getOptimalRouteItems(bool allItems)
		{
			if (Items == null || Items.Count == 0) return null;
			// Routes at most userMaxItemsForNavigation positioned (and, under multi-selection,
			// selected) records.
			var items = Items.Where(r => r.GeoPosition.HasValue && (!MultipleSelection || r.MultiSelected)).Take(userMaxItemsForNavigation).ToList();
			if (!await getOptimalRoute(items))
				return allItems ? Items : null;
			geoSort(true);
			// After geoSort(true) Items is ordered by geoOrder. The subset list keeps its filtered
			// order, and each record in it carries its geoOrder.
			return allItems ? new List<ListRecord>(Items) : new List<ListRecord>(items);
		}
		private void geoSort(bool isRoute)
		{
			if (Items == null || Items.Count == 0) return;
			// With isRoute the int geoOrder is compared, otherwise geoDistance; equal keys use
			// RecList.CompareForSort, so ties still get a fixed order.
			Items.Sort((l1, l2) =>
				{
					var geoDis1 = isRoute ? l1.geoOrder : l1.geoDistance;
					var geoDis2 = isRoute ? l2.geoOrder : l2.geoDistance;
					return (geoDis1 < geoDis2 ? -1 : geoDis1 > geoDis2 ? 1 : RecList.CompareForSort(l1, l2));
				});
		}
		private bool canShowMap(bool navigationCanBeOff = false)
		{
			if (listHasNoItems)
			{
				App.INSTANCE.ShowError(Translate.getTranslation(listHasNoItemsError));
				return false;
			}
			string err;
			var mgr = DependencyService.Get<INavigationManager>();
			if (!mgr.IsMapAvaliable(out err))
			{
				// Not awaited because this check is synchronous; the message appears while false
				// is already returned.
				Record.ShowMapIsNotAvailableMessage(err).ContinueWith(t => { });
				return false;
			}
			if (App.INSTANCE.LastKnownPosition == null && !navigationCanBeOff)
			{
				App.INSTANCE.ShowError(ShowMap.NoGPSError);
				return false;
			}
			return true;
		}

		private int userMaxItemsForNavigation
		{
			get
			{
				// Computed once: a positive list setting wins, otherwise maxItemsForNavigation. A
				// cached present limit is raised to at least this value, so with present 50 and
				// navigation 100, present becomes 100.
				if (_userMaxItemsForNavigation == null) {
					var temp = RecList.MaxMapNavigationItems ?? 0;
					_userMaxItemsForNavigation = temp > 0 ? temp : maxItemsForNavigation;
					if (_userMaxItemsForPresent != null && _userMaxItemsForPresent.Value < _userMaxItemsForNavigation.Value) _userMaxItemsForPresent = _userMaxItemsForNavigation.Value;
				}
				return _userMaxItemsForNavigation.Value;
			}
		}
		private int userMaxItemsForPresent
		{
			get
			{
				// Computed once and raised to the navigation limit if that is already cached. A
				// non-positive result falls back to maxItemsForPresent.
				if (_userMaxItemsForPresent == null) {
					var temp = RecList.MaxMapPresentedItems ?? 0;
					if (_userMaxItemsForNavigation != null && temp < _userMaxItemsForNavigation.Value) temp = _userMaxItemsForNavigation.Value;
					_userMaxItemsForPresent = temp > 0 ? temp : maxItemsForPresent;
				}
				return _userMaxItemsForPresent.Value;
			}
		}
	}
}
