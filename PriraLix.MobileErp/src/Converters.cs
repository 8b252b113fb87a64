/*
 * Binding value converters that turn booleans, strings and record statuses into booleans, colours
 * and text alignments for the UI. Most of them cast the bound value directly, so a value of
 * another type throws an invalid cast. ConvertBack is supported only by the negation converter;
 * the others throw NotSupportedException.
 */
using System;
using System.Globalization;
using PriraLix.MobileErp.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using XamSvg;

namespace PriraLix.MobileErp {
    public class BoolNotConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Negation is its own inverse, so ConvertBack repeats it and two-way bindings
            // round-trip.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return !(bool)value;
        }
    }

    public class NotEmptyConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // This tests the value's ToString, so any non-null object whose text is not empty
            // counts as non-empty.
            return value != null && !string.IsNullOrEmpty(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }

    public class ErrorColorConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return (bool)value? Color.Red : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }

    public class RecordColorFromStatus : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // On UWP, a page passed as the converter parameter has its toolbar icon backgrounds
            // refreshed on every conversion. A parameter that is not a page is ignored.
            if (Device.RuntimePlatform == Device.UWP) {
                ContentPage page = parameter as ContentPage;
                page?.Toolbar?.UpdateIconsBackgrounds();
            }
            switch ((Status)value) {
                case Status.Error:
                    return Theme.CardColorError;
                // Update-pending and refresh-pending share one colour. Any status not listed here
                // falls back to the toolbar background.
                case Status.UpdatePending:
                case Status.RefreshPending:
                    return Theme.CardColorUpdatePending;
                case Status.InsertPending:
                    return Theme.CardColorInsertPending;
                case Status.Processing:
                    return Theme.CardColorProcessing;
                default:
                    return Theme.ToolbarBackgroundColor;
            }
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }

    public class MessageAlignmentConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null)
                return TextAlignment.Start;
            // On Android, End is chosen when the UI direction and the text direction differ, for
            // example an RTL UI showing Latin text. On other platforms, End is chosen only when
            // both the UI and the text are RTL.
            return (Device.RuntimePlatform == Device.Android ? Translate.RTL != value.ToString().IsRTLString() : (Translate.RTL && value.ToString().IsRTLString())) ? TextAlignment.End : TextAlignment.Start;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
