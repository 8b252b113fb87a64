/*
 * Declares a view holding one bindable Date, two-way by default, whose default is the UTC time
 * captured once when the static property is created.
 */
using System;
using Xamarin.Forms;
using PriraLix.MobileErp.Models.DataModel;

namespace PriraLix.MobileErp
{
    public class DateView : View
    {
        public static BindableProperty DateProperty =
BindableProperty.Create("Date",
                        typeof(DateTime),
                        typeof(DateView), DateTime.UtcNow, BindingMode.TwoWay);

        public DateTime Date { get => (DateTime)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

    }
}
