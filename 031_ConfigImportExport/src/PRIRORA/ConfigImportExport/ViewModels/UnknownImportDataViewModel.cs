/*
 * Import data for a file that can't be imported: it shows the given info text, is never valid for
 * import and selects no paths.
 */
using System.Collections.Generic;

namespace PRIRORA.ConfigImportExport.ViewModels
{
   public class UnknownImportDataViewModel : ImportDataViewModel
   {
      public UnknownImportDataViewModel(string infoStr)
      {
         UserInfoStr = infoStr;
         ValidForImport = false;
      }

      public override List<string> GetSelectedPathNamesForImport()
      {
         var ret_val = new List<string>();
         return ret_val;
      }
   }
}
