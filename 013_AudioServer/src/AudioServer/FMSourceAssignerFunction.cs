namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Utils.Assigner;

    using PRIRORA.Utils;


    /// <summary>
    /// The format monitoring mute/solo mode function.
    /// </summary>
    internal class FMSourceAssignerFunction : EnumGenericFunction<FormatMonitoringMuteSoloMode>
    {
        /// <summary>
        /// These are the short and long legends, used to suit the display width.
        /// </summary>
        private static readonly string[] s_legends = { "MtSl", "Mute/Solo" };

        private static readonly EnumValueEventArgs<FormatMonitoringMuteSoloMode> s_defaultValue =
            new EnumValueEventArgs<FormatMonitoringMuteSoloMode>(default(FormatMonitoringMuteSoloMode));

        private readonly Console2 console;

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FMSourceAssignerFunction"/> class.
        /// </summary>
        /// <param name="name">
        /// The name of the function.
        /// </param>
        /// <param name="surface">
        /// The surface id.
        /// </param>
        /// <param name="backGroup">
        /// The back group number.
        /// </param>
        /// <param name="member">
        /// The back group member.
        /// </param>
        /// <param name="console">
        /// A pointer to the console on which the function resides.
        /// </param>
        public FMSourceAssignerFunction(
            string name, 
            AssignerRegularity surface,
            int backGroup,
            int member,
            Console2 console)
            : base(s_defaultValue, null, false)
        {
            this.console = console;

            // Mute/solo mode is stored in snapshots and follows master/slave linking, unlike the
            // alternate monitor functions that are stored in the showfile.
            this.SetFunctions(
                new FMSourceGenericAssignerFunction(name, surface, backGroup, member, s_legends, this),
                new SnapshotStorageGenericStorage(this, console.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        #endregion Constructors and Destructor

        #region Methods

        /// <summary>
        /// Deploys when the control needs to refresh.
        /// </summary>
        /// <param name="e">
        /// The value.
        /// </param>
        public new void Deploy(ValueEventArgs e)
        {
            // Other event types are ignored.
            if (!(e is EnumValueEventArgs<FormatMonitoringMuteSoloMode> enumValueEventArgs))
            {
                return;
            }

            // Nothing is pushed to the console when the incoming value equals the current one,
            // which avoids a redundant mute/solo update.
            if (enumValueEventArgs.EnumValue == this.CurrentEnumValue.EnumValue)
            {
                return;
            }

            // The console reads the mode itself, so this call carries no value.
            this.console.UpdateMuteSoloMode();
        }

        /// <summary>
        /// Called when the value has been updated.
        /// </summary>
        protected override void UpdateHardware()
        {
        }

        #endregion Methods
    }
}
