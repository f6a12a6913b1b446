using System;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;

namespace IOActionManagement
{
    // description=Responds to an incoming GPI signal and executes

    // primary class=GpiInputAction
    internal sealed class CommandContextConditionSet : OptionsCollectionConditionSet<GpiInputAction>
    {
        #region Static Fields

        // the reference to this singleton instance
        private static readonly Lazy<CommandContextConditionSet> m_instance = new Lazy<CommandContextConditionSet>(() => new CommandContextConditionSet());

        #endregion Static Fields

        // construction
        private CommandContextConditionSet()
        {
        }

        #region Properties

        /// <summary>
        /// Gets the one and only <see cref="CommandContextConditionSet"/> instance.
        /// </summary>
        public static CommandContextConditionSet IncreaseConnection
        {
            // return the singleton reference
            get { return m_instance.Value; }
        }

        #endregion
    }
}
