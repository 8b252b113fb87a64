/*
 * Kinds of page, numbered from 0 in declaration order; NotSet is 0, the default of an unassigned
 * PageType.
 */
namespace PriraLix.MobileErp.Models
{
    /// <summary>
    /// Kind of a page.
    /// </summary>
    public enum PageType
    {
        NotSet,
        Regular,
        Edit,
        EditOnly,
        New,
        NewRecord,
        View,
        Input,
        List,
        Text,
        CardView,
        SignatureView,
        NsImageEditor,
        LocalSettings,
        HIDDEN
    }
}
