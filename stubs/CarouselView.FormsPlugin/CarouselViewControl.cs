// Stands in for CarouselView.FormsPlugin's CarouselViewControl: draws nothing; it keeps its items,
// position and settings, builds the view of the current item from ItemTemplate (CurrentView, bound
// to that item) and raises PositionSelected when the position changes.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum CarouselViewOrientation
    {
        Horizontal
    }

    public class CarouselViewControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IEnumerable), typeof(CarouselViewControl), null,
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).showCurrent());

        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position),
            typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).positionChanged());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public DataTemplate ItemTemplate { get; set; }

        public int InterPageSpacing { get; set; }

        public CarouselViewOrientation Orientation { get; set; }

        /// <summary>
        /// The view shown for the item at Position, or null when there is none.
        /// </summary>
        public View CurrentView { get; private set; }

        public event EventHandler PositionSelected;

        void positionChanged()
        {
            showCurrent();
            PositionSelected?.Invoke(this, EventArgs.Empty);
        }

        void showCurrent()
        {
            var item = ItemsSource?.Cast<object>().ElementAtOrDefault(Position);
            if (CurrentView != null && CurrentView.BindingContext == item)
                return;
            if (CurrentView != null)
                CurrentView.BindingContext = null;
            CurrentView = item == null ? null : ItemTemplate?.CreateContent() as View;
            if (CurrentView != null)
                CurrentView.BindingContext = item;
        }
    }
}
