/*
 * A XAML markup extension that returns the element named ElementName in the XAML root object. It
 * returns null when no root provider exists or the root is not an Element.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriraLix.MobileErp
{
	[ContentProperty(nameof(ElementName))]
	public class ElementNameMarkupExtension : IMarkupExtension
	{
		public string ElementName { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			var svcProvider = serviceProvider.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider;
			if (svcProvider == null)
				return null;
			if (!(svcProvider.RootObject is Element root))
				return null;
			return root.FindByName<Element>(ElementName);
		}
	}
}
