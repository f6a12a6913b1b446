/*
 * Carries access-level descriptors between displays and the AccessControlManager singleton. A set
 * request writes the descriptors into the config, regenerates the config file, and then echoes
 * them to displays. A get request sends the currently stored descriptors. When the manager raises
 * its levels-loaded event, the loaded descriptors are pushed to displays.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.AccessControlArgs;

namespace PRIRORA.AudioServer.AccessControl.AssignerFunctions
{
    public class AccessLevelDescriptorsFunction : DisableableAssignerFunction
    {
        /// <summary>
        /// Input and output validity are both Reserved, and the display type is Control.
        /// </summary>
        public AccessLevelDescriptorsFunction(FunctionId functionId)
          : base(functionId, DisplayAs.Control, null,
          InputValidity.Reserved, OutputValidity.Reserved,
          DisplayUnits.Distance, LedColourType.Red)
        {
            AddLegends(s_legends);
            // Because the subscription is made in the constructor, every instance gets each later
            // load event from the singleton.
            AccessControlManager.TheInstance
              .AccessControlConfigLevelsLoaded += OnAccessControlConfigLevelsLoaded;
        }

        private static readonly string[] s_legends = { "Levs", "Access Levels" };

        void OnAccessControlConfigLevelsLoaded(object sender, System.EventArgs args)
        {
            AccessLevelDescriptorsEventArgs descriptorsArgs =
              args as AccessLevelDescriptorsEventArgs;
            // Loaded events whose args are not AccessLevelDescriptorsEventArgs are ignored.
            if (descriptorsArgs == null) return;
            SendToDisplays(descriptorsArgs);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Inputs of any other type do nothing.
            if (e is AccessLevelDescriptorsEventArgs)
            {
                AccessLevelDescriptorsEventArgs descriptorsArgs = e
                                                                  as AccessLevelDescriptorsEventArgs;
                SetAccessLevelDescriptors(descriptorsArgs);
            }
            else if (e is GetCurrentAccessLevelDescriptorsEventArgs)
            {
                SendCurrentAccessLevelDescriptors();
            }
        }

        private void SetAccessLevelDescriptors(AccessLevelDescriptorsEventArgs
          descriptorsArgs)
        {
            // The config is updated before the file is regenerated, so the written file holds the
            // new descriptors. Displays then get the same args.
            AccessControlManager.TheInstance.AccessControlConfig
              .AccessLevelDescriptors = descriptorsArgs.AccessLevels;
            AccessControlManager.TheInstance
              .GenerateOrUpdateAccessControlConfigFile();
            SendToDisplays(descriptorsArgs);
        }

        private void SendCurrentAccessLevelDescriptors()
        {
            var descriptors =
              AccessControlManager.TheInstance.AccessControlConfig
                .AccessLevelDescriptors;
            // The stored descriptors are wrapped in new args, so the reply has the same form as a
            // set request.
            SendToDisplays(new AccessLevelDescriptorsEventArgs(descriptors));
        }
    }
}
