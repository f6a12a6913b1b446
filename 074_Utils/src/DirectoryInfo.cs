/*
 * Provides a dispose base class and a MEF part that receives every exported implementation of I.
 * DisposableObject routes both Dispose and the finalizer into one virtual Dispose(bool), so
 * subclasses put their cleanup in one override. BookmarkTree collects its imports through
 * ImportMany, forwards the composition-complete notice to an overridable hook, and drops its
 * import list on explicit disposal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics.Contracts;
using System.IO;

namespace PRIRORA.UtilsLib
{
    public abstract class DisposableObject : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        ~DisposableObject()
        {
            Dispose(false);
        }
    }

    public class BookmarkTree<I> : DisposableObject, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Filled by the MEF container during composition; null before that and again after
        /// Dispose(true).
        /// </summary>
        [ImportMany] private IEnumerable<I> _children;

        public IEnumerable<I> Children { get { return _children; } }

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            OnImportsSatisfied();
        }

        protected virtual void OnImportsSatisfied()
        {
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    _children = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
