using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    /// <summary>
    /// Represents the left panel of the Move screen
    /// </summary>
    /// <remarks>Note that this panel is displayed when in move mode, and not when in pause mode.</remarks>
    [ExcludeFromCodeCoverage]
    public abstract class NodePaneSite : ImageInfoPaneSite
    {
        protected readonly ImageTreePaneSite categoryInstance;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="childHandler">Adjusted to set the Control Type</param>
        /// <param name="sessionPosition">Base control position of the DUG</param>
        /// <param name="idInstance">Base unique id of the DUG</param>
        /// <param name="userDataAvailable">Container control position of the DUG</param>
        /// <param name="containerInstance">Container DUG for the new object</param>
        protected NodePaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, ImageTreePaneSite containerInstance) : base(childHandler, sessionPosition, idInstance, userDataAvailable, null, containerInstance)
        {
            categoryInstance = containerInstance;
        }

        private bool testMode;
        public bool InTestMode { get { return testMode; } set { testMode = value; } }

        protected override void ProcessDisconnection()
        {
            // Clears the container display and resets its group before base disconnection
            // handling, so nothing stale stays shown.
            categoryInstance.ClearTextFile(new NetworkListPaneSite());
            categoryInstance.ChangeGroup(false);
            
            base.ProcessDisconnection();
        }
        /// <summary>
        /// Empty override: this pane and its subclasses ignore prepare data unless they override
        /// it.
        /// </summary>
        public override void Prepare(PrepareEventArgs e)
	     {
	     }
    }
}
