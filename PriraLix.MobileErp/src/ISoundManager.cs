/*
 * Declares sound playback for general and barcode notifications, plus a sound-picker dialog.
 */
namespace PriraLix.MobileErp
{
    public interface ISoundManager
    {
        void MakeNotification(int miliseconds);
        void MakeBarcodeNotification(int miliseconds);
        string ShowSoundsDialogue(bool isBarcode, string currentName);
    }
}
