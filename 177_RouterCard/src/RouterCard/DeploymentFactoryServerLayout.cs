/*
 * Supplies fixed settings for a PageSerializerServerLayout built on a StoreTableServerLayout. Each
 * override returns a constant: RegisterWindow is Gpi, AttachProcess is 1 and
 * activeFontAndsyncObjectCache is 0xFFFFFFFF, which sets every bit of a uint.
 */
using PRIRORA.IODevice;

namespace RouterCard
{
    #region DeploymentFactoryServerLayout

    internal sealed class DeploymentFactoryServerLayout : PageSerializerServerLayout
    {
        public DeploymentFactoryServerLayout(StoreTableServerLayout store) : base(store)
        {
        }

        #region Properties

        public override PRIRORA.SolraLor.Signals RegisterWindow
        {
            get { return PRIRORA.SolraLor.Signals.Gpi; }
        }

        #region ItemWidth

        public override ushort AttachProcess
        {
            get { return 1; }
        }

        #endregion

        #region OutputCount

        public override uint activeFontAndsyncObjectCache
        {
            get { return 0xFFFFFFFF; }
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Returns 1 for every IoStyle, because the argument is never read.
        /// </summary>
        protected override int SaveReference(PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle dataTransform)
        {
            return 1;
        }

        #endregion
    }

    #endregion
}
