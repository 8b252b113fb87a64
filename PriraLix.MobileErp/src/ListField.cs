/*
 * Wraps a ListColumn and its owning ListRecord, exposes the column's layout settings, and turns
 * the field's text into SpanStyle lists for display. FieldText and FirstFieldText call
 * FormatFieldText, which gathers the shown fields sharing this field's Line and ColumnNumber. Each
 * of those fields appends its title span and then its text, split around search matches for
 * highlighting, into one shared list. Android and other platforms pick different span styles and
 * directional marks. The neighbor list is cached until DesignResetText clears it, so layout
 * changes made through the Set methods need that reset to take effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
	public class ListField : Field
	{
		private ListColumn listCol { get; set; }

		/// <summary>
		/// The setter stores the value as a ListColumn before passing it to the base; a value of
		/// any other Column type makes the cast throw.
		/// </summary>
		protected override Column Col
		{
			get { return listCol; }
			set
			{
				listCol = (ListColumn)value;
				base.Col = value;
			}
        }

		public override string Title
		{
			get
			{
				return listCol.Title;
			}
		}

		public bool ToShow
		{
			get
			{
				return listCol.IsFieldShown;
			}
		}
		/// <summary>
		/// True for fields hidden from the list that are not key or deletion-marker fields, so only
		/// user-visible hidden columns are offered in design mode.
		/// </summary>
		public bool ToShowInDesignMode { get { return !ToShow && !IsPK && !IsFK && !IsDeletionMarker; } }

		public bool ShowIcon { get { return listCol.ToShow && Type == ColType.Action && !string.IsNullOrEmpty((string)Value); } }
		public bool ShowPicture { get { return listCol.IsPicture && !string.IsNullOrEmpty((string)Value); } }
		public bool IsDescendingSort { get { return listCol.IsDescendingSort; } }
		public bool IsReturnValue { get { return listCol.IsReturnValue; } }
		public int Line { get { return listCol.Line; } }
		public int OrderInLine { get { return listCol.OrderInLine; } }
		public string Separator { get { return listCol.Separator; } }
		public bool ShowTitle { get { return listCol.ShowTitle && !IgnoreTitles; } }
		public int SortOrder { get { return listCol.SortOrder; } }
		public int ColumnNumber { get { return listCol.Col; } }
		public bool IsCalendar { get { return listCol.IsCalendar; } }
		
		public bool IsForSearch { get { return listCol.IsForSearch; } }
		
		public FontStyle FontStyle { get { return listCol.FontStyle; } }
		public FontStyle TitleStyle { get { return listCol.TitleStyle; } }

		public ListRecord Parent { get; set; }

		protected override Record Rec
		{
			get
			{
				return Parent;
			}
		}

		public override bool IsId
		{
			get
			{
				return listCol.IsId;
			}
		}

		public ListField(ListColumn col, ListRecord rec) : base(col)
		{
			Parent = rec;
		}

		List<ListField> _neighborFields;
		List<ListField> neighborFields { get {
				if (_neighborFields == null)
					_neighborFields = Parent?.ListFields?.Where(x => x != null && x.Line == Line && x.ColumnNumber == ColumnNumber && x.ToShow)?.OrderBy(x => x.OrderInLine)?.ToList();
				return _neighborFields;
			} }

		private bool isEmptyLine(string line)
        {
			// Treats a string holding only a right-to-left mark the same as an empty string.
			return string.Empty.Equals(line) || "\u200F".Equals(line);
        }


		/// <summary>
		/// In createSpanShared, text starting with one of these characters gets a left-to-right
		/// mark instead of a right-to-left mark.
		/// </summary>
		const string specialCharacters = "~`!@^&*()_={}[]\\|;'\"<>?-+";

		/// <summary>
		/// Appends this field's spans to a list shared with its neighbors. notEmpty says earlier
		/// fields already added spans, which selects the "second" title styles. onlyfirst stops
		/// after the first span is added.
		/// </summary>
		private void formatOneFieldText(List<SpanStyle> list, string search, bool notEmpty, bool onlyfirst, bool isDesignMode = false)
		{
			
			var recList = Parent?.Parent;
			bool isGallery = recList != null && recList.IsGalleryMode;
			if (listCol.FirstTitleSpan != null)
				listCol.FirstTitleSpan.DesignDisabledStyle = false;
			// In design mode the design title span always leads an empty list.
			if (isDesignMode && list.Count == 0)
			{
				var ds = listCol.DesignTitleSpan;
				list.Add(ds);
				if (onlyfirst)
					return;
			}
			if (Device.RuntimePlatform == Device.Android)
			{

				string line = DisplayText;

				if (ShowTitle && ToShow && !isDesignMode)
				{
					// The span is chosen by gallery mode and by whether this field comes first in
					// the line.
					var ls = isGallery ? notEmpty ? listCol.GallerySecondTitleSpan : listCol.GalleryFirstTitleSpan : notEmpty ? listCol.SecondTitleSpan : listCol.FirstTitleSpan;
					list.Add(ls);
					if (onlyfirst)
						return;
				}

				// On Android this no-title span is added only after an earlier span, unlike the
				// branch for other platforms.
				if (ShowTitle == false && !string.IsNullOrEmpty(DisplayText) && notEmpty && ToShow && !isDesignMode)
				{
					SpanStyle span;
					if (listCol.IsTitleRTL || line.IsRTLString())
					{
						span = isGallery ? Translate.RTL && !DisplayText.StartsWithRTL() ? listCol.GallerySecondTitleLtrRTLSpan : listCol.GalleryNoTitleSpan : Translate.RTL && !DisplayText.StartsWithRTL() ? listCol.SecondTitleLtrRTLSpan : listCol.NoTitleSpan;
					}
					else
						span = isGallery ? listCol.GalleryNoTitleSpan : listCol.NoTitleSpan;

					if (!ToShow)
						span.ForegroundColor = Theme.DefaultTextColor;

					list.Add(span);
					if (onlyfirst)
						return;
				}


				int lastindex = 0;

				// lastindex is still 0 here, so ConvertHebrewText always receives true.
				if (Translate.RTL)
					line = ConvertHebrewText(lastindex == 0);

				if (!string.IsNullOrEmpty(search))
				{
					// search is used as a regex pattern on the lowercased line, and the pieces are
					// cut from the original line. Example: "abcXYZabc" with "xyz" gives "abc", a
					// matched "XYZ", and then the remaining "abc".
					MatchCollection matches = Regex.Matches(line.ToLower(), search);
					if (matches != null && matches.Count > 0)
					{
						foreach (Match match in matches)
						{
							if (match.Index != lastindex)
							{
								list.Add(createSpan(line.Substring(lastindex, match.Index - lastindex), false, false, false));
								if (onlyfirst)
									return;
							}
							list.Add(createSpan(line.Substring(match.Index, match.Length), true, false, false));
							if (onlyfirst)
								return;
							lastindex = match.Index + match.Length;
						}
					}
				}
				if (lastindex != line.Length)
				{
					// notPartedSpan is true only when no match consumed text, that is, when the
					// whole line becomes one span.
					var ss = createSpan(line.Substring(lastindex, line.Length - lastindex), false, false, lastindex == 0);
					if (!ToShow)
						ss.ForegroundColor = Theme.DefaultTextColor;
					list.Add(ss);
					return;
				}
			}
			else
			{
				string line = DisplayText;

				if (ShowTitle && ToShow && !isDesignMode)
				{
					SpanStyle ss;
					if (listCol.IsTitleRTL || line.IsRTLString())
					{
						ss = isGallery ? notEmpty ? listCol.GallerySecondTitleRTLSpan : listCol.GalleryFirstTitleRTLSpan : notEmpty ? listCol.SecondTitleRTLSpan : listCol.FirstTitleRTLSpan;						
					} else
						ss =  isGallery ? notEmpty ? listCol.GallerySecondTitleSpan : listCol.GalleryFirstTitleSpan : notEmpty ? listCol.SecondTitleSpan : listCol.FirstTitleSpan;
					if (!ToShow)
						ss.ForegroundColor = Theme.DefaultTextColor;
					list.Add(ss);
					if (onlyfirst)
						return;
				}

				// Unlike Android, this also applies to the first field, using the NoTitleFirst
				// styles when notEmpty is false.
				if (ShowTitle == false && !string.IsNullOrEmpty(DisplayText) && ToShow && !isDesignMode)
				{
					bool rtl = listCol.IsTitleRTL || line.IsRTLString();
					SpanStyle ss =  isGallery ? !notEmpty ? listCol.GalleryNoTitleFirstSpan : rtl ? listCol.GalleryNoTitleRTLSpan : listCol.GalleryNoTitleSpan : !notEmpty ? listCol.NoTitleFirstSpan : rtl ? listCol.NoTitleRTLSpan : listCol.NoTitleSpan;
					list.Add(ss);				
					if (onlyfirst)
						return;
				}

				int lastindex = 0;

				if (Translate.RTL)
					line = ConvertHebrewText(lastindex == 0);

				if (!string.IsNullOrEmpty(search))
				{
					MatchCollection matches = Regex.Matches(line.ToLower(), search);
					if (matches != null && matches.Count > 0)
					{
						foreach (Match match in matches)
						{
							if (match.Index != lastindex)
							{								
								string txt = line.Substring(lastindex, match.Index - lastindex);
								if (Translate.RTL && txt.IsRTLString())
									txt = '\u200F' + txt;
								list.Add(createSpan(txt, false, false, false));
								if (onlyfirst)
									return;
							}
							list.Add(createSpan(line.Substring(match.Index, match.Length), true, false, false));
							if (onlyfirst)
								return;
							lastindex = match.Index + match.Length;
						}
					}
				}
				if (lastindex != line.Length)
				{
					var ss = createSpan(line.Substring(lastindex, line.Length - lastindex), false, false, lastindex == 0);
					if (!ToShow)
						ss.ForegroundColor = Theme.DefaultTextColor;
					list.Add(ss);
				}
			}
		}

		/// <summary>
		/// Returns empty when not in right-to-left mode, when the text is empty, or when no
		/// right-to-left character occurs. Otherwise it returns the part of the reversed text
		/// before its first right-to-left character, reversed back.
		/// </summary>
		static string getPreviousRtlText(string text)
		{
			if (!Translate.RTL || string.IsNullOrEmpty(text))
				return string.Empty;
			string revt = HebConvert.Reverse(text);
			char lastRtlChar = string.IsNullOrEmpty(revt) ? '\0' : revt.ToCharArray().FirstOrDefault(c => c.IsRTLChar());
			if (lastRtlChar == '\0')
				return string.Empty;
			return HebConvert.Reverse(revt.Substring(0, revt.IndexOf(lastRtlChar)));
		}

		/// <summary>
		/// In design mode or with currentOnly, only this field is formatted, with notEmpty false.
		/// Otherwise every neighbor formats in OrderInLine order into one list.
		/// </summary>
		public IEnumerable<SpanStyle> FormatFieldText(string search, bool onlyfirst = false, bool currentOnly = false, bool isDesignMode = false)
		{
			List<SpanStyle> list = new List<SpanStyle>();
			if (isDesignMode | currentOnly)
			{
				formatOneFieldText(list, search, list.Count > 0, onlyfirst, isDesignMode);
				return list;
			}
			if (neighborFields != null)
				foreach (var field in neighborFields)
					field.formatOneFieldText(list, search, list.Count > 0, onlyfirst);

			return list;
		}

		/// <summary>
		/// Returns the first shown, non-empty title or non-empty display text among the neighbors,
		/// in order, or empty.
		/// </summary>
		public string SimpleFieldText()
		{
			if (neighborFields != null)
				foreach (var field in neighborFields)
                {
					if (field.ShowTitle && !string.IsNullOrEmpty(field.Title))
						return field.Title;
					if (!string.IsNullOrEmpty(field.DisplayText))
						return field.DisplayText;
                }				
			return string.Empty;
		}

        private SpanStyle createSpan(string text, bool isMatched, bool isTitle, bool notPartedSpan) => createSpanShared(text, isMatched && IsForSearch, notPartedSpan, listCol.IsTitleRTL || DisplayText.IsRTLString(), isTitle ? TitleStyle : this.FontStyle, Line == 1 && !IgnoreTitles, Type);

		/// <summary>
		/// Text changes only on iOS, with non-empty text and checkLanguageMarks set; otherwise it
		/// passes through unchanged.
		/// </summary>
		internal static SpanStyle createSpanShared(string text, bool isMatched, bool notPartedSpan, bool containsRTL, FontStyle style, bool firstLine, ColType type = ColType.String, bool checkLanguageMarks = false)
		{
			if ((Device.RuntimePlatform == Device.iOS && !string.IsNullOrEmpty(text)) && checkLanguageMarks)
			{
				if (!notPartedSpan & checkLanguageMarks)
					return new SpanStyle(style, text, isMatched, firstLine);
				bool fChar = text.StartsWithRTL();
				if (fChar && !notPartedSpan && Translate.RTL)
					text += '\u200F';
				else if (Translate.RTL && containsRTL && !fChar)
				{
					// Mixed text in a right-to-left UI that does not start with a right-to-left
					// character is prefixed with a mark.
					if (specialCharacters.Contains(text[0].ToString()))
						text = '\u200E' + text;
					else
						text = '\u200F' + text;
				}
				else if (Translate.RTL && (notPartedSpan || !containsRTL))
				{
					if (!fChar)
						text = (notPartedSpan && type != ColType.Time && type != ColType.DateTime ? '\u200F' : '\u200E') + text;
				}
			}
			return new SpanStyle(style, text, isMatched, firstLine);
		}

		/// <summary>
		/// Detects right-to-left content from the whole allText rather than the piece, and turns on
		/// the iOS mark handling.
		/// </summary>
		internal static SpanStyle CreateSpanDefaultStyle(string allText, string text, bool isMatched, bool notPartedSpan = true)
			=> createSpanShared(text, isMatched, notPartedSpan, allText.IsRTLString(), Theme.DefaultTextFontStyle, false, ColType.String, true);

        public IEnumerable<SpanStyle> FieldText
		{
			// When titles are ignored, IgnoreTitles acts as currentOnly, so only this field's own
			// text is formatted.
			get { return FormatFieldText(Parent?.Parent?.SearchTextForHighlight, false, IgnoreTitles); }
		}

		public IEnumerable<SpanStyle> FirstFieldText
		{
			get { return FormatFieldText(Parent?.Parent?.SearchTextForHighlight, true); }
		}

		public bool ColumnToShowValue => listCol?.ToShow??false;

		internal void SetToShow(bool v)
		{
			if (listCol!=null)
				listCol.ToShow = v;
		}

		internal void SetLine(int value)
		{
			if (listCol != null)
				listCol.Line = value;
		}

		internal void SetOrderInLine(int value)
		{
			if (listCol != null)
				listCol.OrderInLine = value;
		}

		internal void SetColumn(int value)
		{
			// Only column 1 or 2 is accepted; any other value leaves the column unchanged.
			if (listCol!=null)
				if (value == 1 || value == 2)
					listCol.Col = value;
		}

		internal void SetShowTitle(bool value)
		{
			if (listCol != null)
				listCol.ShowTitle = value;
		}

		/// <summary>
		/// The neighbor cache must be cleared after SetLine, SetColumn, SetOrderInLine or
		/// SetToShow, or formatting keeps the old grouping.
		/// </summary>
		internal void DesignResetText()
		{
			DisplayText = null;
			_neighborFields = null;
		}
	}
}
