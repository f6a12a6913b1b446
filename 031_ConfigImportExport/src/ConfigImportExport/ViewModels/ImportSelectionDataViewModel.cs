/*
 * Empty abstract ViewModel subclass with a protected constructor, usable only as a base class.
 */
using PRIRORA.ConfigImportExport;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace ConfigImportExport.ViewModels
{
    public abstract class ImportSelectionDataViewModel
        : ViewModel
    {
        protected ImportSelectionDataViewModel()
        {
        }
    }
}
