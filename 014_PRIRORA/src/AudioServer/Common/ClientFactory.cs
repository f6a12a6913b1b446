/*
 * A bottom-top pan control runs from 0 to 1, starts at 0 and uses bottom-top legends. It has no
 * logic of its own beyond what MethodSet provides.
 */
namespace AudioServer.Common
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.GenericFunctionLib;

    using PanParameter = PRIRORA.AudioServer.Common.AudioUtils.PanParameter;

    using static PRIRORA.NetworkTypes.DisplayAs;

    using static PRIRORA.DisplayUtils.StandardLegends;

    internal class ClientFactory : MethodSet
    {
        private static readonly RealValueEventArgs Initial = new RealValueEventArgs(0d);

        /// <summary>
        /// Height is the limited parameter, so each applied value refreshes the Height function
        /// through MethodSet.
        /// </summary>
        public ClientFactory(string name, AssignerRegularity regularity, int primaryIndex, int secondaryIndex, PanSection panSection)
            : base(name, regularity, primaryIndex, secondaryIndex, PanBottomTopLegends, panSection, Initial, 0d, 1d, BottomTop, PanParameter.BottomTop, PanParameter.Height, false)
        {
        }
    }
}
