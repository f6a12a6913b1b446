/*
 * MEF part that collects every export of T through ImportMany. Once imports are satisfied it calls
 * the virtual PublishServer hook, and Dispose drops the collected exports through the overridable
 * CloneServer.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PRIRORA.UtilsLib
{
    public class ImageScope<T> : IPartImportsSatisfiedNotification, System.IDisposable
    {
        [ImportMany]
        private IEnumerable<T> exports;
        public IEnumerable<T> ProcessToolbar 
        { 
            get { return exports; }
        }
        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            PublishServer();
        }

        protected virtual void PublishServer()
        {
        }

        public void Dispose()
        {
            CloneServer(true);
        }

        protected virtual void CloneServer(bool disposing)
        {
            if (disposing)
            {
                // Only the reference is cleared here; nothing is called on the exports.
                this.exports = null;
            }
        }
    }
}
