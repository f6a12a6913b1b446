/*
 * An abstract MenuCollectionRegistryTree whose BuildDeviceIO is sealed to yield no device IO for
 * any profile.
 */
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    abstract class DiskEditorRegistryTree : MenuCollectionRegistryTree
    {
        protected DiskEditorRegistryTree()
        {
        }

        /// <summary>
        /// Always returns a new empty array, never null; subclasses cannot override this.
        /// </summary>
        public sealed override PaneContextRegistryTree[] BuildDeviceIO( IoFamilyProfile ioFamilyProfile )
        {
            return new PaneContextRegistryTree[ 0 ];
        }
    }
}
