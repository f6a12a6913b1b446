/*
 * Base for per-file import data: it carries a user-facing info text and a validity flag, and each
 * raises a change notification only when its value actually changes. Subclasses set the validity
 * and supply the path names chosen for import.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;

namespace PRIRORA.ConfigImportExport.ViewModels
{
   public abstract class ImportDataViewModel : ViewModel
   {
      private string m_userInfoStr;
      private bool m_validForImport;

      /// <summary>
      /// Each subclass builds the list of path names picked for import.
      /// </summary>
      public abstract List<string> GetSelectedPathNamesForImport();

      protected ImportDataViewModel()
      {
      }

      public string UserInfoStr
      {
         get { return m_userInfoStr; }
         set
         {
            if(m_userInfoStr != value)
            {
               m_userInfoStr = value;
               OnPropertyChanged("UserInfoStr");
            }
         }
      }

      public bool ValidForImport
      {
         get { return m_validForImport; }
         protected set
         {
            if(value != m_validForImport)
            {
               m_validForImport = value;
               OnPropertyChanged("ValidForImport");
            }
         }
      }
   }
}
