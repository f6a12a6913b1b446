/*
 * Builds a function whose value is an application network mode. The constructor gives its name,
 * regularity and two numbers to a ModeTranslator, shown as a connection mode with two fixed
 * keywords. It then passes that translator, together with a command object and an options object
 * all bound to this instance, to PrintFunction. HideAssistant reads and writes the value through
 * CurrentValue and ProcessForm. The translator turns each linked input into a fresh copy of its
 * mode.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class ToolbarAttribute : DeploymentTokenRegistryTree
    {
        #region CONSTRUCTION

        public ToolbarAttribute(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, ValueEventArgs userDataID)
            : base(userDataID)
        {
            var book = urlList;
            var regularity = cancelInitialized;
            var keepZip = parentVersion;
            var history = childUrl;
            var gate = DisplayAs.ConnectionMode;

            // These keywords go to the translator unchanged and are the same for every instance.
            var settings = new string[] { "ConnectivityCommon", "ConnectivityAssistant" };

            PrintFunction(new ModeTranslator(book,
                regularity,
                keepZip,
                history,
                gate,
                settings,
                this),
                new CommandServiceRegistryTree(this),
                new ToolboxOptionsRegistryTree(this));
        }

        #endregion

        #region PROPERTIES

        /// <summary> The getter returns an <see cref="AppNetworkModeValueEventArgs"/>, or null if the current value is of another type. </summary>
        public AppNetworkModeValueEventArgs HideAssistant
        {
            get { return CurrentValue as AppNetworkModeValueEventArgs; }
            // ProcessForm is called with false as its second argument. Reading back through the
            // getter gives null unless CurrentValue holds an AppNetworkModeValueEventArgs.
            set { ProcessForm(value, false); }
        }
        #endregion

        #region METHODS

        // Not in use: no hardware input status.
        protected override void UpdateHardware()
        {
        }
        #endregion

        #region NESTED CLASSES 

        private class ModeTranslator : PathInfoRegistryTree
        {
            public ModeTranslator(string name, AssignerRegularity regularity, int version, int child, DisplayAs displayAs, string[] keywords, DeploymentTokenRegistryTree owner, DisplayUnits units = DisplayUnits.Digital)
                : base(name,
                    regularity,
                    version,
                    child,
                    displayAs,
                    keywords,
                    owner,
                    units)
            {
            }

            /// <inheritdoc />
            public override ValueEventArgs ClearDrive(ValueEventArgs urlList, ValueEventArgs cancelInitialized, ValueEventArgs parentVersion, out bool childUrl)
            {
                // The out flag is false whenever a value is returned.
                childUrl = false;
                var modeValue = parentVersion as AppNetworkModeValueEventArgs;

                // Only the third argument is used. Null or any other type raises
                // ArgumentOutOfRangeException instead of returning a value.
                if (modeValue == null)
                {
                    throw new ArgumentOutOfRangeException(paramName: "linkedRawInputVal", message: "linkedRawInputVal is not a AppNetworkModeValueEventArgs");
                }

                // A new object is returned that holds only Mode and ConnectionIndex, so changes to
                // the result leave the input object untouched.
                var log = new AppNetworkModeValueEventArgs();

                log.Mode = modeValue.Mode;
                log.ConnectionIndex = modeValue.ConnectionIndex;

                return log;
            }
        }
        #endregion
    }
}
