using PRIRORA.NetworkTypes;

namespace SmallScreen
{
    /// <summary>
    /// The control groups the small screen's panels assign function groups to. Written from its
    /// caller (the insert panel, which assigns an effect slot's "SSFXFunctions" group to it): the
    /// effects screen's control group, "SSFXScreen" at the console regularity, regular 1, as the
    /// effects screen's group builder (FxScreenGroupBuilder) builds it.
    /// </summary>
    internal static class SmallScreenCommands
    {
        public static readonly ControlGroupId SsInsertAddCommand = new ControlGroupId("SSFXScreen", AssignerRegularity.PerConsole, 1, 0);
    }
}
