/*
 * Supplies a single shared, lazily created condition set that hosts event output actions through
 * the plugin table base.
 */
using System;
using PRIRORA.IOActionManagement;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    /// <summary>
    /// Represents a host which can host any event action
    /// </summary>
    internal class StreamAttributeConditionSet : PluginTableConditionSet<EventOutputAction>
    {
        #region ctor

        /// <summary>
        /// Private, so callers reach the set only through the static property.
        /// </summary>
        private StreamAttributeConditionSet()
        {
        }

        private static readonly Lazy<StreamAttributeConditionSet> nextMessage =
            new Lazy<StreamAttributeConditionSet>(() => new StreamAttributeConditionSet());

        public static StreamAttributeConditionSet IncreaseConnection
        {
            // The first read builds the instance, and every later read returns the same object.
            get { return nextMessage.Value; }
        }

        #endregion
    }
}
