/*
 * Builds the firmware-versioning assigner groups as two parallel trees, one of control groups and
 * one of function groups, each under a per-console root. Each root takes, in order, one group per
 * internal IO, one per MADI card and one per Blacklight card. Internal IO groups hold their
 * firmware entry directly, while each card group holds numbered port subgroups that each hold the
 * device firmware entry. The control and function builders mirror each other step for step, so a
 * change on one side needs the same change on the other. The per-kind builders are iterators, so
 * each card group is created only when the loop over the flattened sequence reaches it.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    sealed class IOVersioningGroups : IOGroupBuilder
    {
        /// <summary>
        /// Names handed to AddControlsToGroup for every internal IO control group; it is paired
        /// with the function array below and holds the same entry.
        /// </summary>
        static readonly string[] s_perInternalIOControlNames = new[]
        {
            "Firmware"
        };

        static readonly string[] s_perInternalIOFunctionNames = new[]
        {
            "Firmware"
        };

        /// <summary>
        /// Names handed to every MADI and Blacklight port group through
        /// AddBulkIODeviceManagementControlsToGroup, not to the card groups themselves.
        /// </summary>
        static readonly string[] s_bulkIODeviceControlNames = new[]
        {
            "DeviceFirmware"
        };

        static readonly string[] s_bulkIODeviceFunctionNames = new[]
        {
            "DeviceFirmware"
        };

        /// <summary>
        /// Expression-bodied, so each access builds a new id; the arguments follow the order the
        /// card groups use, where the third is the card number and the fourth the port number, with
        /// 0 for a group that is not a port.
        /// </summary>
        public static ControlGroupId RootControlGroupId
            => new ControlGroupId("IOVersioningControls", AssignerRegularity.PerConsole, 1, 0);

        public static FunctionGroupId RootFunctionGroupId
            => new FunctionGroupId("IOVersioningFunctions", AssignerRegularity.PerConsole, 1, 0);

        protected override void BuildControlGroups()
        {
            var rootGroup = new ControlGroup(RootControlGroupId);

            // The array order fixes the order of children under the root: internal IO groups
            // first, then MADI cards, then Blacklight cards.
            var siblingGroups = Enumerables.Flatten(new[]
                                {
                                    BuildPerInternalIOControlGroups(),
                                    BuildPerMadiCardControlGroups(),
                                    BuildPerBlacklightCardControlGroups()
                                });

            foreach (var siblingGroup in siblingGroups)
            {
                rootGroup.AddControlGroup(siblingGroup);
            }
        }

        protected override void BuildFunctionGroups()
        {
            // Mirrors BuildControlGroups with function groups, using the same three kinds in the
            // same order.
            var rootGroup = new FunctionGroup(RootFunctionGroupId);

            var siblingGroups = Enumerables.Flatten(new[]
                                {
                                    BuildPerInternalIOFunctionGroups(),
                                    BuildPerMadiCardFunctionGroups(),
                                    BuildPerBlacklightCardFunctionGroups()
                                });

            foreach (var siblingGroup in siblingGroups)
            {
                rootGroup.AddFunctionGroup(siblingGroup);
            }
        }

        static IEnumerable<ControlGroup> BuildPerInternalIOControlGroups()
        {
            // The same combined flag value is given both to AllRegulars and to every group built
            // in the loop, so the card numbers enumerated and the regularity stored on each group
            // always agree.
            const AssignerRegularity allExpansionCardsRegularity = AssignerRegularity.PerInternalIO |
                                                                   AssignerRegularity.NotSet;

            foreach (var cardNumber in AssignerRegularityHelper.AllRegulars(allExpansionCardsRegularity))
            {
                // Internal IO groups have no port layer: the sub-index stays 0 and the firmware
                // name is added to this group directly.
                var cardGroup = new ControlGroup("InternalIOVersioningControls",
                                                 allExpansionCardsRegularity,
                                                 cardNumber, 0);

                AddControlsToGroup(cardGroup, s_perInternalIOControlNames);

                yield return cardGroup;
            }
        }

        static IEnumerable<FunctionGroup> BuildPerInternalIOFunctionGroups()
        {
            // Same regularity and numbering as the control builder above, so each internal IO
            // function group has a control group with the same card number.
            const AssignerRegularity allExpansionCardsRegularity = AssignerRegularity.PerInternalIO |
                                                                   AssignerRegularity.NotSet;

            foreach (var cardNumber in AssignerRegularityHelper.AllRegulars(allExpansionCardsRegularity))
            {
                var cardGroup = new FunctionGroup("InternalIOVersioningFunctions",
                                                  allExpansionCardsRegularity,
                                                  cardNumber, 0);

                AddFunctionsToGroup(cardGroup, s_perInternalIOFunctionNames);

                yield return cardGroup;
            }
        }

        static IEnumerable<ControlGroup> BuildPerMadiCardControlGroups()
        {
            // Every card group here and its port groups carry this MADI regularity, which is what
            // separates them from the Blacklight groups that reuse the same group names.
            const AssignerRegularity cardRegularity = AssignerRegularity.PerMadiCard |
                                                      AssignerRegularity.NotSet;

            foreach (var cardNumber in AssignerRegularityHelper.AllRegulars(cardRegularity))
            {
                var cardGroup = new ControlGroup("CardVersioningControls",
                                                 cardRegularity,
                                                 cardNumber, 0);

                // Select is lazy, so each port group is constructed as the loop below reaches it;
                // ports run 1 to 4, leaving sub-index 0 for the card itself, e.g. card 2 gives a
                // card group (2, 0) with ports (2, 1) to (2, 4).
                var portGroups = Enumerable.Range(1, 4)
                                           .Select(portNumber => new ControlGroup("PortVersioningControls",
                                                                                  cardRegularity,
                                                                                  cardNumber,
                                                                                  portNumber));

                // Per-port Versioning Controls.
                foreach (var portGroup in portGroups)
                {
                    // Each port group is attached to its card before its device firmware name is
                    // added.
                    cardGroup.AddControlGroup(portGroup);

                    AddBulkIODeviceManagementControlsToGroup(portGroup);
                }

                yield return cardGroup;
            }
        }

        static IEnumerable<FunctionGroup> BuildPerMadiCardFunctionGroups()
        {
            const AssignerRegularity cardRegularity = AssignerRegularity.PerMadiCard |
                                                      AssignerRegularity.NotSet;

            foreach (var cardNumber in AssignerRegularityHelper.AllRegulars(cardRegularity))
            {
                var cardGroup = new FunctionGroup("CardVersioningFunctions",
                                                  cardRegularity,
                                                  cardNumber, 0);

                // Per-port Versioning Functions.
                foreach (int portNumber in Enumerable.Range(1, 4))
                {
                    var portGroup = new FunctionGroup("PortVersioningFunctions",
                                                      cardRegularity,
                                                      cardNumber,
                                                      portNumber);

                    cardGroup.AddFunctionGroup(portGroup);

                    AddBulkIODeviceManagementFunctionsToGroup(portGroup);
                }

                yield return cardGroup;
            }
        }

        static IEnumerable<ControlGroup> BuildPerBlacklightCardControlGroups()
        {
            // Blacklight groups reuse the group names of the MADI builder, so only this regularity
            // tells the two card kinds apart.
            const AssignerRegularity cardRegularity = AssignerRegularity.PerBlacklightCard |
                                                      AssignerRegularity.NotSet;

            foreach (var cardNumber in AssignerRegularityHelper.AllRegulars(cardRegularity))
            {
                var cardGroup = new ControlGroup("CardVersioningControls",
                                                 cardRegularity,
                                                 cardNumber, 0);

                // Blacklight cards get 8 ports, numbered 1 to 8; apart from that count and the
                // regularity, this matches the MADI builder.
                var portGroups = Enumerable.Range(1, 8)
                                           .Select(portNumber => new ControlGroup("PortVersioningControls",
                                                                                  cardRegularity,
                                                                                  cardNumber,
                                                                                  portNumber));

                // Per-port Versioning Controls.
                foreach (var portGroup in portGroups)
                {
                    cardGroup.AddControlGroup(portGroup);

                    AddBulkIODeviceManagementControlsToGroup(portGroup);
                }

                yield return cardGroup;
            }
        }

        static IEnumerable<FunctionGroup> BuildPerBlacklightCardFunctionGroups()
        {
            const AssignerRegularity cardRegularity = AssignerRegularity.PerBlacklightCard |
                                                      AssignerRegularity.NotSet;

            foreach (var cardNumber in AssignerRegularityHelper.AllRegulars(cardRegularity))
            {
                var cardGroup = new FunctionGroup("CardVersioningFunctions",
                                                  cardRegularity,
                                                  cardNumber, 0);

                // Per-port Versioning Functions.
                foreach (int portNumber in Enumerable.Range(1, 8))
                {
                    var portGroup = new FunctionGroup("PortVersioningFunctions",
                                                      cardRegularity,
                                                      cardNumber,
                                                      portNumber);

                    cardGroup.AddFunctionGroup(portGroup);

                    AddBulkIODeviceManagementFunctionsToGroup(portGroup);
                }

                yield return cardGroup;
            }
        }

        /// <summary>
        /// Shared by the MADI and Blacklight builders, so a change to the per-port device names
        /// reaches every port of both card kinds.
        /// </summary>
        static void AddBulkIODeviceManagementControlsToGroup(ControlGroup controlGroup)
        {
            AddControlsToGroup(controlGroup, s_bulkIODeviceControlNames);
        }

        /// <summary>
        /// Function counterpart used by both per-card function builders; keep its name array paired
        /// with the control one.
        /// </summary>
        static void AddBulkIODeviceManagementFunctionsToGroup(FunctionGroup functionGroup)
        {
            AddFunctionsToGroup(functionGroup, s_bulkIODeviceFunctionNames);
        }
    }
}
