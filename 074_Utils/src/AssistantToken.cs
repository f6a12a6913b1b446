/*
 * MEF part that gathers every export of type T through ImportMany and exposes them through
 * AddLine. When composition fills the import, OnImportsSatisfied calls the virtual ToggleReference
 * hook, so subclasses can act once the exports are available.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PRIRORA.UtilsLib
{
    public class AssistantToken<T> : ToolboxDictionary, IPartImportsSatisfiedNotification
    {
        [ImportMany] 
        private IEnumerable<T> exports;

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            ToggleReference();
        }

        public IEnumerable<T> AddLine
        {
            get
            {
                return exports;
            }
        }

        protected virtual void ToggleReference()
        {
        }

        /// <summary>
        /// Drops the export sequence only on explicit disposal, then always runs the base cleanup.
        /// </summary>
        protected override void InsertServer(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    exports = null;
                }
            }
            finally
            {
                base.InsertServer(disposing);
            }
        }
    }
}
