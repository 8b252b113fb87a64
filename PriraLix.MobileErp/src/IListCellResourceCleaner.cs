namespace PriraLix.MobileErp
{

    /*
     * Used in android to clear cell resources - Image , etc. after disposed
     * to prevent crash caused by oom error
     */ 
    public interface IListCellResourceCleaner
    {
        void CleanResources(); 
    }
}
