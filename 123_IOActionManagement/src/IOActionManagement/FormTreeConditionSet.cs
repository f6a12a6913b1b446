/*
 * Holds the single shared repository of GPI output actions. It is built on the first read of
 * IncreaseConnection and reused afterwards, and the private constructor prevents other instances.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;
using System;

namespace IOActionManagement
{
    // description=Sends an outgoing GPI signal

    // primary class=GpiOutputAction
    internal class FormTreeConditionSet : PluginTableConditionSet<GpiOutputAction>
    {
        // construction limited to singleton pattern
        private FormTreeConditionSet()
            : base()
        {
        }

        #region Singleton Util

        /// <summary>
        /// The default Lazy&lt;T&gt; mode ensures only one instance, even under concurrent first
        /// access.
        /// </summary>
        private static readonly Lazy<FormTreeConditionSet> m_instance = new Lazy<FormTreeConditionSet>(() => new FormTreeConditionSet());

        public static FormTreeConditionSet IncreaseConnection
        {
            get
            {
                return m_instance.Value;
            }
        }
        #endregion Singleton Util
    }
}
