/*
 * Base for per-file-type import view models: a user message, a validity flag that only subclasses
 * may set, and an abstract list of selected path names. Both properties raise change notifications
 * only when the value actually changes.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;

namespace ConfigImportExport.ViewModels
{
    /// <summary>
    /// Import data with view menu support
    /// </summary>
    public abstract class ImportDataViewModel : ViewModel
    {
        private string _userInfoStr;
        private bool _validForImport;

        public string UserInfoStr
        {
            get { return _userInfoStr; }
            set
            {
                if (_userInfoStr != value)
                {
                    _userInfoStr = value;
                    OnPropertyChanged("UserInfoStr");
                }
            }
        }

        public bool ValidForImport
        {
            get { return _validForImport; }
            protected set
            {
                if (value != _validForImport)
                {
                    _validForImport = value;
                    OnPropertyChanged("ValidForImport");
                }
            }
        }

        public abstract List<string> GetSelectedPathNamesForImport();
    }
}
