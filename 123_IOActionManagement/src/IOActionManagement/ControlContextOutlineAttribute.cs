/*
 * Acts as an output action host that cannot be routed. It accepts only event output settings, does
 * nothing when asked to apply them, and exposes no edit value.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;

namespace IOActionManagement
{
    internal class ControlContextOutlineAttribute : OutputActionHost
    {
        public ControlContextOutlineAttribute()
        {
        }


        #region OutputActionHost members
        public override bool IsRoutable
        {
            get { return false; }
        }

        /// <summary>
        /// Returns true for EventOutputActionEventArgs or any subclass of it. A null argument gives
        /// false, because the is test fails on null.
        /// </summary>
        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            return (actionSettings is EventOutputActionEventArgs);
        }

        /// <summary>
        /// The body is empty, so settings this host accepts cause no change to any output.
        /// </summary>
        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
        }
        #endregion OutputActionHost members

        internal override ITriggerSelriFen EditTextFile
        {
            get { return null; }
        }

    } // CLS::ControlContextOutlineAttribute
} // NMSPC::IOActionManagement
