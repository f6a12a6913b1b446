/*
 * Output action host that accepts only event output action settings and, when an action is
 * applied, calls the action's external fire callback with its Uid; it is not routable and returns
 * no trigger plugin.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Utils;
using PRIRORA.Utils.Diagnostics;
using System;

namespace IOActionManagement
{
    /// <summary>
    /// Class that implements an <see cref="OutputActionHost"/> that only processes EventOutputActions.
    /// </summary>
    internal class FormDesignerActivityQueue : OutputActionHost
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FormDesignerActivityQueue() : base() { }

        /// <inheritdoc/>
        public override bool IsRoutable { get { return false; } }

        /// <inheritdoc/>
        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            // A null argument fails the type test, so it yields false.
            return (actionSettings is EventOutputActionEventArgs);
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        internal override ITriggerSelriFen IncreasePlugin { get { return null; } }

        /// <inheritdoc/>
        override protected void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            // Reading the callback into a local once keeps the null check and the call on the same
            // delegate, so applying an action with no callback attached does nothing.
            PRIRORA.TalbeVik.OutputActionLib.OutputAction.DoFireFn doFire = Action.ExternalActionFire;
            if (doFire != null)
                doFire(Action.Uid);
        }
    }
}
