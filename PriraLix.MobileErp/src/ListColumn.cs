/*
 * Describes one column of a record list and prepares the styled text spans used to draw its title
 * and separator on Android and iOS. Layout position comes from Line and Col. When the parent list
 * is in gallery mode, Line is folded into one number per cell. DBSeparator feeds the display
 * Separator, and the font and title styles are resolved lazily from their style names.
 * PrepareTitles then builds plain and gallery variants of each span, chosen by platform, design
 * mode, ShowTitle and title direction.
 */
using System;
using Xamarin.Forms;
using PriraLix.MobileErp.Models;
using static PriraLix.MobileErp.Models.Extensions;

namespace PriraLix.MobileErp
{
    public class ListColumn : Column
    {
        /// <summary>
        /// Used only to learn whether the list is in gallery mode. Null means normal mode.
        /// </summary>
        private RecordList parentRecord;
        public ListColumn(RecordList parent = null)
        {
            parentRecord = parent;
        }
        string _columnName;
        /// <summary>
        /// Falls back to Name until a column name is assigned.
        /// </summary>
        public string ColumnName { get => _columnName ?? Name; set => _columnName = value; }
        public int Col { get; set; }

        public string FontStyleName { get; set; }

        public bool IsDescendingSort { get; set; }

        public bool IsReturnValue { get; set; }

        public const int GalleryModeMultiplier = 1000;

        int _line;
        public int Line { get => isGalleryMode ? _line * GalleryModeMultiplier + Col : _line; set => _line = value; }

        bool isGalleryMode => parentRecord?.IsGalleryMode ?? false;

        public int OrderInLine { get; set; }

        public string Separator { get; private set; }

        string _dbSeparator;

        public string DBSeparator
        {
            get => _dbSeparator;
            set
            {
                // The field is set first because updateSeparator reads _dbSeparator rather than
                // its argument.
                _dbSeparator = value;
                updateSeparator(value);
            }
        }

        const string addSpaceAfterSeparator = ",";

        void updateSeparator(string value)
        {
            // A blank or whitespace separator becomes a single space, "," becomes ", ", and any
            // other separator is kept as is. On iOS in an RTL UI an RLM is appended.
            Separator = (string.IsNullOrWhiteSpace(value) ? " " : _dbSeparator + (addSpaceAfterSeparator.Equals(_dbSeparator) ? " " : string.Empty)) + (Device.RuntimePlatform == Device.iOS && Translate.RTL ? RLM : string.Empty);
        }

        public bool ShowTitle { get; set; }

        internal SpanStyle DesignTitleSpan { get; private set; }
        internal SpanStyle FirstTitleSpan { get; private set; }
        internal SpanStyle SecondTitleSpan { get; private set; }
        internal SpanStyle NoTitleFirstSpan { get; private set; }
        internal SpanStyle NoTitleSpan { get; private set; }

        internal SpanStyle NoTitleRTLSpan { get; private set; }
        internal SpanStyle FirstTitleRTLSpan { get; private set; }
        internal SpanStyle SecondTitleRTLSpan { get; private set; }
        internal SpanStyle SecondTitleLtrRTLSpan { get; private set; }

        internal SpanStyle GalleryFirstTitleSpan { get; private set; }
        internal SpanStyle GallerySecondTitleSpan { get; private set; }
        internal SpanStyle GalleryNoTitleFirstSpan { get; private set; }
        internal SpanStyle GalleryNoTitleSpan { get; private set; }

        internal SpanStyle GalleryNoTitleRTLSpan { get; private set; }
        internal SpanStyle GalleryFirstTitleRTLSpan { get; private set; }
        internal SpanStyle GallerySecondTitleRTLSpan { get; private set; }
        internal SpanStyle GallerySecondTitleLtrRTLSpan { get; private set; }

        internal bool IsTitleRTL { get; private set; }


        public void PrepareTitles(bool isDesignMode = false, bool isTableView = false)
        {
            // In gallery mode Line is at least 1000, so a column never counts as first-line there.
            // Table views never count either.
            bool isFirstLineCol = !isTableView && Line == 1;
            IsTitleRTL = Title.IsRTLString();
            // Android branch. Spans not assigned in the chosen branch keep whatever an earlier
            // call left, or null.
            if (Device.RuntimePlatform == Device.Android)
            {
                // Design mode builds both the title and the no-title spans. Each gallery variant
                // passes false where its plain counterpart passes isFirstLineCol.
                if (isDesignMode)
                {
                    // Title spans end with ": ", and in an RTL UI an RLM follows the title. For
                    // example, "Name" gives "Name: " in an LTR UI.
                    FirstTitleSpan = ListField.createSpanShared(Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, false, TitleStyle, isFirstLineCol, Type);
                    GalleryFirstTitleSpan = ListField.createSpanShared(Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, false, TitleStyle, false, Type);
                    SecondTitleSpan = ListField.createSpanShared(Separator + Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, false, TitleStyle, isFirstLineCol, Type);
                    GallerySecondTitleSpan = ListField.createSpanShared(Separator + Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, false, TitleStyle, false, Type);
                    // This variant passes true as the fourth argument, as every span named RTL
                    // does.
                    SecondTitleLtrRTLSpan = ListField.createSpanShared((Translate.RTL ? RLM : string.Empty) + Separator, false, true, true, TitleStyle, isFirstLineCol, Type);
                    GallerySecondTitleLtrRTLSpan = ListField.createSpanShared((Translate.RTL ? RLM : string.Empty) + Separator, false, true, true, TitleStyle, false, Type);
                    NoTitleSpan = ListField.createSpanShared(Separator, false, true, false, FontStyle, isFirstLineCol, Type);
                    GalleryNoTitleSpan = ListField.createSpanShared(Separator, false, true, false, FontStyle, false, Type);
                }
                else if (ShowTitle)
                {
                    FirstTitleSpan = ListField.createSpanShared(Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, false, TitleStyle, isFirstLineCol, Type);
                    GalleryFirstTitleSpan = ListField.createSpanShared(Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, false, TitleStyle, false, Type);
                    SecondTitleSpan = ListField.createSpanShared(Separator + Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, false, TitleStyle, isFirstLineCol, Type);
                    GallerySecondTitleSpan = ListField.createSpanShared(Separator + Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, false, TitleStyle, false, Type);
                }
                else
                {
                    SecondTitleLtrRTLSpan = ListField.createSpanShared((Translate.RTL ? RLM : string.Empty) + Separator, false, true, true, TitleStyle, isFirstLineCol, Type);
                    GallerySecondTitleLtrRTLSpan = ListField.createSpanShared((Translate.RTL ? RLM : string.Empty) + Separator, false, true, true, TitleStyle, false, Type);
                    NoTitleSpan = ListField.createSpanShared(Separator, false, true, false, FontStyle, isFirstLineCol, Type);
                    GalleryNoTitleSpan = ListField.createSpanShared(Separator, false, true, false, FontStyle, false, Type);
                }
                // The design title uses ColumnName when Title is empty.
                var text = (!string.IsNullOrEmpty(Title) ? Title : ColumnName) + (Translate.RTL ? RLM : string.Empty) + ": ";
                DesignTitleSpan = ListField.createSpanShared(text, false, true, false, TitleStyle, isFirstLineCol, Type);
                // Replaces the title style's colour with the theme's default text colour.
                DesignTitleSpan.ForegroundColor = Theme.DefaultTextColor;
            }
            else // iOS
            {
                // The iOS branch also builds separate RTL variants of each span, with true as the
                // fourth argument.
                if (isDesignMode)
                {
                    FirstTitleSpan = ListField.createSpanShared(Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, false, TitleStyle, isFirstLineCol, Type);
                    GalleryFirstTitleSpan = ListField.createSpanShared(Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, false, TitleStyle, false, Type);
                    SecondTitleSpan = ListField.createSpanShared(Separator + Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, false, TitleStyle, isFirstLineCol, Type);
                    GallerySecondTitleSpan = ListField.createSpanShared(Separator + Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, false, TitleStyle, false, Type);

                    FirstTitleRTLSpan = ListField.createSpanShared(Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, true, TitleStyle, isFirstLineCol, Type);
                    GalleryFirstTitleRTLSpan = ListField.createSpanShared(Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, true, TitleStyle, false, Type);
                    SecondTitleRTLSpan = ListField.createSpanShared(Separator + Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, true, TitleStyle, isFirstLineCol, Type);
                    GallerySecondTitleRTLSpan = ListField.createSpanShared(Separator + Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, true, TitleStyle, false, Type);

                    // Holds only a direction mark: RLM in an RTL UI and LRM otherwise.
                    NoTitleFirstSpan = new SpanStyle(TitleStyle, string.Empty + (Translate.RTL ? RLM : LRM), false, isFirstLineCol);
                    GalleryNoTitleFirstSpan = new SpanStyle(TitleStyle, string.Empty + (Translate.RTL ? RLM : LRM), false, false);
                    NoTitleSpan = ListField.createSpanShared(Separator, false, true, false, FontStyle, isFirstLineCol, Type);
                    GalleryNoTitleSpan = ListField.createSpanShared(Separator, false, true, false, FontStyle, false, Type);
                    // In an LTR UI an LRM is appended after the separator. In an RTL UI the
                    // separator stands alone.
                    NoTitleRTLSpan = ListField.createSpanShared(Separator + (!Translate.RTL ? LRM : string.Empty), false, true, true, FontStyle, isFirstLineCol, Type);
                    GalleryNoTitleRTLSpan = ListField.createSpanShared(Separator + (!Translate.RTL ? LRM : string.Empty), false, true, true, FontStyle, false, Type);
                }
                else if (ShowTitle)
                {
                    // Non-RTL title spans are built only when the title is not RTL text. RTL
                    // variants are built for every title.
                    if (!IsTitleRTL)
                    {
                        FirstTitleSpan = ListField.createSpanShared(Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, false, TitleStyle, isFirstLineCol, Type);
                        GalleryFirstTitleSpan = ListField.createSpanShared(Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, false, TitleStyle, false, Type);
                        SecondTitleSpan = ListField.createSpanShared(Separator + Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, false, TitleStyle, isFirstLineCol, Type);
                        GallerySecondTitleSpan = ListField.createSpanShared(Separator + Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, false, TitleStyle, false, Type);
                    }

                    FirstTitleRTLSpan = ListField.createSpanShared(Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, true, TitleStyle, isFirstLineCol, Type);
                    GalleryFirstTitleRTLSpan = ListField.createSpanShared(Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, true, TitleStyle, false, Type);
                    SecondTitleRTLSpan = ListField.createSpanShared(Separator + Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, true, TitleStyle, isFirstLineCol, Type);
                    GallerySecondTitleRTLSpan = ListField.createSpanShared(Separator + Title + (Translate.RTL ? RLM : string.Empty) + ": ", false, true, true, TitleStyle, false, Type);
                }
                else
                {
                    NoTitleFirstSpan = new SpanStyle(TitleStyle, string.Empty + (Translate.RTL ? RLM : LRM), false, isFirstLineCol);
                    GalleryNoTitleFirstSpan = new SpanStyle(TitleStyle, string.Empty + (Translate.RTL ? RLM : LRM), false, false);
                    NoTitleSpan = ListField.createSpanShared(Separator, false, true, false, FontStyle, isFirstLineCol, Type);
                    GalleryNoTitleSpan = ListField.createSpanShared(Separator, false, true, false, FontStyle, false, Type);
                    NoTitleRTLSpan = ListField.createSpanShared(Separator + (!Translate.RTL ? LRM : string.Empty), false, true, true, FontStyle, isFirstLineCol, Type);
                    GalleryNoTitleRTLSpan = ListField.createSpanShared(Separator + (!Translate.RTL ? LRM : string.Empty), false, true, true, FontStyle, false, Type);
                }
                var text = (!string.IsNullOrEmpty(Title) ? Title : ColumnName);
                // In an RTL UI a non-RTL title is wrapped in RLM marks, so "Price" becomes RLM,
                // "Price", RLM, then ": ". An RTL title, or any title in an LTR UI, gets no marks.
                var lra = Translate.RTL && !text.IsRTLString() ? RLM : string.Empty;
                text = lra + text + lra + ": ";
                DesignTitleSpan = ListField.createSpanShared(text, false, true, false, TitleStyle, isFirstLineCol, Type);
                DesignTitleSpan.ForegroundColor = Theme.DefaultTextColor;
            }
        }

        public int SortOrder { get; set; }

        public string Title { get; set; }

        public string TitleStyleName { get; set; }

        public bool ToShow { get; set; }


        /// <summary>
        /// A column is drawn as a field only when it is shown, sits at a positive line and column,
        /// and is neither an image type nor a URL. URL columns count under IsPicture instead.
        /// </summary>
        public bool IsFieldShown => ToShow && Col > 0 && Line > 0 && Type != ColType.cViewImage && !IsUrl;

        public bool IsCalendar { get; set; }

        public bool IsPicture => ToShow && IsUrl;

        FontStyle _fontStyle;
        /// <summary>
        /// Resolved once and cached. An empty style name gives the theme's default text style, and
        /// an unknown name goes through GetFontStyleByKey's error path.
        /// </summary>
        public FontStyle FontStyle => _fontStyle ?? (_fontStyle = string.IsNullOrEmpty(FontStyleName) ? Theme.DefaultTextFontStyle : FontStyle.GetFontStyleByKey(FontStyleName));

        FontStyle _titleStyle;

        /// <summary>
        /// Image columns without a title style get the default icon style; all other columns get
        /// the default title style.
        /// </summary>
        public FontStyle TitleStyle => _titleStyle ?? (_titleStyle = string.IsNullOrEmpty(TitleStyleName) ? (Type == ColType.cViewImage ? Theme.DefaultIconFontStyle : Theme.DefaultTitleFontStyle) : FontStyle.GetFontStyleByKey(TitleStyleName));
        /// <summary>
        /// True for OrderInLine 0 through 10 inclusive. Negative or larger values exclude the
        /// column from search.
        /// </summary>
        public bool IsForSearch => OrderInLine >= 0 && OrderInLine <= 10;

        /// <summary>
        /// On top of the base test, only asset-parameter date or currency columns can be latitude
        /// or longitude.
        /// </summary>
        public override bool IsLatitude => base.IsLatitude && (Type == ColType.cDateInAssetParam || Type == ColType.cCurrencyInAssetParam);

        public override bool IsLongitude => base.IsLongitude && (Type == ColType.cDateInAssetParam || Type == ColType.cCurrencyInAssetParam);
    }
}
