/*
 * Turns bus feed point prepare data into a list of selectable names, sends a chosen name on as a
 * bus feed value event, and shows incoming values as text. HandlePrepare must first receive
 * BusFeedPrepareEventArgs, because RequestSetValue sends nothing until those stored arguments
 * exist. HandleDisplay then sets ValueName and LastEnumValueEntryString from each displayed value.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    ///   A <see cref = "EnumValueNameAssignerControlViewModel" /> targeted for the <see cref = "BusFeedPoint" /> enum.
    /// </summary>
    public class BusFeedPointNameAssignerControlViewModel :
        EnumValueNameAssignerControlViewModel
    {
        #region Private Fields

        /// <summary>
        /// Last bus feed prepare arguments received; while null, RequestSetValue does nothing.
        /// </summary>
        private BusFeedPrepareEventArgs prepareEventArgs;
        private string lastEnumValueEntryString;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public BusFeedPointNameAssignerControlViewModel()
        {
        }

        #endregion

        /// <summary>
        /// Plain description of the last displayed value, without the bracketed effective point
        /// that ValueName gets for UseDestDefault.
        /// </summary>
        public string LastEnumValueEntryString
        {
            get => lastEnumValueEntryString;
            private set => lastEnumValueEntryString = value;
        }

        #region Public Methods

        /// <summary>
        /// Sends a value only if prepare arguments were stored, the name parses as a BusFeedPoint
        /// and ValidValueNames contains it; otherwise the request is dropped without notice.
        /// </summary>
        public override void RequestSetValue(string enumValueName)
        {
            // check for null
            if (prepareEventArgs != null)
            {
                // try to get enum value
                if (
                    enumValueName.TryGetEnumValue<BusFeedPoint>(
                        out BusFeedPoint _busFeedPointParameter))
                {
                    // verify assignment is possible
                    if (ValidValueNames.Contains(enumValueName))
                    {
                        EventAssignerControl.Send(
                            new BusFeedValueEventArgs(_busFeedPointParameter));
                    }
                }
            }
        }

        #endregion

        #region Protected Methods

        /// <inheritdoc />
        protected override void HandlePrepare(PrepareEventArgs e)
        {
            // Clears the shown name for any prepare arguments whose output is not valid, before
            // the type check below.
            if (e.OutputValid !=
                OutputValidity.OutputValid) ValueName = String.Empty;

            if (e is BusFeedPrepareEventArgs _busFeedPrepareParameter)
            {
                prepareEventArgs = _busFeedPrepareParameter;

                // Replaces the earlier list with the descriptions of the feed points now
                // available.
                ValidValueNames =
                    new ReadOnlyObservableCollection<string>(
                        new ObservableCollection<string>(
                            _busFeedPrepareParameter.AvailableFeedPoints.Select(
                                nameToken => nameToken.ToDescription())));
            }
        }

        /// <inheritdoc />
        protected override void HandleDisplay(ValueEventArgs e)
        {
            // Other event types, or output that is not valid, leave the display unchanged.
            if (e is BusFeedValueEventArgs _busFeedParameter)
                if (OutputValid == OutputValidity.OutputValid)
                {
                    // The chained assignment puts the description in both the local and the
                    // property, so the bracket suffix below reaches only ValueName.
                    var _busFeedPointAsText =
                        LastEnumValueEntryString =
                            _busFeedParameter.BusFeedValue.ToDescription(
                            );
                    // Raised by hand because the private setter writes the field without
                    // notifying.
                    OnPropertyChanged(nameof(LastEnumValueEntryString));

                    // For the destination's default the text reads as its description followed by
                    // the effective point's description in brackets.
                    if (_busFeedParameter.BusFeedValue ==
                        BusFeedPoint.UseDestDefault)
                        _busFeedPointAsText +=
                            " (" +
                            _busFeedParameter.GetEffectiveFeedPoint(
                            ).ToDescription() + ")";

                    ValueName = _busFeedPointAsText;
                }
        }

        #endregion
    }
}
