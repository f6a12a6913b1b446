/*
 * Keeps one shared DatabaseLayoutActivityService for EventOutputAction items, created lazily on
 * first access to PublishDialog.
 */
using System;
using System.Net.Sockets;

using PRIRORA.Severity;
using PRIRORA.GpiIO;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    class DatabaseLayoutActivityService : BuilderDictionaryActivityService<EventOutputAction>
    {
        #region Singleton members

        /// <summary>
        /// Lazy with its default mode runs the factory at most once, even under concurrent first
        /// reads.
        /// </summary>
        private static readonly Lazy<DatabaseLayoutActivityService> versionAvailable
            = new Lazy<DatabaseLayoutActivityService>(() => new DatabaseLayoutActivityService());

        #endregion

        #region Constructors/Destructors/Finalizers

        /// <summary>
        /// The constructor is private, so only the Lazy factory creates instances.
        /// </summary>
        private DatabaseLayoutActivityService()
            : base()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The new modifier hides any inherited PublishDialog, so access through this type returns
        /// this instance.
        /// </summary>
        public static new DatabaseLayoutActivityService PublishDialog
        {
            get { return versionAvailable.Value; }
        }

        #endregion
    }
}
