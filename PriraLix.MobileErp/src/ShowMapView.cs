using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace PriraLix.MobileErp
{
public class ShowMapView : ContentPage
	{
        /// <summary>
        /// Backing field for textNotEmprty. It is created on first use and shared by both labels'
        /// visibility bindings.
        /// </summary>
        NotEmptyConverter _textNotEmprty;
        NavigationMap mapView { get; set; }
		View copyRightLabel { get; set;	}
		View warningLabel { get; set; }

        public ShowMapView()
		{
			this.mapView = new NavigationMap();

			this.copyRightLabel = createLabel(ToolbarView.ButtonSize / 2.0);
			(this.copyRightLabel as Label).FontSize = this.HeightRequest / 2.0;
			this.copyRightLabel.SetBinding(Label.TextProperty, "CopyrightText");
			// Visibility follows the same text through the converter. When a label is hidden,
			// LayoutChildren lays it out with zero height, so the map takes that space.
			this.copyRightLabel.SetBinding(IsVisibleProperty, "CopyrightText", converter: textNotEmprty);

			this.warningLabel = createLabel(ToolbarView.ButtonSize * 2.0);
			(this.warningLabel as Label).TextColor = Color.Red;
			this.warningLabel.SetBinding(Label.TextProperty, "WarningText");
			this.warningLabel.SetBinding(IsVisibleProperty, "WarningText", converter: textNotEmprty);

			CustomLayout childView = new CustomLayout();
			childView.Children.Add(this.mapView);
			childView.Children.Add(this.copyRightLabel);
			childView.Children.Add(this.warningLabel);
			this.ChildView = childView;
		}

		private View createLabel(double size)
		{
			return new Label
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				HeightRequest = size,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.WordWrap
			};
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			ShowMapViewModel vm = this.BindingContext as ShowMapViewModel;

			if (vm == null) return;

			// Clearing first makes a new binding context replace the pins and the route rather
			// than append to them.
			this.mapView.Pins.Clear();
			this.mapView.RouteCoordinates.Clear();

			Pin destinationPin = new Pin()
			{
				Label = Translate.getTranslation("destination_title"),
				Position = vm.DestinationPosition
			};

			// A destination of exactly (0,0) falls back to the first pin's position when any pins
			// exist. A destination such as (45.1, 0) keeps its position, because the latitude is
			// not zero.
			if (destinationPin.Position.Longitude == 0)
			{
				if (destinationPin.Position.Latitude == 0 && vm.PinPositions.Count() > 0)
				{
					destinationPin.Position = vm.PinPositions.FirstOrDefault().Position;
				}
			}
			this.mapView.Destination = destinationPin;

			// In navigation mode the map centers on the app's last known device position;
			// otherwise it centers on the first pin. The span radius is vm.RadiusDistance
			// kilometers.
			Position center = vm.IsNavigation ? new Position(App.INSTANCE.LastKnownPosition.Latitude, App.INSTANCE.LastKnownPosition.Longitude) :
				vm.PinPositions.ElementAt(0).Position;

			MapSpan mapCenter = MapSpan.FromCenterAndRadius(
				center,
				Xamarin.Forms.Maps.Distance.FromKilometers(vm.RadiusDistance));

			// On UWP the region move is posted to the main thread and waits 100 ms. The rest of
			// this method (pins, route, polylines) runs before the move happens.
			if (Device.RuntimePlatform == Device.UWP)
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await Task.Delay(100);

					this.mapView.MoveToRegion(mapCenter);
				});
			}
			else
			{
				this.mapView.MoveToRegion(mapCenter);
			}

			if (vm.PinPositions != null)
			{
				foreach (Pin pin in vm.PinPositions)
				{
					this.mapView.Pins.Add(pin);
				}
			}

			// RouteCoordinates is filled on every platform; only UWP also draws the route here.
			if (vm.NavigationPositions != null)
			{
				foreach (Position position in vm.NavigationPositions)
				{
					this.mapView.RouteCoordinates.Add(position);
				}

				if (Device.RuntimePlatform == Device.UWP)
				{
					addPathToMap(vm?.NavigationPositions);
				}
			}

			if (Device.RuntimePlatform == Device.UWP)
			{
				if (vm.DirectionLines != null)
				{
					// Direction lines are copied into new Position values so they can be passed as
					// one more polyline.
					addPathToMap(
						from pos in vm.DirectionLines
						select new Position(pos.Latitude, pos.Longitude)
				);
				}
			}
		}

		/// <summary>
		/// Builds one polyline, red and 12 wide, through the points in their given order, and
		/// appends it to MapElements. A null sequence adds nothing. OnBindingContextChanged does
		/// not clear MapElements, so polylines from earlier calls stay on the map.
		/// </summary>
		private void addPathToMap(IEnumerable<Position> pins)
		{
			if (pins == null)
				return;

			var path = new Polyline
			{
				StrokeColor = Color.Red,
				StrokeWidth = 12
			};

			foreach (Position p in pins)
			{
				path.Geopath.Add(p);
			}
			
			this.mapView.MapElements.Add(path);
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			// Both flags stay set only while the three bounds are assigned, and they are cleared
			// before base.LayoutChildren runs.
			RebuildingPage = true;
			CustomLayout.DoNotUpdateLayout = true;

			double childViewHeight = this.calculateChildViewHeight(height);
			double copyRightHeight = copyRightLabel.IsVisible ? copyRightLabel.HeightRequest : 0;
			double warningHeight = warningLabel.IsVisible ? warningLabel.HeightRequest : 0;

			CustomLayout.SetLayoutBounds(this.warningLabel,
					new Rectangle(0, 0, width, warningHeight));

			CustomLayout.SetLayoutBounds(this.mapView,
										 new Rectangle(0, warningHeight, width, childViewHeight - copyRightHeight - warningHeight));

			CustomLayout.SetLayoutBounds(this.copyRightLabel,
					new Rectangle(0, childViewHeight - copyRightHeight, width, copyRightHeight));

			CustomLayout.DoNotUpdateLayout = false;
			RebuildingPage = false;
			base.LayoutChildren(x, y, width, height);
		}

        /// <summary>
        /// Lazily creates a single converter instance on first access.
        /// </summary>
        private NotEmptyConverter textNotEmprty
        {
            get
            {
                if (_textNotEmprty == null)
                {
                    _textNotEmprty = new NotEmptyConverter();
                }

                return _textNotEmprty;
            }
        }
	}
}
