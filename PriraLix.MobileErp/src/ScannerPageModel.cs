/*
 * Opens a grid entity that uses ScannerPageViewModel, with HasReturnTask set, and passes through
 * whatever result the base Present returns.
 */
using System.Threading.Tasks;

namespace PriraLix.MobileErp
{
   public class ScannerPageModel : Entity
   {
      public ScannerPageModel(string Title) : base(Models.EntityType.Grid, null, Title)
      {
         HasReturnTask = true;
      }

      public override async Task<object> Present()
      {
         return await base.Present();
      }

      public override System.Type GetViewModelType()
      {
         return typeof(ScannerPageViewModel);
      }
   }
}
