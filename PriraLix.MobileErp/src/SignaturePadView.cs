/*
 * Holds the signature pad's settings: translated caption and clear texts, colors from Theme, and
 * fixed stroke and border widths.
 */
using System;
using Xamarin.Forms;
using Syncfusion.Drawing;
using Xamarin.Forms.PlatformConfiguration;

namespace PriraLix.MobileErp
{
	public class SignaturePadView : View
	{
		/// <summary>
		/// SignatureView invokes this when HasSigned turns true to collect the drawn points. A null
		/// delegate yields null points.
		/// </summary>
		public Func<PointF[]> GetPointsFunc;
		public const float StrokeWidth = 4.0f;
		public const float BorderWidth = 2.0f;

		public string CaptionText { get; set; }
		public string ClearText { get; set; }
		public Color SignatureColor { get; set; }
		public new Color BorderColor { get; set; }

		public SignaturePadView()
		{
			CaptionText = TranslateExtensions.translateDictKey("sign_here");
			ClearText = TranslateExtensions.translateDictKey("clear_btn");
			SignatureColor = Theme.SignatureColor;
			BackgroundColor = Theme.SignaturePadBgColor;
			BorderColor = Theme.SignaturePadBorderColor;
		}
	}
}
