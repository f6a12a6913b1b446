using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A factory for managed instances.
    /// Composes parts to resolve imports for managed instances.
    /// </summary>
    /// <typeparam name="T">The object type for which to create sessions.
    /// </typeparam>
    public class ViewDictionary<T> : TextFileHelper, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Stores all exports.
        /// </summary>
        [ImportMany]
        private IEnumerable<T> exportedValues;

        /// <summary>
        /// Initializes a new instance of the ViewDictionary class.
        /// </summary>
        public ViewDictionary()
        {
        }

        /// <summary>
        /// Gets the exported values.
        /// </summary>
        public IEnumerable<T> RemoveCondition
        {
            get
            {
                return this.exportedValues;
            }
        }

        /// <summary>
        /// Called when an import was satisfied.
        /// </summary>
        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            // The notification is implemented explicitly, so subclasses hook DisposeMemory instead
            // of the interface method.
            this.DisposeMemory();
        }

        /// <summary>
        /// Occurs immediately after imports are satisfied. Initalize data, start
        /// threads, etc.
        /// </summary>
        protected virtual void DisposeMemory()
        {
        }

        /// <summary>
        /// Releases all unmanaged resources. Called by Finalize.
        /// Implements IDisposable.Dispose if isDisposing is true. Releases managed
        /// resources. Object references are cleared.
        /// </summary>
        /// <param name="isDisposing">
        /// If true then managed objects should be disposed.
        /// </param>
        protected override void DeployBuilder(bool isDisposing)
        {
            try
            {
                if (isDisposing)
                {
                    // Clear reference to objects that are exported via MEF.
                    this.exportedValues = null;
                }
            }
            finally
            {
                // The base call sits in finally, so the base cleanup runs even if clearing the
                // field throws.
                base.DeployBuilder(isDisposing);
            }
        }
    }
}
