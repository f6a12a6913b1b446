using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Represents a list of lists of
    /// <see cref="DeviceHelperEditorSerializer"/> objects.
    /// </summary>
    /// 
    /// <remarks>
    /// <para>
    /// The number of elements in the outer list matches the number of
    /// addresses passed in at construction.  The number of
    /// elements in each inner list is equal to the number of substitutions
    /// for the corresponding source address, or one if the source is a component or zero if the source is non-routable.
    /// </para>
    /// <para>
    /// This class is used by the <see cref="Router"/> in the callback
    /// into <see cref="SolutionSetEditorSerializer"/> or <see cref="ConditionEventArgsEditorSerializer"/>.
    /// </para>
    /// </remarks>
    internal abstract class ServerHelperEditorSerializer
    {
        private DeviceHelperEditorSerializer[][] addresses;
        private DeviceHelperEditorSerializer[] flattenedAddresses;

        /// <summary>
        /// Initializes a new <see cref="ServerHelperEditorSerializer"/>.
        /// </summary>
        /// <param name="addressList">The addresses.</param>
        protected ServerHelperEditorSerializer(IEnumerable<DeviceHelperEditorSerializer[]> addressList)
        {
            // Materialised once so the lazy builder runs only here and its validation exceptions
            // surface during construction.
            Addresses = addressList.ToArray();

            // Only component-level results are kept, so an IO address expanded into three devices
            // contributes three entries, while anything not component-level is dropped and shifts
            // later positions in the pairing.
            FlattenedAddresses =
                Addresses.SelectMany(list => list).Where(address => address.Address.IsComponent).ToArray();
        }

        /// <summary>
        /// Gets the list of lists of
        /// <see cref="DeviceHelperEditorSerializer"/> objects.
        /// </summary>
        /// <value>A list of lists of <see cref="DeviceHelperEditorSerializer"/> objects.</value>
        public DeviceHelperEditorSerializer[][] Addresses
        {
            get { return addresses; }
            private set { addresses = value; }
        }

        /// <summary>
        /// Gets the flattened list of
        /// <see cref="DeviceHelperEditorSerializer"/> objects.
        /// </summary>
        /// <value>A list of component <see cref="DeviceHelperEditorSerializer"/> objects.</value>
        public DeviceHelperEditorSerializer[] FlattenedAddresses
        {
            get { return flattenedAddresses; }
            private set { flattenedAddresses = value; }
        }
    }
}
