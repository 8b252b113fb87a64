/*
 * Lets the user sign a PDF and saves the stamped result. Init reads the page's settings, and
 * stopEdit either cancels or calls sign. sign checks the mandatory fields, writes field values
 * into the parent command's "Input." expressions, and gets a PDF: downloaded online, or already
 * set offline. It then draws the captured stroke points and the visible field lines onto the
 * pages, saves the result through Peripherals.SaveSignature and hands the path back through
 * ReturnResult. Placement, colour and size come from the Languages table, and the size is cached
 * in a static field until ResetDbSignatureSize clears it.
 */
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// View model of the signature page
    /// </summary>
	public class SignatureViewModel : PageViewModel
	{
        /// <summary>
        /// Error message to show
        /// </summary>
        internal static string PdfDownloadErrorMsg = "Can't download signature file from server";
		/// <summary>
		/// Local path of the PDF being signed. When it is empty, downloadPdfFile fetches the file;
		/// otherwise it keeps the current value.
		/// </summary>
		private string pdf = null;

		/// <summary>
		/// PDF file
		/// </summary>
		public string PdfFile
		{
			get { return pdf; }
			set { SetProperty(ref pdf, value); }
		}

		/// <summary>
		/// Location used both by HtmlSource and by ShowUriCommand.
		/// </summary>
		private string html = null;

		/// <summary>
		/// Return html with signature details
		/// </summary>
		public string HtmlFile
		{
			get { return html; }
			set { SetProperty(ref html, value); }
		}

		/// <summary>
		/// Set from the page's IsEng flag; when true it turns off right-to-left handling even if
		/// Translate.RTL is set.
		/// </summary>
		bool iseng = false;
		/// <summary>
		/// Right-to-left mirrors the default corner placement, flips the rotation angle and
		/// right-aligns the field lines.
		/// </summary>
		private bool IsRtl { get { return Translate.RTL && !iseng; }  }
		/// <summary>
		/// Set to true at the start of sign and cleared by addSignature when the signature is
		/// empty; sign checks it after addSignature to stop without returning a result.
		/// </summary>
		private bool _hasSigned = false;
		/// <summary>
		/// Is form signed
		/// </summary>
		public bool HasSigned
		{
			get { return _hasSigned; }
			set { SetProperty(ref _hasSigned, value); }
		}

		/// <summary>
		/// Html file
		/// </summary>
		public WebViewSource HtmlSource { get { return new UrlWebViewSource() { Url = HtmlFile }; } }

		private Stream _signatureStream;

		/// <summary>
		/// Signature as stream
		/// </summary>
		public Stream SignatureStream
		{
			get { return _signatureStream; }
			set { SetProperty(ref _signatureStream, value); }
		}

		/// <summary>
		/// Points in the drawing's own coordinate space. A PointF.Empty entry ends one stroke and
		/// starts the next.
		/// </summary>
		private PointF[] _signaturePoints;

		/// <summary>
		/// Array of points for signature (LineChart)
		/// </summary>
		public PointF[] SignaturePoints
		{
			get { return _signaturePoints; }
			set { SetProperty(ref _signaturePoints, value); }
		}

		/// <summary>
		/// Inits property values
		/// </summary>
		/// <param name="args">Array of arugments sent by constructor</param>
		public override void Init(object args = null)
		{
			base.Init(args);
			// Offline the PDF path comes straight from the page. Online it stays null so
			// downloadPdfFile downloads it while signing.
			PdfFile = IsOffLine ? (myPage as SignaturePage)?.PdfUrl : null;
			HtmlFile = (myPage as SignaturePage)?.HtmlUrl;
			iseng = (myPage as SignaturePage)?.IsEng ?? false;
			HasSigned = false;
			// Every field of the record is switched to popup editing.
			foreach (var pf in myRec.PageFields) pf.EditViaPopup = true;
        }

		/// <summary>
		/// Handle saving data
		/// </summary>
		public override void OnDisappearing()
		{
			// Input values go to the parent action whenever the page disappears, whether the form
			// was signed or cancelled.
			if (myPage is SignaturePage p && p.parentAction != null) p.parentAction.SaveInputValues(myRec);
			base.OnDisappearing();
		}

		/// <summary>
		/// Stops current edit mode
		/// </summary>
		/// <param name="action">Cancel or Ok</param>
		/// <param name="triggerAction">Trigger actions - ConfirmationAlert, etc.</param>
		/// <param name="ignoreNeedBack">To prevent recursion, we use ignoreNeedBack=true in RefreshContent() as we know we call this action and not InputBase</param>
		/// <returns></returns>
		protected override async Task<bool> stopEdit(ActionButtons action, TriggerActions triggerAction = TriggerActions.None, bool ignoreNeedBack = false)
		{
			// A failing CheckMaxNonSyncChanges turns Ok into Cancel, so the cancel branch below
			// runs instead of signing.
			if (action == ActionButtons.Ok) if (!await CheckMaxNonSyncChanges()) action = ActionButtons.Cancel; // Don't allow sign if too much non-sync data
			if (action != ActionButtons.Ok)
			{
                // On cancel, an offline PDF is deleted unless templates exist for the entry; then
                // the page gets a null result.
                if (IsOffLine && !HasTemplates)
                    DependencyService.Get<IFileManagement>().DeleteFile(PdfFile);

                await myPage.ReturnResult(null);
			}
			else await sign();
			// Returns true on every path, whatever signing produced.
			return true;
		}

		/// <summary>
		/// Number of fields to show
		/// </summary>
		public int FieldCount { get { return myRec.PageFields.Count(f => f.ToShow); } }

        /// <summary>
        /// Adds signature to given pdf file
        /// </summary>
        private async Task sign()
		{
            // When mandatory fields are missing, sign returns without calling ReturnResult.
            bool ok = await checkMandatoryFields();
            if (!ok) return;

            HasSigned = true;
            // Each parent command item whose Expr starts with "Input." has its Expr replaced in
            // place. The text after the six-character prefix names a record field, e.g.
            // "Input.Qty" looks up "Qty". A checkbox with a bool pending value becomes "1" or "0";
            // any other field becomes its DisplayText.
            if (((myPage as SignaturePage)?.parentAction?.signatureEditPageCmd?.Items?.Count ?? 0) > 0)
                foreach (var ci in (myPage as SignaturePage)
                    ?.parentAction?.signatureEditPageCmd?.Items?.Where(ci => ci.Expr.StartsWith("Input.")) ?? new List<CommandItem>())
                {
                    var f = (ci?.Expr != null && ci.Expr.Length > 6) ? myRec.FindField(ci.Expr.Substring(6)) : null;
                    if (f != null)
                        ci.Expr = f.Type == Models.ColType.CheckBox && f.PendingValue is bool b ? (b ? "1" : "0") : f.DisplayText;
                }

			// For every command type except ExecuteSignature, the signature is stamped onto the
			// real PDF and saved. ExecuteSignature skips this and leaves PdfFile as it is.
			if (myPage?.MyCmdType != Models.CommandType.ExecuteSignature)
			using (Stream s = await addSignature())  // use to make sure stream is disposed on exist from sign function
			{
				// If HasSigned is false, addSignature rejected an empty signature and already
				// showed an error, so sign returns quietly. A null stream with HasSigned still
				// true is reported to the page as a null result.
				if (!HasSigned || myPage == null) return;
				if (s == null)
				{
					await myPage.ReturnResult(null);
					return;
				}
				// SaveSign and EditSignatureForm copy pending values into empty field values
				// before the file is saved.
				if (myPage.MyCmdType == Models.CommandType.SaveSign || myPage.MyCmdType == Models.CommandType.EditSignatureForm) backupPendingValues(myRec.PageFields);
				// PdfFile is replaced by the path SaveSignature returns.
				PdfFile = await Peripherals.SaveSignature(myPage.myReference, s, "pdf", (myPage as SignaturePage)?.parentAction?.signatureEditPageCmd);
			}
			if (myPage?.MyCmdType == Models.CommandType.SaveSign || myPage?.MyCmdType == Models.CommandType.ExecuteSignature || 
				myPage?.MyCmdType == Models.CommandType.EditSignatureForm)
			{
				// A name of more than four characters is reused; otherwise a fresh name with
				// ".pdf" is made. The last four characters are then swapped for "-signature.pdf",
				// so "doc.pdf" becomes "doc-signature.pdf". addSignature(null) draws on a blank
				// one-page document, so this file holds only the signature and field lines.
				string outFile = (!string.IsNullOrEmpty(PdfFile) && PdfFile.Length > 4) ? PdfFile : DependencyService.Get<IFileManagement>().NewFileName(null) + ".pdf";
				using (Stream s = await addSignature(null))
					if (s != null) await Peripherals.SaveSignature(myPage.myReference, s, "pdf", (myPage as SignaturePage)?.parentAction?.signatureEditPageCmd, 
						outFile.Substring(0, outFile.Length - 4) + "-signature.pdf");
			}
			// The page receives PdfFile as the steps above left it.
			await myPage.ReturnResult(PdfFile);
		}

		/// <summary>
		/// Copies pending values into fields that have no value
		/// </summary>
		/// <param name="pageFields">Fields in recvord</param>
		private void backupPendingValues(List<PageField> pageFields)
		{
			// A null list is ignored.
			if (pageFields == null) return;
			foreach (var pf in pageFields)
			{
				// PendingValue is copied only when the current value's text is empty and the
				// pending value's text is not; fields that already have a value stay unchanged.
				if (string.IsNullOrEmpty(pf.ValueToString(pf.Value)) && !string.IsNullOrEmpty(pf.ValueToString(pf.PendingValue))) pf.Value = pf.PendingValue;
			}
		}

		/// <summary>
		/// Gets information for offilne pdf file
		/// </summary>
		public bool IsOffLine => (myPage as SignaturePage)?.IsOffLine ?? false;
		/// <summary>
		/// Do we have any templates for this entry
		/// </summary>
		public bool HasTemplates => (myPage as SignaturePage)?.HasTemplates ?? false;

		/// <summary>
		/// Downloads pdf file from server
		/// </summary>
		/// <returns>True if successful</returns>
		private async Task<bool> downloadPdfFile()
		{
			// Returns true without downloading when PdfFile is already set.
			IFileManagement fm = DependencyService.Get<IFileManagement>();
			Exception ex = null;
			if (string.IsNullOrEmpty(PdfFile)) try
				{
					// Temporary files are cleared before each download, except on UWP.
					if (Device.RuntimePlatform != Device.UWP) fm.CleanTempFiles();
					// A missing page or empty PdfUrl is logged and shown as the download error.
					if (myPage == null || !(myPage is SignaturePage) || string.IsNullOrEmpty((myPage as SignaturePage).PdfUrl))
					{
						Logger.AddMessageToLog("SignatureVM: downloadPdfFile failed. " + (myPage == null ? "myPage is null" : (myPage as SignaturePage)?.PdfUrl));
                        await App.INSTANCE.ShowErrorAndWait(PdfDownloadErrorMsg);
                        return false;
					}
					// The download is written to a temporary name derived from the URL, and the
					// returned path becomes PdfFile.
					string tempFileName = fm.TempFileName((myPage as SignaturePage).PdfUrl);
					PdfFile = await DependencyService.Get<IHttpClient>().DownloadFile((myPage as SignaturePage).PdfUrl, tempFileName);
					// A size of zero or less counts as a failed download, and the error message
					// includes the URL.
					if (DependencyService.Get<IFileManagement>().GetFileSize(PdfFile) <= 0)
					{
						await App.INSTANCE.ShowErrorWithUrlAndWait(PdfDownloadErrorMsg + ": " + (myPage as SignaturePage).PdfUrl);
						return false;
					}
				}
				catch (Exception e) { ex = e; }
			// Any exception from the download is logged and shown as the generic server error, and
			// the method returns false.
			if (ex != null)
			{
				Logger.AddErrorToLog(ex);
				if (App.INSTANCE != null) await App.INSTANCE.ShowErrorAndWait(App.INSTANCE.GetServerErrorMessage(), false, Title);
				return false;
			}
			return true;
		}

        /// <summary>
        /// Add signature to pdf file
        /// </summary>
		private async Task<Stream> addSignature()
		{
			// Gets the PDF to sign and checks it, then delegates drawing to addSignature(string).
			IFileManagement fm = DependencyService.Get<IFileManagement>();

            //In offline mode wait some more to make sure PdfFile and SignaturePoints are set
			if (IsOffLine) {
				// Offline: waits 200 ms, then up to five more 200 ms steps while SignaturePoints
				// is still null, for at most 1.2 seconds in total.
				await Task.Delay(200);
				for (int count = 5; count > 0 && SignaturePoints == null; count--) await Task.Delay(200);
			}
			else if (DependencyService.Get<ISystemMethods>().ConnectionAvaliable)
			{
				// Online: a failed download returns null. If no points have arrived yet, it waits
				// one extra 250 ms.
				if (!await downloadPdfFile()) return null;
				if (SignaturePoints == null || SignaturePoints.Length == 0) await Task.Delay(250);
			} else return null;

			// Without a connection the method also returns null; sign then reports a null result.
			if (myRec == null || myRec.PageFields == null || !Connection.HasActiveConnection) return null;
            string ext = WebServiceClient.getUriExtension(PdfFile);
			// The file must exist, be non-empty and have exactly the extension ".pdf"
			// (case-sensitive compare).
			if (PdfFile == null || fm.GetFileSize(PdfFile) <= 0 || !ext.Equals(".pdf"))
			{
				string s = ($"Pdf file {PdfFile} is empty or does not represent valid pdf document");
				Logger.AddMessageToLog(s);
				// Offline users see the detailed message; online users see the generic server
				// error.
				string s2 = IsOffLine ? s : App.INSTANCE.GetServerErrorMessage();
				await App.INSTANCE.ShowErrorAndWait(s2, false, Title);
				return null;
			}
			return await addSignature(PdfFile);
		}

        /// <summary>
        /// Calculate factor to scale signature
        /// </summary>
        private float calculateScale(float signSize, float desiredSize, float signatureWidth, float signatureHeight)
		{
			// A sign size in (0, 1] gives a factor of twice that value, e.g. 0.4 gives 0.8.
			// Otherwise the signature is fitted into desiredSize on both axes: desired 90, width
			// 300, height 100 gives min(0.3, 0.9) = 0.3.
			float factor = (signSize > 0 && signSize <= 1) ?
				(signSize * 2) :
				Math.Min(desiredSize / signatureWidth, desiredSize / signatureHeight);
			// prevent zero/infinity size
			if (factor == 0.0 || Single.IsInfinity(factor) || Single.IsNaN(factor)) factor = 1;
			// A zero, infinite or NaN factor has already been replaced by 1.
			return factor;
		}

        /// <summary>
        /// Make a pdf document from pdffile, or create an empty one
        /// </summary>
        private PdfLoadedDocument createLoadedDocument(string pdffile)
		{
			IFileManagement fm = DependencyService.Get<IFileManagement>();
			// With a file name, the file's bytes are loaded as the document.
			if (!string.IsNullOrEmpty(pdffile)) return new PdfLoadedDocument(fm.GetFileBytes(pdffile));
            // create an empty pdf document
            using (PdfDocument doc2 = new PdfDocument())
			{
				// Without a file, a blank single page is created, saved to memory and reloaded, so
				// the caller always gets a PdfLoadedDocument.
				doc2.Pages.Add();
				using (var ms2 = new MemoryStream())
				{
					doc2.Save(ms2);
					doc2.Close(true);
					return new PdfLoadedDocument(ms2.ToArray());
				}
			}
		}

		/// <summary>
		/// Column of Languages that holds a percent size, and the cap applied to it.
		/// </summary>
		private const string signatureSizeString = "SignatureSize";
		private const int maxSignaturePercent = 30;

		/// <summary>
		/// Signature size percent value
		/// </summary>
		/// <param name="placement">left/right/center</param>
		/// <param name="pageWidth">Page width</param>
		/// <param name="pageHeight">Page height</param>
		/// <returns>Signature size percent</returns>
		public float SignaturePercent(PriraLix.MobileErp.Models.SignaturePlacement placement, float pageWidth, float pageHeight)
		{
			// Default fractions: 12.5% for HorCenter, 10% for VertCenter and 15% for every other
			// placement.
			float signatureSize =
				placement == Models.SignaturePlacement.HorCenter ? 0.125f :
				placement == Models.SignaturePlacement.VertCenter ? 0.10f :
				0.15f;
			// The database size is read once and cached in the static field, and only when the
			// column exists. A missing or non-integer result is cached as 0, which keeps the
			// defaults. Quotes in the locale are doubled before it goes into the query.
			if (!dbSignatureSize.HasValue && Connection.HasActiveConnection && BaseTable.TableHasColumnName("Languages", signatureSizeString))
				dbSignatureSize = Connection.ActiveConnection.ExecuteQuery($"select {signatureSizeString} from Languages where Language = '{Translate.LocaleShort?.Replace("'", "''")}'", typeof(int))?.FirstOrDefault()?.FirstOrDefault() is int dbSize ? dbSize : 0;
				
			// Positive values above 30 are clamped to 30, also in the cache, e.g. 45 becomes 0.30.
			if (dbSignatureSize.HasValue && dbSignatureSize is int sz && sz > 0)
			{
				if (sz > maxSignaturePercent) dbSignatureSize = maxSignaturePercent;
				signatureSize = dbSignatureSize.Value / 100f;
			}
			// HorCenter measures along the page diagonal: for 595x842 the diagonal is about 1031,
			// times 0.125 gives about 128.9. Other placements use the page width, e.g. 595 × 0.15
			// = 89.25.
			return
				placement == Models.SignaturePlacement.HorCenter ? (float)(Math.Sqrt(pageHeight * pageHeight + pageWidth * pageWidth) * signatureSize) :
				pageWidth * signatureSize;
		}

		/// <summary>
		/// Draws the strokes and field lines onto the PDF at pdffile, or onto a blank page when
		/// pdffile is null, and returns the saved document as a stream.
		/// </summary>
		private async Task<Stream> addSignature(string pdffile)
		{
			// Takes the row for the current locale, or else the first row. Columns 1 and 2 hold
			// the placement value and the index into Theme.FontColors; without a row, HorCenter
			// and colour 0 are used.
			var query = Connection.ActiveConnection?.ExecuteQuery($"select Language, SignaturePosition, SignatureColor from Languages", typeof(string), typeof(long), typeof(long));
			Tuple<long, long> settings = null;
			if (query != null && query.Count() > 0)
			{
				List<object> lang = query.Where(l => Translate.LocaleShort.Equals(l[0])).FirstOrDefault() ?? query.ElementAt(0);
				if (lang != null && lang.Count > 2) settings = new Tuple<long, long>((long)lang[1], (long)lang[2]);
			}
			if (settings == null) Logger.AddMessageToLog("Can't retrieve signature placement from database");
			SignaturePage sp = myPage as SignaturePage;

			// A size or custom coordinate of -1 means unset: calculateScale then fits to the
			// maximum size, and a custom position needs both coordinates to be zero or more.
			bool border = sp?.HasBorder ?? true;
			float signatureSize = (float)(sp?.SignaturePercentageSize ?? -1);
			float customX = (float)(sp?.SignatureCustomX ?? -1), customY = (float)(sp?.SignatureCustomY ?? -1);
			Models.SignaturePlacement signPosition = (settings != null) ? (Models.SignaturePlacement)settings.Item1 : Models.SignaturePlacement.HorCenter;
			string fontColor = (settings != null) ? Theme.FontColors[(int)settings.Item2] : Theme.FontColors[0];

			// Fewer than two points counts as an empty signature. HasSigned is cleared, so sign
			// stops without returning a result.
			if (SignaturePoints == null || SignaturePoints.Length <= 1)
			{
				Logger.AddMessageToLog("Trying to add an empty signature");
				await App.INSTANCE.ShowErrorAndWait(TranslateExtensions.translateDictKey("empty_signature"), false, Title);
				HasSigned = false;
				return null;
			}

			PdfLoadedDocument doc = null;
			try
			{
				try
				{
					// The loading indicator is hidden in the outer finally on every path.
					PopupMenu.ShowLoading(TranslateExtensions.translateDictKey("signature_desc_prefix"));
					using (Stream fontStream = GetFontStream())
                    using (doc = createLoadedDocument(pdffile))
                    {
						if (doc?.Pages == null || doc?.Pages?.Count <= 0) return null;
						// The stroke bounds come from all points. The minimums skip the
						// PointF.Empty separators so those do not pull the box toward the origin.
						float pageWidth = doc.Pages[0].Graphics.ClientSize.Width,
							pageHeight = doc.Pages[0].Graphics.ClientSize.Height,
							maxX = SignaturePoints.Max(p => p.X),
							minX = SignaturePoints.Where(p => p != Syncfusion.Drawing.PointF.Empty).Min(p => p.X),
							minY = SignaturePoints.Where(p => p != Syncfusion.Drawing.PointF.Empty).Min(p => p.Y),
							maxY = SignaturePoints.Max(p => p.Y),
							width = maxX - minX,
							height = maxY - minY;
						// A single dot or a straight line has zero extent, so that extent is
						// replaced by a quarter of the page width.
						if (width <= 0) width = pageWidth / 4f;
						if (height <= 0) height = pageWidth / 4f;
						float maxFontHeight = 12f;
                        bool applyLastPage = false;
                        // Placement values at or beyond VertCenterLast are last-page variants.
                        // They are shifted back by the HorCenterLast-to-HorCenter distance and
                        // draw only on the final page. LastPageOnly on the page, when set,
                        // overrides this either way.
                        if (signPosition >= Models.SignaturePlacement.VertCenterLast)
                        {
                            signPosition -= (Models.SignaturePlacement.HorCenterLast - Models.SignaturePlacement.HorCenter);
                            applyLastPage = true;
                        }
                        if (sp?.LastPageOnly != null) applyLastPage = (bool)sp.LastPageOnly;
						// The maximum size is computed from the first page's size.
						float signatureMaxSize = SignaturePercent(signPosition, pageWidth, pageHeight);

						int pageIndex = 0;

						float scale = calculateScale(signatureSize, signatureMaxSize, width, height);
						// The font size is 12 divided by scale, so text shows at about 12 after
						// ScaleTransform, e.g. a scale of 0.3 gives 40.
						PdfFont font = GetPdfFont(fontStream, maxFontHeight / scale);

						// Shown fields that are not email, URL or checkbox, have display text and
						// no NextCmd are listed in ShowOrder as "Title: text". Each line is
						// converted for Hebrew drawing and measured with the font.
						List<Tuple<string, SizeF>> displayFields = myRec?.PageFields?.Where(f => f != null && f.ToShow && !f.IsEmail && !f.IsUrl &&
							f.Type != PriraLix.MobileErp.Models.ColType.CheckBox && !string.IsNullOrEmpty(f.DisplayText) && string.IsNullOrEmpty(f.NextCmd)).
							OrderBy(f => f.ShowOrder).Select(f=>f.Title + ": " + f.DisplayText)?.Where(s => !string.IsNullOrEmpty(s))?.
							Select(s => new Tuple<string,SizeF>(HebConvert.ConvertHebrew(s), font?.MeasureString(s) ?? SizeF.Empty))?.Where(s => s != null).ToList();
						// Margins are in signature units so they keep a fixed size once scaled.
						// Without a border they are 0.
						float displayFieldMargin = border ? maxFontHeight / 2f / scale : 0, displayFieldVertMargin = border ? 4f / scale : 0;
						// Field lines widen the box to the widest line and add their heights plus
						// one margin.
						if (displayFields?.Count > 0) {
							float maxWidth = displayFields.Max(s => s.Item2.Width);
							if (width < maxWidth) width = maxWidth;
							height += displayFields.Sum(s => s.Item2.Height) + displayFieldMargin;
							if (width <= 0) width = pageWidth / 4f;
							if (height <= 0) height = pageWidth / 4f;
						}

						// corner of the border rectangle
						float sigWhiteMinX =
							minX + (maxX - minX) / 2f - width / 2f - displayFieldMargin - displayFieldVertMargin / 2f, // center width
							sigWhiteMinY = minY - displayFieldMargin - displayFieldVertMargin / 2f;
						// "center of signed filled area" -- used for centering and rotation, in real coords
						PointF sigCenterP = new PointF((minX + (maxX - minX) / 2f), 
							sigWhiteMinY + height / 2f + displayFieldMargin + displayFieldVertMargin);
						// qx is the gap from the page edge: 12, or 36 for RightFloating. margin
						// and marginY are the gap plus half the scaled box, which is the
						// edge-to-centre distance.
						float qx = maxFontHeight * (signPosition == Models.SignaturePlacement.RightFloating ? 3 : 1), 
							margin = qx + (width + displayFieldMargin * 2) / 2 * scale, 
							marginY = qx + (height + displayFieldMargin * 2) / 2 * scale;
						PointF position;
                        
                        //Check if the user determine the location
                        if (customX >= 0 && customY >= 0) {
                            // When the box would cross the right or bottom edge, its centre is
                            // pulled back to the page size minus the margin; otherwise it is
                            // offset by half the margin. E.g. page 595, customX 550, margin 80:
                            // 630 > 595, so X = 515.
                            float calcCustomX=customX+margin> pageWidth ? pageWidth-margin : customX+ margin / 2;
                            float calcCustomY = customY + marginY > pageHeight ? pageHeight - marginY : customY + marginY / 2;
                            position = new PointF(calcCustomX,calcCustomY);
                        }
						// default place: on center
						else if (signPosition == Models.SignaturePlacement.HorCenter)
							position = new PointF(pageWidth / 2f, pageHeight / 2f);
						else
							// place in right-bottom corner
							position = new PointF(IsRtl ? margin : pageWidth - margin, 
								signPosition == Models.SignaturePlacement.VertCenter ? marginY : pageHeight - marginY);

						// Finally add signatures
						Xamarin.Forms.Color color = Xamarin.Forms.Color.FromHex(fontColor);
						// Xamarin colour channels run from 0 to 1 and are scaled to 0–255.
						PdfColor pdfColor = new PdfColor(
							(byte)(color.R * byte.MaxValue), (byte)(color.G * byte.MaxValue), (byte)(color.B * byte.MaxValue));
						// Stroke pen width 4, in signature units.
						PdfPen pen = new PdfPen(pdfColor, 4);
						PdfPen displayFieldPen = new PdfPen(pdfColor, displayFieldVertMargin);
						PdfPath path = new PdfPath();
						PdfSolidBrush brush = new PdfSolidBrush(pdfColor); 
						// bounding box of final white rectangle, used for border
						RectangleF boundingBox = new RectangleF(sigWhiteMinX, sigWhiteMinY, displayFieldMargin * 2 + width + displayFieldVertMargin, 
								displayFieldMargin * 2 + height + displayFieldVertMargin);

                        //Path location
						PdfPath singlePath = new PdfPath();
						// Consecutive non-empty points are joined by lines. A separator closes the
						// current stroke and resets backupPoint so the next stroke does not join
						// the previous one. A stroke's first point is joined to itself.
						PointF backupPoint = PointF.Empty;
						for (int i = 0; i < SignaturePoints.Length; i++)
						{
							PointF point = SignaturePoints[i];
							if (backupPoint == PointF.Empty) backupPoint = point;
							if (point != Syncfusion.Drawing.PointF.Empty)
							{
								singlePath.AddLine(backupPoint, point);
								backupPoint = point;
							}
							else
							{
								if (singlePath.PointCount > 0) path.AddPath(singlePath);
								singlePath = new PdfPath();
								backupPoint = Syncfusion.Drawing.PointF.Empty;
							}
						}
						// Adds the last stroke when the array does not end with a separator.
						if (singlePath.PointCount > 0) path.AddPath(singlePath);
                        //Create page objects
                        foreach (var page in doc.Pages) {
                            // pageIndex is 1-based; with applyLastPage only the final page is
                            // drawn.
                            pageIndex++;
                            if (page is PdfPageBase pageBase) {
                                if (applyLastPage && pageIndex<doc.Pages.Count)
                                    continue;
                                PdfGraphics gr = pageBase.Graphics;
                                if (gr != null) {
                                    // Transforms, in order: move to position, scale, rotate
                                    // HorCenter by the diagonal angle (about 54.8° for 595x842,
                                    // negative in RTL), then shift by sigCenterP. The result puts
                                    // the signature's centre at position.
                                    gr.Save();
                                    gr.SetTransparency(0.8f);
                                    gr.TranslateTransform(position.X, position.Y);
                                    gr.ScaleTransform(scale, scale);
                                    if (signPosition == Models.SignaturePlacement.HorCenter)
                                        gr.RotateTransform((IsRtl ? -1 : 1) * (float)(Math.Atan(pageHeight / pageWidth) * 180 / Math.PI));

                                    gr.TranslateTransform(-sigCenterP.X, -sigCenterP.Y);

                                    //Drawing signature, display fields and rectangle on pdf document
                                    gr.DrawPath(pen, path);

                                    // Field lines start one margin below the lowest stroke point,
                                    // and each moves down by its measured height.
                                    float displayFieldMaxY = maxY + (displayFields?.Count > 0 ? displayFieldMargin : 0);
                                    if (displayFields?.Count>0)
                                        foreach (Tuple<string, SizeF> dispField in displayFields) {
                                            // Lines are left-aligned to the box, or right-aligned
                                            // in RTL.
                                            float displayX = sigCenterP.X + (IsRtl ? width / 2f - dispField.Item2.Width : -width / 2f);
                                            gr.DrawString(dispField.Item1, font, brush, new PointF(displayX,displayFieldMaxY));
                                            displayFieldMaxY += dispField.Item2.Height;
                                        }

                                    if (border) gr.DrawRectangle(displayFieldPen, boundingBox);
                                }
                            }
                        }
                        // The stream is returned undisposed; sign disposes it with using.
                        MemoryStream ms2 = new MemoryStream();
						doc.Save(ms2);
						doc.Close(true);
						return ms2;
					}
				}
				catch (Exception ex)
				{
                    // Logs the file and its server link, closes the document and shows an
                    // invalid-PDF error, then returns null.
                    string url = WebServiceClient.buildServerUri((myPage as SignaturePage)?.PdfUrl);
					Logger.AddMessageToLog($"Error in adding signature for pdf file: {pdffile}{(!string.IsNullOrEmpty(url) ? ", file link: " + url : null)}");
					Logger.AddErrorToLog(ex);
					if (doc != null) doc.Close(true);
					await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("invalid_pdf_file"));
					return null;
				}
			}
			finally { PopupMenu.HideLoading(); }
		}

        /// <summary>
        /// Capture f:ShowUri command
        /// </summary>
        public ICommand ShowUriCommand => !IsOffLine ? new Xamarin.Forms.Command(async () => App.OpenrUriInBrowser(await WebServiceClient.buildServerUriAsync(HtmlFile))) :
                        new Xamarin.Forms.Command(async () => await App.INSTANCE.OpenUri(HtmlFile, Title));

        /// <summary>
        /// Clears the cached size so the next SignaturePercent reads the table again; the cache is
        /// shared by all instances.
        /// </summary>
        public static void ResetDbSignatureSize() { dbSignatureSize = null; }
		static int? dbSignatureSize = null;

		/// <summary>
		/// Get our DejaVu font as stream
		/// </summary>
		/// <returns></returns>
		public static Stream GetFontStream()
		{
			// Reads the DejaVuSans font embedded in this assembly.
			return typeof(SignatureViewModel).GetTypeInfo().Assembly.GetManifestResourceStream("PriraLix.MobileErp.Misc.DejaVuSans.ttf");
		}

		/// <summary>
		/// Create a PdfFont from fontStream and font size
		/// </summary>
		/// <param name="fontStream">Font stream (e.g. from embedded file)</param>
		/// <param name="fontSize">Font size</param>
		/// <returns>PdfFont object that can be used to write RTL text</returns>
		public static PdfFont GetPdfFont(Stream fontStream, float fontSize)
		{
			// A zero, negative, infinite or NaN size falls back to 15.
			if (fontSize <= 0 || Single.IsInfinity(fontSize) || Single.IsNaN(fontSize)) fontSize = 15;
			return new PdfTrueTypeFont(fontStream, fontSize);
		}
	}

}
