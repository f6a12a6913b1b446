/*
 * Supplies the overrides of the GroupBuilder build steps for one assigner page. Function groups
 * come from four helper calls made in a fixed order, and selection functions come from a single
 * call. The helper step does not build anything at once; it registers a callback that runs when a
 * rack object is first used. The control-group step adds nothing.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.BackplaneConfigLib;
using PRIRORA.ConfigViewModel;
using PRIRORA.ControlSurfaceInfoLib;
using PRIRORA.EffectsViewModelLib;
using PRIRORA.GraphicsAssignerLib.EffectFunctionGroup;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.GUIFramework.Assigner.PickUpReset;
using PRIRORA.GUIFramework.Assigner.Preset.Recall;
using PRIRORA.GUIFramework.Assigner.Preset.Save;
using PRIRORA.GUIFramework.Assigner.WriteDb;
using PRIRORA.GUIFramework.CopySettings;
using PRIRORA.GUIFramework.ReworkFlags;
using PRIRORA.GUIFramework.Store;
using PRIRORA.GUIFramework.SwitchChannel;
using PRIRORA.GUIFramework.ViewModel;
using PRIRORA.SolraLor;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkConnectionManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Channels;
using PRIRORA.NetworkTypes.Common;
using PRIRORA.NetworkTypes.Cuts;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.Scenes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.SmallScreen.Services.EffectDefinitionService;
using PRIRORA.Store;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.ViewModel;
using PRIRORA.Utils;
using PRIRORA.DisplayUtils;
using PRIRORA.GUICommon;
using PRIRORA.StatusBarLib;
using PRIRORA.ViewModel.AssignerGroups.SystemUtilities;

#pragma warning disable CS0618

namespace SmallScreen
{
    internal partial class StubOptionsActivityQueue : GroupBuilder
    {
        private const int lockPosition = 15;

        public StubOptionsActivityQueue()
        {
        }

        /// <summary>
        /// Built once when the type is initialised. Concat keeps every path regularity in its
        /// existing order and puts Databank_agc last; if the source list already holds it, it
        /// appears twice.
        /// </summary>
        public static readonly AssignerRegularity[] previousSyncObject =
            PathRegularityConfig.AllPathRegularities.Concat(new AssignerRegularity[]{AssignerRegularity.Databank_agc}).ToArray();

        protected override void BuildControlGroups()
        {
        }

        protected override void BuildFunctionGroups()
        {
            // These four calls run one after another in this order on every build.
            NavigateConfig();
            DeleteProcess();
            UpdateClient();
            FreeReference();
        }

        protected override void BuildSelectionFunctions()
        {
            Increase();
        }
        
        protected override void BuildHelperFunctions()
        {
            // ExtractBookmark does not run here; it runs only when a rack object is used for the
            // first time.
            RackObjectBuilder.RegisterCallbackWhenRackObjectUsedForFirstTime(ExtractBookmark);
        }

        private void UncheckProject(FunctionGroup queryHeader)
        {
            // Runs for i = 1 through 15, so each call adds exactly fifteen blank groups, each
            // given null.
            for (int i = 1; i <= 15; i++)
            {
                queryHeader.AddBlankFunctionGroup(null);
            }
        }
    }
}
