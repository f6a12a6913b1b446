using System;
using PRIRORA.AssignerLib;
using PRIRORA.IO;
using PRIRORA.IO.Devices;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Publishes the indices currently allocated by a domain provider through an assigner function.
    /// </summary>
    public class DriveHelper
    {
        #region Private Fields
        /// <summary>
        /// Function that displays the allocated indices.
        /// </summary>
        private readonly AllocatedIndicesFunction indicesFunction;
        private readonly IReportsAllocatedIndices domainProvider;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveHelper"/> class.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <param name="domainProvider">The provider of the allocated indices.</param>
        public DriveHelper(AssignerRegularity handler, IReportsAllocatedIndices domainProvider)
        {
            indicesFunction = new AllocatedIndicesFunction(handler);
            this.domainProvider = domainProvider;
            // Nothing is published until the provider reports a change; the constructor does not
            // push the current indices.
            this.domainProvider.AllocatedIndicesChanged += OnAllocatedIndicesChanged;
        }

       

        private void OnAllocatedIndicesChanged(object sender, EventArgs e)
        {
            indicesFunction.Publish(domainProvider.AllocatedIndices);
        }
        #endregion
    }
}
