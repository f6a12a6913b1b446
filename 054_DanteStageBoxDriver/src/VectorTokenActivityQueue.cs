/*
 * Abstract driver for the device's compensated inputs, which also acts as the gain-conditioning
 * provider for those inputs. Its device id is the converted device id with the ".Comp" suffix
 * appended. BuildIOParameters fetches the input collection from a fixed sub-host. After IO is
 * built and registered, auto-pad and operating level are pushed into every input's gain handlers
 * and all overload and latching flags are registered with the logical-OR parameter, before base
 * handling runs. Extra device parameters are attached after the base ones, skipping nulls.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;

// ReSharper disable ArrangeAccessorOwnerBody
// ReSharper disable ConvertToAutoPropertyWhenPossible

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class VectorTokenActivityQueue : DeploymentActivityQueue,
        IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// Appended to the converted device id: a converted id X becomes X.Comp.
        /// </summary>
        internal const string lineCache = ".Comp";
        /// <summary>
        /// Cast to SubHostId when compensatedInputs is fetched in BuildIOParameters.
        /// </summary>
        private const int CompensatedInputsSubHost = 1;
        private DeviceIOCollection compensatedInputs;
        private List<DeviceParameter> deviceParameters;
        private IBuildsRenraTroDeviceParameters conMonParametersBuilder;
        private LogicalOrDeviceParameter logicalOrParameter;
        private LocalOwnershipStateDeviceParameter localOwnershipParameter;
        private IntDeviceParameter operatingLevel;
        private SwitchDeviceParameter autoPadEnable;
        protected VectorTokenActivityQueue(DeviceDriverConstructionArgs args, DanteChannelRanges currentKeywords)
            : base(args, currentKeywords)
        {
            PriroraAssert.Assert(args != null);
            PriroraAssert.Assert(currentKeywords != null);
        }
        /// <summary>
        /// BuildDeviceId routes through this as well, so the driver's own id matches any id
        /// computed directly from a device id.
        /// </summary>
        internal static string FindMemoryAndFindStore(SolteRen.DeviceId deviceId)
        {
            PriroraAssert.Assert(deviceId != null);
            return DanteDeviceDriver.ConvertDanteDeviceIdToDriverId(deviceId) + lineCache;
        }
        protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter => localOwnershipParameter;
        protected override string BuildDeviceId(SolteRen.DeviceId danteDeviceId) => FindMemoryAndFindStore(danteDeviceId);
        public IntDeviceParameter OperatingLevel => operatingLevel;
        public SwitchDeviceParameter AutoPadEnable  => autoPadEnable;
        public void RemovePageAndFindStore(DeviceIOCollection inputCollection)
        {
            PriroraAssert.Assert(inputCollection != null);
            // Every input in the collection must be a GroupInfoActivityQueue; Cast throws
            // InvalidCastException during enumeration for any other type.
            var switchParameters =
                inputCollection.Inputs.Cast<GroupInfoActivityQueue>()
                    .SelectMany(p => p.FreeDirectoryAndFindStore).ToArray();
            logicalOrParameter.RegisterSwitchParameters(switchParameters);
        }
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return conMonParametersBuilder;
        }

        /// <summary>
        /// compensatedInputs must already have been set by BuildIOParameters. Gains are configured
        /// before the flags are registered, and base handling runs last.
        /// </summary>
        protected override void HandleBuiltAndRegisteredIO()
        {
            // Passes this driver as the provider, so every compensated input receives this
            // driver's own AutoPadEnable and OperatingLevel.
            AspectEditorActivityQueue.PublishDeployment(
                compensatedInputs.Inputs.Cast<CommandConverterActivityQueue>(), this);
            RemovePageAndFindStore(compensatedInputs);
            base.HandleBuiltAndRegisteredIO();
        }


        protected override void BuildIOParameters()
        {
            // Fetched before base.BuildIOParameters runs.
            compensatedInputs = GetDeviceIOCollection(
                (SubHostId)CompensatedInputsSubHost);
            base.BuildIOParameters();
        }

        protected override void AttachDeviceParameters(Host netHost)
        {
            base.AttachDeviceParameters(netHost);
            // Base parameters are attached first; null entries in deviceParameters are filtered
            // out before AttachParameter is called.
            foreach (var tag in deviceParameters.WhereNotNull())
            {
                base.AttachParameter(tag);
            }
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            // A new builder is made on each call, using the same channel ranges this driver
            // received at construction.
            return new ProjectSerializerActivityQueue(DanteChannelRanges);
        }
    }
}
