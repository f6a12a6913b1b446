/*
 * Declares two parallel trees for Dante IO setup reporting, one of controls and one of functions,
 * each rooted at a public static id so other code can refer to the roots. Both trees nest
 * DualDomainRoutingReporting, then DanteRx and DanteTx, and each of those holds the same three
 * reporting names. Every function is placed at the audio server location.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA;
using PRIRORA.FrontPanel.Shared;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    internal sealed class DanteIoSetupGroups : GroupBuilder
    {
        /// <summary>
        /// Shared location for all six functions below, so moving them means changing only this
        /// constant.
        /// </summary>
        const AssignerFunctionLocation RemoteFunctionLocation = AssignerFunctionLocation.AudioServer;

        /// <summary>
        /// Both root ids are per console with arguments 0 and 0, the same as every nested group in
        /// this class.
        /// </summary>
        public static readonly ControlGroupId RootControlGroupId = new ControlGroupId("DanteIoSetupControls", AssignerRegularity.PerConsole, 0, 0);

        public static readonly FunctionGroupId RootFunctionGroupId = new FunctionGroupId("DanteIoSetupFunctions", AssignerRegularity.PerConsole, 0, 0);


        public DanteIoSetupGroups()
            : base()
        {
        }

        protected override void BuildControlGroups()
        {
            // The Add calls are chained, each returning an object that accepts further Add calls,
            // so the whole tree is one expression; the root is built from RootControlGroupId
            // rather than from a name string.
            new ControlGroup(RootControlGroupId)
                    .AddControlGroup(new ControlGroup("DualDomainRoutingReporting", AssignerRegularity.PerConsole, 0, 0)
                        .AddControlGroup(new ControlGroup("DanteRx", AssignerRegularity.PerConsole, 0, 0)
                            .AddControl("DualDomainRoutingReporting.DanteRx.ProjectedUsage")
                            .AddControl("DualDomainRoutingReporting.DanteRx.ProjectedHeadroom")
                            .AddControl("DualDomainRoutingReporting.DanteRx.AllocatedUsage"))
                        .AddControlGroup(new ControlGroup("DanteTx", AssignerRegularity.PerConsole, 0, 0)
                            .AddControl("DualDomainRoutingReporting.DanteTx.ProjectedUsage")
                            .AddControl("DualDomainRoutingReporting.DanteTx.ProjectedHeadroom")
                            .AddControl("DualDomainRoutingReporting.DanteTx.AllocatedUsage"))
                            );
        }

        protected override void BuildFunctionGroups()
        {
            // Mirrors the control tree name for name. Each function passes null for the three
            // parameters between its name and its location, and RemoteFunctionLocation as the
            // location.
            new FunctionGroup(RootFunctionGroupId)
                .AddFunctionGroup(new FunctionGroup("DualDomainRoutingReporting", AssignerRegularity.PerConsole, 0, 0)
                    .AddFunctionGroup(new FunctionGroup("DanteRx", AssignerRegularity.PerConsole, 0, 0)
                        .AddFunction("DualDomainRoutingReporting.DanteRx.ProjectedUsage", null, null, null, RemoteFunctionLocation)
                        .AddFunction("DualDomainRoutingReporting.DanteRx.ProjectedHeadroom", null, null, null, RemoteFunctionLocation)
                        .AddFunction("DualDomainRoutingReporting.DanteRx.AllocatedUsage", null, null, null, RemoteFunctionLocation))
                    .AddFunctionGroup(new FunctionGroup("DanteTx", AssignerRegularity.PerConsole, 0, 0)
                        .AddFunction("DualDomainRoutingReporting.DanteTx.ProjectedUsage", null, null, null, RemoteFunctionLocation)
                        .AddFunction("DualDomainRoutingReporting.DanteTx.ProjectedHeadroom", null, null, null, RemoteFunctionLocation)
                        .AddFunction("DualDomainRoutingReporting.DanteTx.AllocatedUsage", null, null, null, RemoteFunctionLocation))
                      );
        }
    }
}
