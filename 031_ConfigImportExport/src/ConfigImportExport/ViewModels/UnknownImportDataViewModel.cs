using System.Collections.Generic;

namespace ConfigImportExport.ViewModels
{
    /// <summary>
    /// A bit of a non-sequitur: This viewmodel is used when an overall 
    /// file/path pair has not been loaded yet, nor is within a context in which it will ever be.
    /// This is the 'pending' state for the overall UI.
    /// </summary>
    public class UnknownImportDataViewModel : ImportDataViewModel
    {
        public UnknownImportDataViewModel(string infoStr) 
            : base()
        {
            // The info string is the only content this model offers while nothing is loaded.
            UserInfoStr = infoStr;
            ValidForImport = false;
        }

        /// <summary>
        /// An empty list, never null, so callers can iterate without a null check.
        /// </summary>
        public override List<string> GetSelectedPathNamesForImport()
        {
            return new List<string>();
        }
    }
}
