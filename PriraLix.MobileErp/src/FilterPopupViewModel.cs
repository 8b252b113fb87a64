/*
 * Modal popup that shows the expandable value lists of a filter model. OK, cancel and dismissing
 * the popup all run one command, which returns a null result to the model. The title button resets
 * all filters, and leaving the page detaches the model from its parent view model.
 */
namespace PriraLix.MobileErp
{
	using System.Collections.Generic;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class FilterPopupViewModel : PopupBaseViewModel
	{
		public List<FilterExpandableValues> _listedItems;
		public ICommand _okButtonCommand;
		public string CategoryName { get; private set; }

		public FilterPopupViewModel() : base()
		{
			Title = "Mobile4ERP";

			HasTitleOnToolbar = false;
			HasBackButton = false;
			HasFavoriteMenu = false;
			ToolbarItems = new List<ICommandMenuItem>();
			IsModal = true;
			// Anchored at the top corner on the side where reading starts: top right for
			// right-to-left languages, otherwise top left.
			Position = Translate.RTL ? PopupPosition.TopRight : PopupPosition.TopLeft;
		}

		public override void Init(object args = null)
		{
			base.Init(args);
			// If the model is not a FilterPopupModel, ListedItems is set to null.
			ListedItems = (MyModel as FilterPopupModel)?.ListedItems;
		}

		public List<FilterExpandableValues> ListedItems
		{
			get => _listedItems;
			set => SetProperty(ref _listedItems, value);
		}

		public override OkCancelMode ButtonsMode => OkCancelMode.Ok;

		public override ICommand OkButtonCommand => _okButtonCommand ?? (_okButtonCommand = new Xamarin.Forms.Command(async () =>
		{
			await this.MyModel.ReturnResult(null);
		}));

		public override ICommand RemovePopupCommand => OkButtonCommand;

		public override ICommand CancelButtonCommand => OkButtonCommand;

		public override bool TitleButtonVisible => true;

		ICommand _titleButtonCommand;
		public override ICommand TitleButtonCommand => _titleButtonCommand ?? (_titleButtonCommand = new Xamarin.Forms.Command(() =>
		{
			(this.MyModel as FilterPopupModel)?.ResetAll();
		}));
		public override void OnDisappearing()
		{
			// Clears the model's ParentViewModel link when the popup goes away.
			if (this.MyModel is FilterPopupModel)
				(this.MyModel as FilterPopupModel).ParentViewModel = null;
			base.OnDisappearing();
		}
	}
}
