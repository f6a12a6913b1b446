/*
 * Ties an editable text "Name" to a MethodDesigner. It starts from initialText, forwards textFlag
 * unchanged to the text base and wires a text assigner with the one "Name" legend. It also adds
 * snapshot storage under the processor's AutoSection and linked master/slave grouping.
 * UpdateHardware calls owner.IncreaseDockingPane with no trace.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace AudioServer
{
    /// <summary>
    /// <see cref="GenericFunction"/> for modifying the 'Name'.
    /// </summary>
    internal class ServerEventArgs:TextGenericFunction
    {
        private readonly MethodDesigner owner;
        /// <summary>
        /// Static, so every instance shares this single-element legend array.
        /// </summary>
        private static readonly string[] legends = new[] {"Name"};

        public ServerEventArgs(string name,
                                     AssignerRegularity regularity,
                                     int regular, 
                                     int index, 
                                     string initialText, 
                                     MethodDesigner processor, 
                                     bool textFlag)
            : base(new TextValueEventArgs(initialText), textFlag)
        {
            // A null processor throws at processor.AutoSection in the next statement.
            owner = processor;
            SetFunctions(
                new TextGenericAssignerFunction(name, regularity, regular, index, legends, this),
                new SnapshotStorageGenericStorage(this, processor.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        #region Override of GenericFunction

        protected override void UpdateHardware()
        {
            owner.IncreaseDockingPane();
        }

        #endregion
    }
}
