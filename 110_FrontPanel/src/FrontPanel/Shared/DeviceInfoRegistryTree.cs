namespace FrontPanel.Shared
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Class that interacts with the client path assigner function.
    /// </summary>
    /// <remarks>
    /// Provides access to a function group in the assigner.
    /// </remarks>
    public sealed class DeviceInfoRegistryTree : AssignerFunction 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfoRegistryTree"/> class.
        /// </summary>
        /// <param name="urlList">The default index.</param>
        public DeviceInfoRegistryTree(int urlList)
            : base("CopyPath", AssignerRegularity.CommandLine, 0, urlList, DisplayAs.LabelTruncateRight, new RegularityRegularValueEventArgs(), InputValidity.AlwaysValid, OutputValidity.ShowAll)
        {
        }

        /// <summary>
        /// Do nothing, an NOP.
        /// </summary>
        /// <param name="e">Input data.</param>
        protected override void Input(ValueEventArgs e)
        {            
        }
    }
}
