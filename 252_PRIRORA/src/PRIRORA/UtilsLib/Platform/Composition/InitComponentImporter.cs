/*
 * Acts as a throwaway MEF part whose only import is an ImportMany of TExport, so composing it
 * gathers every export of that type into Components. After imports are satisfied, MEF calls
 * OnImportsSatisfied, which forwards to the virtual HandleImportsSatisfied hook for subclasses;
 * Dispose drops the reference to the collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PRIRORA.UtilsLib.Platform.Composition
{
   public class InitComponentImporter<TExport>
      : IDisposable
      , IPartImportsSatisfiedNotification
   {
      #region Constructors

      public InitComponentImporter()
      {
      }

      #endregion

      #region IDisposable Members

      public void Dispose()
      {
         Dispose(true);
      }

      #endregion

      #region Public Properties

      public IEnumerable<TExport> Components => components;

      #endregion

      #region Protected Methods

      protected virtual void HandleImportsSatisfied() { }

      #endregion

      #region IPartImportsSatisfiedNotification Members

      void IPartImportsSatisfiedNotification.OnImportsSatisfied()
      {
         HandleImportsSatisfied();
      }

      #endregion

      #region Protected Methods

      protected virtual void Dispose(
         bool canDisposeManagedResources)
      {
         if (canDisposeManagedResources)
         {
            components = null;
         }
      }

      #endregion

      #region Private Data Members

      /// <summary>
      /// Set by MEF during composition; it is null before ComposeParts and after Dispose, and
      /// Components then returns null.
      /// </summary>
      [ImportMany]
      private IEnumerable<TExport> components;

      #endregion
   }
}
