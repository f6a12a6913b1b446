/*
 * Holds the T0 exports that MEF fills in through the ImportMany field and exposes them as
 * ClearComponent. After composition, MEF calls OnImportsSatisfied, which forwards to the
 * overridable SaveStore hook. Dispose drops the imported sequence.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Composition;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public class StoreDesigner<T0> : IDisposable, IPartImportsSatisfiedNotification
    {
        [ImportMany]
        private IEnumerable<T0> imports;

        public StoreDesigner()
        {
        }

        /// <summary>
        /// Null until composition has filled the imports, and null again after Dispose.
        /// </summary>
        public IEnumerable<T0> ClearComponent
        {
            get { return imports; }
        }

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            SaveStore();
        }

        protected virtual void SaveStore()
        {
        }

        #region Dispose

        public void Dispose()
        {
            ExitContext(true);
        }

        protected virtual void ExitContext(bool disposing)
        {
            if (disposing == true)
            {
                this.imports = null;
            }
        }

        #endregion Dispose
    }
}
