/*
 * Holds state passed along while HTML nodes are processed: whitespace flags, a list index and one
 * flag shared between instances.
 */
using HtmlAgilityPack;
using Xamarin.Forms;

namespace PriraLix.MobileErp {
    internal class PreceedingDomTextInfo {
        public bool WritePrecedingWhiteSpace { get; set; }
        public bool LastCharWasSpace         { get; set; }
        public int  ListIndex                { get; set; }
        /// <summary>
        /// This is a BoolWrapper reference, so every info object built with it reads and updates
        /// the same flag.
        /// </summary>
        public readonly BoolWrapper IsFirstTextOfDocWritten;

        public PreceedingDomTextInfo(BoolWrapper isFirstTextOfDocWritten) {
            this.IsFirstTextOfDocWritten = isFirstTextOfDocWritten;
        }
    }

    internal class BoolWrapper {
        public bool Value { get; set; }

        public static implicit operator bool(BoolWrapper boolWrapper) {
            return boolWrapper.Value;
        }

        /// <summary>
        /// Each conversion from bool creates a new wrapper, so assigning a bool replaces a shared
        /// flag instead of updating it.
        /// </summary>
        public static implicit operator BoolWrapper(bool boolWrapper) {
            return new BoolWrapper { Value = boolWrapper };
        }
    }
}
