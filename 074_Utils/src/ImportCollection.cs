#region usings

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

#endregion

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     Base type for disposable components that need to import a collection of imports.
    /// </summary>
    /// <typeparam name="T"> The type of the imports. </typeparam>
    public class ImportCollection<T>

        : DisposableBase, IPartImportsSatisfiedNotification

    {
        #region IPartImportsSatisfiedNotification Members

        /// <summary>
        /// Called by MEF once the ImportMany field has been filled.
        /// </summary>
        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            OnImportsResolved();
        }

        #endregion

        #region Constructors

        public ImportCollection()
        {
        }

        #endregion

        #region Fields

        /// <summary>
        /// Stays null until composed, and becomes null again after Dispose.
        /// </summary>
        [ImportMany] private IEnumerable<T> _imports;

        #endregion

        #region Properties

        /// <summary>
        ///     The imports with which this object was constructed.
        /// </summary>
        public IEnumerable<T> Imports
        {
            get { return _imports; }
        }

        #endregion

        #region Virtuals

        /// <summary>
        ///     Can be overridden in derived classes to respond to imports having been satisfied.
        /// </summary>
        protected virtual void OnImportsResolved()
        {
        }

        #endregion

        #region Base class overrides

        /// <summary>
        ///     Called from <see cref="IDisposable.Dispose()" />.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // base.Dispose runs even if clearing throws.
            try
            {
                if (disposing) _imports = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
