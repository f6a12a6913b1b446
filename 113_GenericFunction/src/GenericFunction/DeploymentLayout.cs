/*
 * Builds one storage project item for each GenericStorageProjectItemType value, registers each
 * with the project client, and keeps them for lookup by type through a static instance. A
 * DeploymentLayout must be constructed before any BitmapLayout, because that constructor fetches
 * its item through SearchPartition.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>Creates and holds the generic storage project items.</summary>
    public class DeploymentLayout
    {
        private readonly Dictionary<GenericStorageProjectItemType, EmulatorService> projectItems = new Dictionary<GenericStorageProjectItemType, EmulatorService>();

        private static DeploymentLayout instance;

        /// <summary>
        /// Initialises a new instance of the <see cref="DeploymentLayout"/> class.
        /// </summary>
        public DeploymentLayout(IProjectClient projectClient)
        {
            // Each construction replaces the static instance, so SearchPartition returns the most
            // recently built layout, or null before any is built.
            DeploymentLayout.instance = this;

            this.AddProjectItems(projectClient);
        }

        /// <summary>
        /// Gets the Singleton for this class. 
        /// </summary>
        public static DeploymentLayout SearchPartition
        {
            get { return instance; }
        }

        internal EmulatorService DeployIcon(GenericStorageProjectItemType itemType)
        {
            // Throws KeyNotFoundException for LegacyBeforeLoad, because that item is never added
            // to the dictionary.
            EmulatorService projectItem = this.projectItems[itemType];
            return projectItem;
        }

        private void AddProjectItems(IProjectClient projectClient)
        {
            Array values = Enum.GetValues(typeof(GenericStorageProjectItemType));
            foreach (GenericStorageProjectItemType value in values)
            {
                EmulatorService newGsPi = new EmulatorService(value);
                // LegacyBeforeLoad is still registered with the project client below, so its Load
                // still runs and clears the shared legacy values, but it cannot be looked up by
                // type.
                if (value != GenericStorageProjectItemType.LegacyBeforeLoad)
                {
                    this.projectItems.Add(value, newGsPi);
                }

                projectClient.AddProjectItem(newGsPi, MementoSerializationScheme.SystemDotRuntimeDotSerialization);
                projectClient.AddDataContractLz4Serialization(newGsPi, new List<Type> { typeof(GenericStorageMemento) });
            }
        }
    }
}
