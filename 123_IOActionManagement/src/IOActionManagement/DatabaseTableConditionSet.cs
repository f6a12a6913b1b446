/*
 * Generic abstract action host that declines every settings object it is offered. Its only
 * constructor is private, so only types nested inside it could derive from it.
 */
using System;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.IOActionManagement;

namespace IOActionManagement
{
    internal abstract class DatabaseTableConditionSet<TAction, TSettings> : ActionHost<TAction, TSettings>
    {
        #region Constructor

        private DatabaseTableConditionSet()
        {
        }

        #endregion

        #region Public Methods

        // override the default 
        public override bool ProcessesSettings(TSettings actionSettings)
        {
            // Always false, whatever settings are passed.
            return false; // Action hosts will not respond to settings
        }

        #endregion
    }
}
