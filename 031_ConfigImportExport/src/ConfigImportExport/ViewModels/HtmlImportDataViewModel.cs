/*
 * Placeholder import view model for HTML files: it shows a not-supported message, never sets
 * ValidForImport and always returns an empty path-name list.
 */
using System.Collections.Generic;

namespace ConfigImportExport.ViewModels
{
    /// <summary>
    /// Solution for HTML import
    /// </summary>
    public class HtmlImportDataViewModel : ImportDataViewModel
    {
        public HtmlImportDataViewModel()
        {
            UserInfoStr = "HTML import not yet supported";
        }

        public override List<string> GetSelectedPathNamesForImport()
        {
            return new List<string>();
        }
    }
}
