/*
 * Import data for HTML files that only shows a not-supported message; its validity keeps the
 * default false, and its selected path list is always empty.
 */
using System.Collections.Generic;

namespace PRIRORA.ConfigImportExport.ViewModels
{
   public class HtmlImportDataViewModel : ImportDataViewModel
   {
      public HtmlImportDataViewModel()
      {
         UserInfoStr = "HTML import not yet supported";
      }

      public override List<string> GetSelectedPathNamesForImport()
      {
         var ret_val = new List<string>();
         return ret_val;
      }
   }
}
