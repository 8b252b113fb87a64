/*
 * Builds a vertical scroll area whose layout holds list cell labels for a record list's design
 * mode and accepts fields dropped onto it. A drop of a field that shows a value adds a label here
 * and asks the enclosing list's view model to delete that field from the design, so the field
 * moves into this area. The enclosing RecordListView is found by walking up the parent chain and
 * is then cached. AddContentLabels tops up labels to match the design-mode field count, and
 * Dispose unhooks gestures and bindings.
 */
using PriraLix.MobileErp;
using System;
using System.Linq;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class DesignLabelsScroll : ScrollView, IDisposable
    {
        public DesignLabelsScroll() : base()
        {
            Orientation = ScrollOrientation.Vertical;

            // The drop recognizer sits on the inner layout, not on the ScrollView, so drops land
            // on the content area itself.
            var content = new CustomLayout() { BackgroundColor = BaseViewModel.DesignDisabledColor };

            var dropSpace = new DropGestureRecognizer() { AllowDrop = true };
            dropSpace.Drop += dropEvent;
            dropSpace.DragOver += dragOver;
            content.GestureRecognizers.Add(dropSpace);
            Content = content;
        }

        void dragOver(object sender, DragEventArgs e)
        {
            // While an animation cooldown is active, box colors are left alone so drag-over does
            // not disturb a running animation.
            if (ContentPage.AnimationCooldown)
                return;
            mainList?.ResetDesignBoxColors();
        }

        void dropEvent(object sender, DropEventArgs e)
        {
            // The drop is marked handled first, so the early returns below still count as handled.
            e.Handled = true;

            // Float and design buttons on the list are reset before any check, so they return to
            // normal even when the dropped data is rejected.
            mainList?.DisplayDesignFloatButton(false, false);
            mainList?.ResetDesignButtons();
            var vm = mainList?.BindingContext as RecordListViewModel;
            if (vm == null)
                return;

            // Only drags that carry a ListField under this key are accepted; other drag sources
            // are ignored.
            if (!e.Data.Properties.ContainsKey("dragSourceProperty"))
                return;

            var listField = e.Data.Properties["dragSourceProperty"] as ListField;
            if (listField == null || !listField.ColumnToShowValue)
                return;

            AddLabelScrollItem(listField);
            // The label is added before the view model removes the field from the list design, so
            // the field reappears in this area.
            vm.DesignDeleteCommand(listField, true);

        }

        RecordListView _mainList;
        /// <summary>
        /// The Parent chain is searched on first use, because the parent may not be set at
        /// construction time. Only a found list is cached; while none is found, each access
        /// searches again and returns null.
        /// </summary>
        RecordListView mainList
        {
            get
            {
                if (_mainList == null)
                {
                    var list = Parent;
                    while (list != null && !(list is RecordListView))
                        list = list?.Parent;

                    _mainList = list as RecordListView;
                }
                return _mainList;
            }
        }
        /// <summary>
        /// Each child detaches its gestures or is disposed, and its binding context is cleared. The
        /// drop handlers are unsubscribed before all recognizers are removed. AddContentLabels adds
        /// a drop recognizer back if one is needed later.
        /// </summary>
        public void Dispose()
        {
            var layout = Content as CustomLayout;
            if (layout != null)
            {
                var eachChild = layout.Children;
                foreach (View cell in eachChild)
                {
                    var listLabel = cell as ListCellLabel;
                    if (listLabel != null)
                        listLabel.AddRemoveGestures(false);
                    else
                    {
                        var designLabel = cell as DesignListLabel;
                        designLabel?.Dispose();
                    }
                    cell.BindingContext = null;
                }
                var dropGesture = layout.GestureRecognizers.FirstOrDefault(c => c is DropGestureRecognizer) as DropGestureRecognizer;
                if (dropGesture != null)
                {
                    dropGesture.Drop -= dropEvent;
                    dropGesture.DragOver -= dragOver;
                }
                layout.Children.Clear();
                layout.GestureRecognizers.Clear();
                layout.BindingContext = null;
            }
            BindingContext = null;
        }

        /// <summary>
        /// The num argument is only checked for being negative and is then replaced by the number
        /// of missing labels. For example, 5 design-mode fields and 3 existing ListCellLabel
        /// children add 2 empty labels. With 2 fields and 3 labels num becomes -1, and nothing is
        /// added or removed. Only the count of the sorted list is used here.
        /// </summary>
        internal void AddContentLabels(ListRecord rec, int num, bool addDesignGestures)
        {
            if (rec == null || num < 0)
                return;

            var allFields = rec.ListFields.Where(f => f.ToShowInDesignMode).OrderByDescending(f => f.ToShow).ThenBy(f => f.Line).ThenBy(f => f.ColumnNumber).ThenBy(f => f.OrderInLine).ToList();
            if (allFields != null)
            {
                var layout = Content as CustomLayout;
                if (layout != null)
                {
                    num = allFields.Count - layout.Children.Where(ch => ch is ListCellLabel).Count();
                    //add field for each column
                    for (int x = 0; x < num; x++)
                    {
                        var newListLabel = new ListCellLabel() { BindingContext = null };
                        if (addDesignGestures)
                            newListLabel.AddRemoveGestures(true);
                        layout.Children.Add(newListLabel);
                    }
                }
            }

            var dropLayout = Content as CustomLayout;
            if (dropLayout != null)
            {
                // A drop recognizer is added only when none exists, so repeated calls do not stack
                // handlers.
                if (!dropLayout.GestureRecognizers.Any(c => c is DropGestureRecognizer))
                {
                    var dropSpace = new DropGestureRecognizer() { AllowDrop = true };
                    dropSpace.Drop += dropEvent;
                    dropSpace.DragOver += dragOver;
                    dropLayout.GestureRecognizers.Add(dropSpace);
                }
            }
        }

        internal void AddLabelScrollItem(ListField listField)
        {
            if (listField == null)
                return;

            var layout = Content as CustomLayout;
            if (layout == null)
                return;

            // A label already bound to this field means there is nothing to add. The new label is
            // inserted at index 0, so it appears at the top.
            var listLable = layout.Children.FirstOrDefault(ch => ch is ListCellLabel && ch.BindingContext == listField) as ListCellLabel;
            if (listLable != null)
                return;

            listLable = new ListCellLabel() { BindingContext = null };
            listLable.AddRemoveGestures(true);
            layout.Children.Insert(0, listLable);
        }

        internal void RemoveLabelScrollItem(ListField listField)
        {
            if (listField == null)
                return;

            var layout = Content as CustomLayout;
            if (layout == null)
                return;

            // Gestures are removed after the label leaves the layout, and its binding is cleared
            // so it no longer refers to the field.
            var deletedItem = layout.Children.FirstOrDefault(ch => ch is ListCellLabel && ch.BindingContext == listField) as ListCellLabel;
            if (deletedItem == null)
                return;

            layout.Children.Remove(deletedItem);
            deletedItem.AddRemoveGestures(false);
            deletedItem.BindingContext = null;
        }

        internal void UpdateBindingContext(RecordListViewModel vm)
        {            
            // The layout gets the same view model as the scroll view, so the child labels resolve
            // their bindings against it.
            Content.BindingContext = BindingContext = vm;
        }
    }
}
