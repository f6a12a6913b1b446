/*
 * Groups one adaptor per switch type on a path and relays input on one type to the others. An
 * adaptor reports input through HandleSwitchInput, which asks the setup whether each pair is
 * active and sends feedback to every other adaptor that follows. ProcessAdaptorPressInput decides
 * whether an ON_PRESS means on.
 */
using System.Collections.Generic;
using FrontPanel.Shared;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.SwitchFollowing
{
    public class SwitchFollowingBlock
    {
        public delegate bool CustomPressHandlerDelegate(LedValueEventArgs ledValueArgs);

        private readonly SwitchFollowingSetup followingSetup;
        private readonly AssignerRegularity regularity;
        private readonly Dictionary<FollowingSwitchType, SwitchFollowingAdaptor> adaptors = new Dictionary<FollowingSwitchType, SwitchFollowingAdaptor>();
        private readonly Dictionary<FollowingSwitchType, CustomPressHandlerDelegate> customPressHandlers = new Dictionary<FollowingSwitchType, CustomPressHandlerDelegate>();

        public SwitchFollowingBlock(SwitchFollowingSetup switchFollowingSetup, Dictionary<FollowingSwitchType, NetworkFunctionId> existingSwitchFunctionIds)
        {
            followingSetup = switchFollowingSetup;
            // Regularity comes from the Select entry, so the dictionary must contain Select or
            // indexing throws KeyNotFoundException. This one value is passed to FollowActive for
            // every type.
            regularity = existingSwitchFunctionIds[FollowingSwitchType.Select].Regularity;

            foreach (var pair in existingSwitchFunctionIds)
            {
                var switchType = pair.Key;
                var functionId = pair.Value;
                adaptors.Add(switchType, new SwitchFollowingAdaptor(switchType, functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index, functionId.Location, this));
            }
        }

        public void HandleSwitchInput(FollowingSwitchType inputSwitchType, bool switchingOn, TileSwitchValueEventArgs.TileInfo originatingTileInfo)
        {
            foreach (var pair in adaptors)
            {
                // Skips the adaptor that raised the input, so a type never follows itself. For
                // example, pressing Select with the Select-to-Solo pair active sends feedback only
                // to the Solo adaptor.
                if (pair.Key != inputSwitchType && followingSetup.FollowActive(inputSwitchType, pair.Key, regularity))
                {
                    pair.Value.SendFollowFeedback(switchingOn, originatingTileInfo);
                }
            }
        }

        public void SetCustomPressHandler(FollowingSwitchType query, CustomPressHandlerDelegate turnOnDelegate)
        {
            // Indexer assignment replaces any earlier handler for the same type.
            customPressHandlers[query] = turnOnDelegate;
        }

        public bool ProcessAdaptorPressInput(FollowingSwitchType followingSwitchType, LedValueEventArgs lastLedValue)
        {
            // With no custom handler, a press means on only when a last LED value exists and its
            // status is On, so null gives false.
            var customPressHandler = DictionaryHelperFunctions.TryGetValueOrDefault(customPressHandlers, followingSwitchType, null);
            if (customPressHandler == null)
            {
                return lastLedValue != null && lastLedValue.LedStatus == LedStatus.On;
            }

            return customPressHandler(lastLedValue);
        }
    }
}
