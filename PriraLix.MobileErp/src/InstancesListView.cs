/*
 * A CommandLinkView with InstancesListViewCell rows and a bindable IsEditMode, bound to the
 * context's IsEditMode, that switches the page between browse and edit states. The constructor
 * wraps the base ListView in a vertical stack with an OkCancelBar below it, bound to CancelCommand
 * and OkCommand. Each IsEditMode change runs updateView, which resizes the cells for the new mode.
 * In edit mode it shows the bar and hides the toolbar, the opposite otherwise, then forces a new
 * layout.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public class InstancesListView : CommandLinkView
	{
		public static BindableProperty IsEditModeProperty = BindableProperty.Create("IsEditMode", typeof(bool), typeof(InstancesListView),
			false, propertyChanged: OnIsEditModeChanged,
			defaultBindingMode: BindingMode.OneWay);
		private ListView list { get; set; }
		private OkCancelBar bar { get; set; }
		#region Constructor

		public InstancesListView() : base()
		{
			this.SetBinding(IsEditModeProperty, "IsEditMode");

			var stackLayout = new StackLayout() { Orientation = StackOrientation.Vertical };
			// The base constructor has already set ChildView to its ListView; that list is moved
			// into the stack here.
			list = ChildView as ListView;
			if(list != null)
				stackLayout.Children.Add(list);

			bar = new OkCancelBar(false) { Mode = OkCancelMode.OkCancelSave };
			bar.CancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
			bar.OkButton.SetBinding(Button.CommandProperty, "OkCommand");

			stackLayout.Children.Add(bar);


			ChildView = stackLayout;
			// Applied once here so the initial visibility matches the default value of false.
			updateView();
		}

		private static void OnIsEditModeChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as InstancesListView)?.updateView();
		}

		private void updateView()
		{
			// Cells are resized first because InstancesListViewCell.ResizeCell reads IsEditMode to
			// show or hide its edit controls.
			updateChildCells(DependencyService.Get<ISystemMethods>().ScreenWidth, 0);
			bar.IsVisible = IsEditMode;
			toolbarView.IsVisible = !IsEditMode;
			HasToolbar = !IsEditMode;
			list.IsVisible = true;
			ResetPageSize();
			ForceLayout();
		}

		#endregion
		#region Properties

		public bool IsEditMode
		{
			get { return (bool)GetValue(IsEditModeProperty); }
			set
			{
				SetValue(IsEditModeProperty, value);
			}
		}

		#endregion
		#region Overrides

		protected override CommandLinkCell createCell()
		{
			return new InstancesListViewCell(this);
		}
		#endregion
	}
}
