/*
 * Control-scope builder whose overrides all return constants: signal Cmd, command 1, uint.MaxValue
 * (all bits set) for the handle/root value, and 1 for any io style. The constructor only passes
 * the environment to the base.
 */
namespace RouterCard
{
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;

    internal sealed class StoreInvokerBuilderType : ControlScopeBuilderType
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        public StoreInvokerBuilderType(IEnvironment environment)
            : base(environment)
        {
        }

        public override Signals FreeBitmapAndClearCommand => Signals.Cmd;

        public override ushort CloseDirectoryAndClearCommand => 1;

        public override uint outputHandleAndrootName => uint.MaxValue;

        protected override int ReduceAspectAndClearCommand(RoutingAssignerArgs.IoStyle ioStyle)
        {
            return 1;
        }
    }
}
