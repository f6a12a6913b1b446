/*
 * Names the two export file formats, with Csv fixed at zero.
 */
namespace PRIRORA.ConfigImportExport.ViewModels
{
   public enum ExportFileMode
   {
      Csv = 0,
      Html
   }
}
