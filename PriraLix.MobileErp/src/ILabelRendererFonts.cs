/*
 * Asks a label renderer to reset its font sizes.
 */
namespace PriraLix.MobileErp
{
    public interface ILabelRendererFonts
    {
        void ResetFontSizes();
    }
}
