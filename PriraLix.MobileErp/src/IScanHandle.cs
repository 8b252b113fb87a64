/*
 * Declares a handler that applies scanned text to an entry field and can be reset.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public interface IScanHandle
    {
        void ExecuteScan(Entry element , string text );
        void Reset();
    }
}
