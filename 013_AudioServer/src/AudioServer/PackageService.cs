/*
 * Keeps the base dictionary in step with its parent project by calling ViewAddin whenever either
 * of two project events fires.
 */
#region Using Directives

using System;
using PRIRORA.NetworkTypes;

#endregion

namespace AudioServer
{
    /// <summary>
    /// A container for the MemoryDictionaries in a Project.
    /// </summary>
    internal class PackageService : MemoryDictionary
    {
        #region Constructors & Destructors

        /// <summary>
        /// Constructs a PackageService.
        /// </summary>
        public PackageService(string dictionaryNamePrefix, AssignerRegularity linkRegularity, int initialCapacity, int originalPathRegularity, ProjectLoader parentProject)
            : base(dictionaryNamePrefix, linkRegularity, initialCapacity, originalPathRegularity, parentProject)
        {
            // Both handlers run ViewAddin, so a change to options or to in-use state triggers the
            // same refresh. Through these subscriptions the parent project holds references to
            // this instance.
            parentProject.optionsCache += OnOptionsChanged;
            parentProject.InUseChanged += OnInUseChanged;
        }

        #endregion

        #region Private Methods

        private void OnOptionsChanged(object sender, EventArgs e)
        {
            ViewAddin();
        }

        private void OnInUseChanged(object sender, EventArgs e)
        {
            ViewAddin();
        }

        #endregion
    }
}
