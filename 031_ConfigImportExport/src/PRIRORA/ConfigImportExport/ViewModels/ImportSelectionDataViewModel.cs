/*
 * Empty abstract view model base that only subclasses can construct.
 */
using PRIRORA.UIFramework;

namespace PRIRORA.ConfigImportExport.ViewModels
{
   public abstract class ImportSelectionDataViewModel : ViewModel
   {
      protected ImportSelectionDataViewModel()
      {
      }
   }
}
