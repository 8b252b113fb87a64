/*
 * A page built through the card-view base constructor and then switched to the signature page
 * type, paired with SignatureViewModel. It carries signature layout settings and document URLs.
 * Most settings have internal setters, so only this assembly can change them.
 */
using PriraLix.MobileErp.Models.DataModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PriraLix.MobileErp
{
    public class SignaturePage : Page
    {
        public override Type GetViewModelType() { return typeof(SignatureViewModel); }
        public bool HasBorder { get; internal set; } = true;
        /// <summary>
        /// The size and custom position values start at -1 until code in this assembly assigns
        /// them.
        /// </summary>
        public double SignaturePercentageSize { get; internal set; } = -1;
        public double SignatureCustomX { get; internal set; } = -1;
        public double SignatureCustomY { get; internal set; } = -1;
        public SignaturePage(string name, Models.CommandType type, IEnumerable<CommandItem> constraints, Record reference, ConcurrentDictionary<string, TableField> localvars = null)
            : base(name, type, constraints, reference, Models.PageType.CardView, false, localvars)
        {
            // The base constructor is given CardView, and the page type is overwritten here
            // afterwards, so the finished page reports SignatureView.
            this.PageType = Models.PageType.SignatureView;
        }
        public string HtmlUrl { get; set; }
        public string PdfUrl { get; set; }
        public bool IsEng { get; set; }
        internal Action parentAction { get;  set; }
        public bool IsOffLine { get; internal set; }
        public bool HasTemplates { get; internal set; }
        public bool? LastPageOnly { get; internal set; }
        public bool? signaturePadBottom { get; internal set; }
    }
}
