namespace PRIRORA.BulkIO.GenericControl.Functions
{
    using PRIRORA.AssignerLib;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Allows clients to get the name of a hardware object
    /// </summary>
    public class HardwareComponentNameAssignerFunction : StringDisplayAssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="HardwareComponentNameAssignerFunction">HardwareComponentNameAssignerFunction</see> class.
        /// </summary>
        /// <param name="functionId">
        /// The id of this function.
        /// </param>
        /// <param name="hardwareObject">
        /// The hardware Object.
        /// </param>
        public HardwareComponentNameAssignerFunction(FunctionId functionId, Card hardwareObject)
            : base(functionId, new TextValueEventArgs(hardwareObject.Name))
        {
            // The name is read once for the initial value; later names arrive only through this
            // event.
            hardwareObject.NameChanged += this.OnNameChanged;
        }

        private void OnNameChanged(object sender, NameChangedEventArgs e)
        {
            this.SendToDisplays(new TextValueEventArgs(e.NewName));
        }

        /// <summary>
        /// Clients cannot change the name through this function; input is ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            // Value out only
        }
    }
}
