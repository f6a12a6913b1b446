/*
 * Keeps one shared OptionsSerializer per GenericStorageProjectItemType as a singleton registry,
 * which ControlStream constructors reach through ConditionStream.Instance. The constructor builds
 * a serializer for every enum value and registers each one with the TreeNodeManager client.
 * SplitView then hands the same instance to every item of that type.
 */
#region

using System;
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using Project;

#endregion

namespace PRIRORA.GenericFunctionLib {
    internal class ConditionStream :
        Singleton<ConditionStream> {
        readonly Dictionary<GenericStorageProjectItemType,
                            OptionsSerializer>
            firstFilter = new Dictionary<GenericStorageProjectItemType,
                                         OptionsSerializer>();

        public ConditionStream() {
            Array projectTypes =
                Enum.GetValues(
                    typeof(GenericStorageProjectItemType));
            foreach (
                GenericStorageProjectItemType projectType
                in projectTypes) {
                OptionsSerializer item =
                    new OptionsSerializer(projectType);
                // LegacyBeforeLoad is still registered with the client below but is not stored
                // here. SplitView for that type therefore throws KeyNotFoundException from the
                // dictionary indexer.
                if (projectType !=
                    GenericStorageProjectItemType
                        .LegacyBeforeLoad) {
                    firstFilter.Add(projectType, item);
                }

                Singleton<TreeNodeManager>.Instance.Client
                                          .AddProjectItem(item);
            }
        }

        internal OptionsSerializer SplitView
            (GenericStorageProjectItemType queryID) {
            // This plain indexer lookup does not create entries, so only the types added in the
            // constructor resolve.
            OptionsSerializer c = firstFilter[queryID];
            return c;
        }
    }
}
