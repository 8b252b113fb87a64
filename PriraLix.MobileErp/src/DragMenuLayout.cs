/*
 * A design-mode pop-up menu built as a vertical stack: a title label, then icon buttons for
 * show/hide (when isprimary), edit, edit command (when iscmdLink) and cancel. The constructor
 * sizes the title from the bound item, then places buttons below the summed heights.
 * UpdateBindingContext points the menu at another view: it resizes the title, gives every button
 * the item as CommandParameter, relabels the show/hide button, can re-stack the children, and sets
 * HeightRequest to their total. Button commands take the view model from the parent's binding
 * context, close the menu through ContentPage.DesignRemoveDragMenu, then toggle the item's
 * visibility or open its settings.
 */
using System;
using System.Linq;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    class DragMenuLayout : CustomLayout, IDisposable
    {
        #region Fields

        /// <summary>
        /// Read by addButtons to add the extra edit-command button, so it must be set before
        /// addButtons runs.
        /// </summary>
        public bool iscmdLink;
        /// <summary>
        /// Read by addButtons to add the show/hide button first, and by UpdateDragMenuCommands to
        /// relabel it.
        /// </summary>
        public bool isprimary;
        /// <summary>
        /// One title line is 70% of the toolbar bar height; the title height is this times its
        /// measured line count.
        /// </summary>
        private double titleOneLineHeight = ToolbarView.BarHeight * 0.7;

        #endregion

        #region Constructor and Initialization

        public DragMenuLayout(object bc, bool iscmdLink, bool isprimary)
        {
            // The menu is 40% of the screen width, and each button row is one toolbar bar high.
            var width = DependencyService.Get<ISystemMethods>().ScreenWidth * 0.4;
            var height = ToolbarView.BarHeight;
            WidthRequest = width;
            BackgroundColor = BaseViewModel.DragHightlightColor;
            addTitle(width, height);
            // The title is sized before the buttons are added, since addButtons starts them below
            // the summed heights of the existing children.
            layoutTitle(bc);
            // Both flags are assigned before addButtons, which reads them to decide which buttons
            // to create.
            this.iscmdLink = iscmdLink;
            this.isprimary = isprimary;
            addButtons(width, height);
        }

        private void addTitle(double width, double height)
        {
            // No text is set here; layoutTitle sets only its height, and UpdateDragMenuCommands
            // later fills in the text. The background takes the second entry of
            // IconButtonBackgrounds, so that sequence needs at least two entries.
            var lb = new PopupLabel(Theme.PopupTextColor)
            {
                WidthRequest = width,
                BackgroundColor = Xamarin.Forms.Color.FromHex(Theme.IconButtonBackgrounds.ElementAt(1)),
                TextColor = Theme.IconButtonDefaultTextColor,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            this.Children.Add(lb);
        }

        private void addButtons(double width, double height)
        {
            // At this point only the title is a child, so the first button starts right under it.
            var top = Children.Sum(ch => ch.HeightRequest);

            if (isprimary)
            {
                // Drag menu can have option to show or hide item in design. Primary is true when it shows(not hide)
                var btndel = this.createDragMenuButton(width, height);
                // Text and icon of this button are left empty here; UpdateDragMenuCommands fills
                // them based on whether the item is shown.
                btndel.Command = new Xamarin.Forms.Command(p => this.executeDragMenuCommand(p));
                // Each button is placed at the running top and then top grows by its height: with
                // a 70-high title and bar height 50, the rows start at 70, 120 and 170.
                SetLayoutBounds(btndel, new Rectangle(0, top, btndel.WidthRequest, btndel.HeightRequest));
                Children.Add(btndel);
                top += btndel.HeightRequest;
            }

            var btnedit = this.createDragMenuButton(width, height);
            btnedit.Text = TranslateExtensions.translateDictKey("edit_text_button");
            btnedit.IconName = "edit";
            // The edit button passes true as entcommand, while the edit-command button below
            // passes false.
            btnedit.Command = new Xamarin.Forms.Command(async (p) => await this.editDragMenu(p, true));
            SetLayoutBounds(btnedit, new Rectangle(0, top, btnedit.WidthRequest, btnedit.HeightRequest));
            Children.Add(btnedit);
            top += btnedit.HeightRequest;

            if (iscmdLink)
            {
                var btneditcmd = this.createDragMenuButton(width, height);
                btneditcmd.Text = TranslateExtensions.translateDictKey("edit_text_button_command");
                btneditcmd.IconName = "edit";
                btneditcmd.Command = new Xamarin.Forms.Command(async (p) => await this.editDragMenu(p, false));
                SetLayoutBounds(btneditcmd, new Rectangle(0, top, btneditcmd.WidthRequest, btneditcmd.HeightRequest));
                Children.Add(btneditcmd);
                top += btneditcmd.HeightRequest;
            }

            var btn = this.createDragMenuButton(width, height);
            btn.Text = Translate.getTranslation("cancel_btn");
            btn.IconName = "cancel_mark";
            // Cancel only closes the menu and ignores any parameter.
            btn.Command = new Xamarin.Forms.Command(() => { ContentPage.DesignRemoveDragMenu(); });
            SetLayoutBounds(btn, new Rectangle(0, top, btn.WidthRequest, btn.HeightRequest));
            Children.Add(btn);
        }

        private void layoutTitle(object bc)
        {
            // A null item leaves the title height unchanged.
            if (bc == null)
                return;

            // The title prefers Title and falls back to ColumnName when Title is empty; a
            // CommandLink uses MenuItemTitle, and any other item measures an empty string.
            string text = String.Empty;
            if (bc is ListField lf)
                text = !String.IsNullOrEmpty(lf.Title) ? lf.Title : lf.ColumnName;
            else if (bc is PageField pf)
                text = !String.IsNullOrEmpty(pf.Title) ? pf.Title : pf.ColumnName;
            else if (bc is CommandLink cl)
                text = cl.MenuItemTitle;

            // Update drag menu height according to title height. 
            var title = Children.FirstOrDefault(ch => ch is PopupLabel) as PopupLabel;
            // The title label is expected to be present, which addTitle ensures. Height is the
            // line count times one line height, measured 2 units narrower than the label: 2 lines
            // with bar height 50 give 2 × 35 = 70.
            var newh = DependencyService.Get<ISystemMethods>().MeasureStringGetLineCount(text, title.FontFamily, title.FontSize, title.WidthRequest - 2) * titleOneLineHeight;
            if (title.HeightRequest != newh)
            {
                title.HeightRequest = newh;
            }

            // The title always sits at the top left corner.
            SetLayoutBounds(title, new Rectangle(0, 0, title.WidthRequest, title.HeightRequest));
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Points the menu at another view's item; relayout is needed when the title height may
        /// have changed, because otherwise the buttons keep their old positions.
        /// </summary>
        internal void UpdateBindingContext(View view, bool relayout)
        {
            var bc = view.BindingContext;
            layoutTitle(bc);

            UpdateDragMenuCommands(view, bc);
            if (relayout)
            {
                // Children are re-stacked in order from the top, each directly under the previous
                // one.
                var top = 0d;
                foreach (var ch in Children)
                {
                    SetLayoutBounds(ch, new Rectangle(0, top, ch.WidthRequest, ch.HeightRequest));
                    top += ch.HeightRequest;
                }
            }

            // The menu height is always the sum of all child heights, whether or not relayout was
            // requested.
            this.HeightRequest = Children.Sum(ch => ch.HeightRequest);
        }
        #endregion

        #region Private Methods

        #region Drag Menu
        private void UpdateDragMenuCommands(View view, object bc)
        {
            // The first IconButton is the show/hide button when isprimary, otherwise the edit
            // button; only in the first case is it relabeled below.
            var btn = Children?.FirstOrDefault(ch => ch is IconButton ib) as IconButton;

            // With no item or no button, nothing is updated, not even the command parameters.
            if (bc == null || btn == null)
            {
                return;
            }

            var show = false;
            string text = String.Empty;

            if (bc is ListField lf)
            {
                show = lf.ToShow;
                text = !String.IsNullOrEmpty(lf.Title) ? lf.Title : lf.ColumnName;
            }
            else if (bc is PageField pf)
            {
                show = pf.ToShowInDesignMode;
                text = !String.IsNullOrEmpty(pf.Title) ? pf.Title : pf.ColumnName;
            }
            else if (bc is CommandLink cl)
            {
                // Visibility of a CommandLink is taken from the first view model found: the
                // parent's or the current MenuViewModel, then a PageViewModel, then a
                // RecordListViewModel; the item counts as shown when it is not design-disabled,
                // and stays false if none matches.
                var vm = Parent?.BindingContext as MenuViewModel ??
                    App.INSTANCE.CurrentViewModel as MenuViewModel;
                if (vm != null)
                {
                    show = !vm.DesignDisabledItem(cl);
                }
                else if (App.INSTANCE.CurrentViewModel is PageViewModel pageVM)
                {
                    show = !pageVM.DesignDisabledItem(cl);
                }
                else if (App.INSTANCE.CurrentViewModel is RecordListViewModel recordListVM)
                {
                    show = !recordListVM.DesignDisabledItem(cl);
                }
                text = cl.MenuItemTitle;
            }
            else if (view is FloatingButton _)
            {
                // Currently we cannot change visibility of floating button.
                show = false;
                text = TranslateExtensions.translateDictKey("floating_button");
            }
            else
            {
                Logger.AddMessageToLog("Not implemented update design commands");
            }

            // All buttons, cancel included, get the same parameter; for a floating button it is
            // the view itself, which editDragMenu checks with "p is FloatingButton".
            foreach (var ch in Children?.Where(ch => ch is IconButton))
            {
                ((IconButton)ch).CommandParameter = view is FloatingButton ? view : bc;
            }

            if (isprimary)
            {
                // A shown item offers removal with the delete icon; a hidden one offers showing
                // with the eye icon.
                btn.Text = show ? Translate.getTranslation("remove_label") : Translate.getTranslation("show_connection_button");
                btn.IconName = show ? "delete" : "eye";
            }

            // The label gets the same text that layoutTitle measured, so its height fits the text.
            var label = Children?.FirstOrDefault(ch => ch is Label) as Label;
            if (label != null)
            {
                label.Text = text;
            }
        }

        private IconButton createDragMenuButton(double width, double height)
        {
            // A width of zero or less falls back to 200, and the icon is a third of the row
            // height, cast to int: height 50 gives 16.
            var toRet = new IconButton()
            {
                IconPosition = Translate.RTL ? IconPosition.Right : IconPosition.Left,
                BorderWidth = 1,
                BorderColor = Theme.ToolbarBackgroundColor,
                BackgroundColor = Theme.DefaultBgColor,
                TintColor = Theme.MenuViewTextColorStr,
                TextColor = Theme.MenuViewTextColor,
                WidthRequest = width > 0 ? width : 200,
                HeightRequest = height,
                IconSize = (int)(height / 3),
                PressedBackgroundColor = Theme.IconButtonDefaultPressedBackgroundColor
            };
            toRet.SetDefaultBindings();
            return toRet;
        }

        private void executeDragMenuCommand(object p)
        {
            // Without a BaseViewModel on the parent nothing happens and the menu stays open.
            var vm = Parent?.BindingContext as BaseViewModel;
            if (vm != null)
            {
                // The menu is removed before the view model changes the design.
                ContentPage.DesignRemoveDragMenu();
                bool show;
                // Decides whether the item is currently shown: field flags for list and page
                // fields, the design-disabled check for command links in menu and record list
                // models, and membership in PageToolbarCommands for command links on a page.
                if (p is ListField lf)
                    show = lf.ToShow;
                else if (p is PageField pf)
                    show = pf.ToShowInDesignMode;
                else if (p is CommandLink cl && vm is MenuViewModel mvm)
                    show = !mvm.DesignDisabledItem(cl);
                else if (p is CommandLink cli && vm is RecordListViewModel rvm)
                    show = !rvm.DesignDisabledItem(cli);
                else if (vm is PageViewModel pvm)
                    show = p is CommandLink pcl ? pvm.PageToolbarCommands.Contains(pcl)
                        : p is PageField plf && plf.ToShowInDesignMode;
                else
                    show = false;

                // The command toggles: a shown item is deleted from the design and a hidden one is
                // added.
                if (show)
                {
                    vm.DesignDeleteCommand(p);
                }
                else
                {
                    vm.DesignAddCommand(p);
                }
            }
        }

        private async System.Threading.Tasks.Task editDragMenu(object p, bool entcommand)
        {
            var vm = Parent?.BindingContext as BaseViewModel;
            if (vm != null)
            {
                ContentPage.DesignRemoveDragMenu();

                // A floating button opens the floating-button command menu whatever type the view
                // model is.
                if (p is FloatingButton)
                {
                    await vm.DesignShowMenuOfType(CommandLinkType.FloatingButton);
                }
                else if (vm is RecordListViewModel rvm)
                {
                    if (p is ListField lf)
                    {
                        await rvm.OpenFieldSettings(lf);
                    }
                    else if (p is CommandLink cl)
                    {
                        await rvm.OpenSettingsForDesignCommand(cl, entcommand);
                    }
                }
                else if (vm is PageViewModel pvm)
                {
                    if (p is PageField pf && pvm.Items != null)
                    {
                        // A page field is identified for its settings by its index in the page's
                        // Items.
                        await pvm.OpenSettingsForDesignItem(pvm.Items.IndexOf(pf));
                    }
                    else if (p is CommandLink cl)
                    {
                        await pvm.OpenSettingsForDesignCommand(cl, entcommand);
                    }
                }
                else
                {
                    if (p is CommandLink cl && vm is MenuViewModel mvm)
                    {
                        await mvm.OpenSettingsForDesignCommand(cl, entcommand);
                    }

                    else
                        Logger.AddMessageToLog("Not implemented update design commands");
                }
            }
        }
        #endregion
        #endregion

        #region IDisposable Support
        /// <summary>
        /// Disposing only clears the gesture recognizers.
        /// </summary>
        public void Dispose()
        {
            GestureRecognizers.Clear();
        }
        #endregion
    }
}
