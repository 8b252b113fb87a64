/*
 * Hosts an image editor bound to the view model's Source, with an OK/Cancel bar placed directly
 * below it in a CustomLayout. The editor's "Save" and "Reset" header items are relabelled with
 * translated text. A save always ends the same way, by setting model.EditedFile and running
 * EditOkCommand. On UWP, imageSaving cancels the editor's own save and writes the stream to a
 * temporary PNG file. On the other platforms, imageSaved takes the location the editor reports. On
 * Android, imageLoaded rotates the loaded image to match its EXIF orientation, the back button
 * runs EditCancelCommand, and DisposeResources detaches the three editor event handlers.
 */
using ExifLibrary;
using Syncfusion.SfImageEditor.XForms;
using System;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	class ImageEditorView : ContentPage
	{
		const string saveName = "Save";
		const string resetName = "Reset";
		/// <summary>
		/// A two-way string property; init binds it to the model's Source so that imageLoaded can
		/// read the image file path from it.
		/// </summary>
		public static readonly BindableProperty SourceProperty = BindableProperty
			.Create(nameof(Source), typeof(string), typeof(ImageEditorView), null, BindingMode.TwoWay);

		public string Source
		{
			get => (string)GetValue(SourceProperty);
			
			set => SetValue(SourceProperty, value);
		}

		SfImageEditor imageEditor;
		OkCancelBar okCancelBar;

		public ImageEditorView()
		{
			init();
		}

		/// <summary>
		/// Each part is created only while it is still null; the editor and the bar are then added
		/// to the layout in that order.
		/// </summary>
		void init()
		{
			this.SetBinding(SourceProperty, nameof(ImageEditorViewModel.Source));

			if (ChildView == null)
				ChildView = new CustomLayout() { BackgroundColor = Theme.DefaultBgColor };
			
			if (imageEditor == null)
			{
				var systemMethods = DependencyService.Get<ISystemMethods>();
				imageEditor = new SfImageEditor()
				{
					WidthRequest = systemMethods.ScreenWidth,
					HeightRequest = systemMethods.ScreenHeight - ToolbarView.BarHeight * 2
				};
				imageEditor.SetBinding(SfImageEditor.SourceProperty, nameof(ImageEditorViewModel.Source));

				// The header item is matched by the editor's default text; if no item has that
				// text, its label stays unchanged.
				var saveToolbar = imageEditor.ToolbarSettings.ToolbarItems
					.FirstOrDefault(a => a is HeaderToolbarItem && saveName.Equals(((HeaderToolbarItem)a).Text));
				if (saveToolbar != null)
					saveToolbar.Text = "ok_btn".translateDictKey();

				var resetToolbar = imageEditor.ToolbarSettings.ToolbarItems
					.FirstOrDefault(a => a is HeaderToolbarItem && resetName.Equals(((HeaderToolbarItem)a).Text));
				if (resetToolbar != null)
					resetToolbar.Text = "reset_label".translateDictKey();

				imageEditor.ImageSaved += imageSaved;
				// The saving handler is attached only on UWP, and imageSaving checks the platform
				// again before doing anything.
				if (Device.RuntimePlatform == Device.UWP)
					imageEditor.ImageSaving += imageSaving;
				imageEditor.ImageLoaded += imageLoaded;
			}

			// okCancelBar must exist before OnBindingContextChanged assigns its Mode.
			if (okCancelBar == null)
				okCancelBar = PageView.createOkCancelBar();

			// add to children
			var l = ChildView as CustomLayout;
			if (l != null)
			{
				l.Children.Add(imageEditor);
				l.Children.Add(okCancelBar);
			}
		}

		void imageLoaded(object sender, ImageLoadedEventArgs args)
		{
			if (Device.RuntimePlatform == Device.Android)
			{
				// Reads the EXIF Orientation tag from the Source file. A missing tag, or a value
				// that is not an Orientation, counts as TopLeft and causes no rotation. Otherwise
				// Rotate is called once for LeftTop or RightTop, twice for BottomRight, and three
				// times for RightBottom or LeftBottom.
				var orientationProperty = ImageFile.FromFile(Source).Properties.Get(ExifTag.Orientation);
				switch (orientationProperty?.Value is Orientation ? (Orientation)orientationProperty.Value : Orientation.TopLeft)
				{
					case Orientation.BottomRight:
						imageEditor.Rotate();
						imageEditor.Rotate();
						break;

					case Orientation.LeftTop:
						imageEditor.Rotate();
						break;

					case Orientation.RightTop:
						imageEditor.Rotate();
						break;

					case Orientation.RightBottom:
					case Orientation.LeftBottom:
						imageEditor.Rotate();
						imageEditor.Rotate();
						imageEditor.Rotate();
						break;
					default:
						break;
				}
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			var model = BindingContext as ImageEditorViewModel;
			// okCancelBar is dereferenced here without a check, which relies on init having
			// created it.
			if (model != null)
				okCancelBar.Mode = model.OkCancelMode;
		}

		protected override bool OnBackButtonPressed()
		{
			var model = BindingContext as ImageEditorViewModel;
			if (model != null)
			{
				// Returning true consumes the back press, so the page is not popped by the default
				// handling; leaving the page is left to the cancel command.
				model.EditCancelCommand.Execute(null);

				return true;
			}
			return base.OnBackButtonPressed();
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			base.LayoutChildren(x, y, width, height);

			allocateViews(width, height);
		}

		/// <summary>
		/// The editor fills the full width and the height minus two bar heights, and the bar sits
		/// right below it. For example, a height of 700 with BarHeight 50 gives an editor 600 high
		/// and the bar at y = 600. Each request is written only when its value differs, so an
		/// unchanged size does not trigger another measure.
		/// </summary>
		protected void allocateViews(double width, double height)
		{
			var editorHeight = height - ToolbarView.BarHeight * 2;

			if (imageEditor.WidthRequest != width)
				imageEditor.WidthRequest = width;
			if (imageEditor.HeightRequest != editorHeight)
				imageEditor.HeightRequest = editorHeight;
			CustomLayout.SetLayoutBounds(imageEditor, 
				new Rectangle(0, 0, imageEditor.WidthRequest, imageEditor.HeightRequest));

			if (okCancelBar.WidthRequest != width)
				okCancelBar.WidthRequest = width;
			CustomLayout.SetLayoutBounds(okCancelBar, 
				new Rectangle(0, imageEditor.HeightRequest, okCancelBar.WidthRequest, okCancelBar.HeightRequest));
		}

		void imageSaving(object sender, ImageSavingEventArgs args)
		{
			if (Device.RuntimePlatform == Device.UWP)
			{
				try
				{
					var model = BindingContext as ImageEditorViewModel;
					if (model != null)
					{
						// Setting Cancel stops the editor's own save; the image is instead written
						// to a new temporary file name with ".png" appended.
						args.Cancel = true;
						var stream = args.Stream;
						var fileSaver = DependencyService.Get<IFileManagement>();
						var filename = fileSaver.TempFileName() + ".png";
						fileSaver.SaveStream(stream, filename);
						model.EditedFile = filename;
						model.EditOkCommand.Execute(null);
					}
				}
				catch (Exception ex)
				{
					// Failures are logged and swallowed, in which case EditOkCommand is not run.
					Logger.AddErrorToLog(ex);
				}
			}
		}

		void imageSaved(object sender, ImageSavedEventArgs args)
		{
			try
			{
				var model = BindingContext as ImageEditorViewModel;
				if (model != null)
				{
#pragma warning disable CS0618 // Type or member is obsolete
					var location = args.Location;
					model.EditedFile = location;
					model.EditOkCommand.Execute(null);
#pragma warning restore CS0618 // Type or member is obsolete
				}
			}
			catch (Exception ex)
			{
				Logger.AddErrorToLog(ex);
			}
		}

		/// <summary>
		/// Detaches all three handlers; removing imageSaving on a platform where it was never
		/// attached is allowed for C# events.
		/// </summary>
		public override void DisposeResources()
		{
			base.DisposeResources();

			if (imageEditor != null)
			{
				imageEditor.ImageSaved -= imageSaved;
				imageEditor.ImageSaving -= imageSaving;
				imageEditor.ImageLoaded -= imageLoaded;
			}
		}
	}
}
