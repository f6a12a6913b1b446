/*
 * Supplies a single shared, lazily created condition set for event input actions, built on the
 * options collection base.
 */
using System;
using PRIRORA.IOActionManagement;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    /// <summary>
    /// A single shared host for event input actions.
    /// </summary>
    internal sealed class BookmarkServiceConditionSet : OptionsCollectionConditionSet<EventInputAction>
    {
        #region ctor

        /// <summary>
        /// Private, so the static property below is the only way to get an instance.
        /// </summary>
        private BookmarkServiceConditionSet()
        {
        }

        /// <summary>
        /// Lazy with a factory delegate and default mode builds the instance once, thread-safely,
        /// on first access.
        /// </summary>
        private static readonly Lazy<BookmarkServiceConditionSet> nextMessage =
            new Lazy<BookmarkServiceConditionSet>(() => new BookmarkServiceConditionSet());

        public static BookmarkServiceConditionSet IncreaseConnection
        {
            get { return nextMessage.Value; }
        }

        #endregion
    }
}
