using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner.Versioning;

namespace PRIRORA.ViewModel.Versioning
{
    /// <summary>
    /// Updater of a console's components: its version lists fill a <see cref="ConsoleVersionDataCache"/>,
    /// and its update triggers are <see cref="DoUpdateAssignerControl"/>s on the components' update
    /// functions.
    /// </summary>
    public abstract class ConsoleUpdater : Updater
    {
        protected ConsoleUpdater(ConsoleVersionDataCache versionDataCache)
            : base(versionDataCache)
        {
        }

        /// <summary>
        /// The id of a component's function: a DSP component's (the default) at the audio server.
        /// </summary>
        protected static NetworkFunctionId BuildNetworkFunctionId(string name, AssignerRegularity regularity,
            int regular = 0, int index = 0, AssignerFunctionLocation location = AssignerFunctionLocation.AudioServer)
        {
            return new NetworkFunctionId(name, regularity, regular, index, location);
        }

        /// <summary>
        /// An update trigger named after the component's update function; its progress goes to this
        /// updater's progress handler, and the handler given is told when its input validity changes.
        /// </summary>
        protected DoUpdateAssignerControl BuildDoUpdateControl(string name, int index = 0,
            EventHandler inputValidityChanged = null)
        {
            var control = new DoUpdateAssignerControl(name, index, this);
            if (inputValidityChanged != null)
            {
                control.InputValidityChanged += inputValidityChanged;
            }

            return control;
        }
    }
}
