/*
 * Switches function groups according to an enum value shown on one control. The constructor builds
 * one FunctionGroupSwapper per FunctionDetails entry, keyed by its enum value, plus a default
 * swapper for the entry with no value. It then registers a private FunctionInvoker control under
 * the given FunctionId. That control caches each PrepareEventArgs in Prepare and, on Display,
 * calls SwapTo with the event's enum value. Invalid output, an unknown value and an unsupported
 * event type each fall back to the default swapper, so Prepare must come before Display for a
 * display to take effect.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.AssignerGroups
{
    public class EnumDrivenGroupSwapper<TEnum> where TEnum : struct, System.Enum
    {
        #region Public Constructors

        /// <summary>
        /// Single-location form: the parent group name and swap point become one-element arrays, so
        /// each FunctionDetails must supply its contained group name and specifier at index 0.
        /// </summary>
        public EnumDrivenGroupSwapper(FunctionId functionId, string controlNameSuffix,
            string parentGroupName, string swapPoint,
            FunctionGroupSpecifier[] parentGroupSpecifiers, FunctionDetails[] functionDetails)
            : this(functionId, controlNameSuffix, new[] { parentGroupName }, new[] { swapPoint }, parentGroupSpecifiers, functionDetails)
        {
        }

        /// <summary>
        /// parentGroupNames and each detail's NewContainedGroupNames and GroupSpecifiers are
        /// indexed by swap point, so each needs at least swapPoints.Length entries or the loop
        /// below throws IndexOutOfRangeException.
        /// </summary>
        public EnumDrivenGroupSwapper(FunctionId functionId, string controlNameSuffix,
            string[] parentGroupNames, string[] swapPoints,
            FunctionGroupSpecifier[] parentGroupSpecifiers, FunctionDetails[] functionDetails)
        {
            var SECTION_LENGTH = swapPoints.Length;

            var functionDetailsList = functionDetails.ToList();

            // When no entry has a null EnumValue, a default entry is appended that points every
            // swap point at the blank function group, so SwapTo always has a fallback. Example:
            // details for values A and B with two swap points give three swappers, the third using
            // the blank group's name and specifier at both points.
            if (!functionDetails.Any(details => !details.EnumValue.HasValue))
            {
                var defaultSettings = FunctionGroup.BlankFunctionGroupId;
                functionDetailsList.Add(new FunctionDetails(default(TEnum?),
                    Enumerable.Repeat(defaultSettings.Name, SECTION_LENGTH).ToArray(),
                    Enumerable.Repeat(new FunctionGroupSpecifier(
                        defaultSettings.Regularity, defaultSettings.Regular, defaultSettings.Index), SECTION_LENGTH).ToArray()));
            }

            foreach (FunctionDetails detail in functionDetailsList)
            {
                var swapper = new FunctionGroupSwapper();
                // Because this assigns through the indexer, a repeated enum value replaces the
                // earlier swapper, and if several entries have a null value the last one becomes
                // the default.
                if (detail.EnumValue != null)
                {
                    this.swappers[detail.EnumValue.Value] = swapper;
                }
                else
                {
                    this.defaultSwapper = swapper;
                }

                // At each swap point, every parent specifier yields one pair: the group it names
                // under the parent name, swapped for the group named under the contained name by
                // the detail's own specifier, or by the same parent specifier when the detail's is
                // null. Example: two parent specifiers and one swap point give two pairs at that
                // token.
                for (var i = 0; i < SECTION_LENGTH; ++i)
                {
                    var parent = parentGroupNames[i];
                    var token = swapPoints[i];
                    var container = detail.NewContainedGroupNames[i];
                    var spec = detail.GroupSpecifiers[i];
                    swapper.AddGroups(token,
                        parentGroupSpecifiers.Select(specifier => new FunctionGroupSwapper.SwapFunctionGroupIdPair(
                            specifier.ToFunctionGroupId(parent),
                            (spec ?? specifier).ToFunctionGroupId(container))));
                }
            }

            PriroraAssert.Assert(this.defaultSwapper != null);

            // The control takes the FunctionId's regularity, regular and index, but
            // controlNameSuffix is appended to its name; it is created and assigned only after
            // every swapper is built.
            var driver = new FunctionInvoker(functionId.Name + controlNameSuffix, functionId.Regularity, functionId.Regular, functionId.Index, this);

            Assigner.TheAssigner.AssignById(driver, functionId);
        }

        #endregion Public Constructors

        #region Private Fields

        private readonly FunctionGroupSwapper defaultSwapper;
        private readonly Dictionary<TEnum, FunctionGroupSwapper> swappers = new Dictionary<TEnum, FunctionGroupSwapper>();

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("EnumDrivenGroupSwapper", SourceLevels.Warning);

        #endregion Private Fields

        #region Private Methods

        /// <summary>
        /// A null value, or a value with no entry in swappers, uses defaultSwapper. Example:
        /// SwapTo(default), as the invoker passes it, always swaps in the default groups.
        /// </summary>
        private void SwapTo(TEnum? enumValue)
        {
            FunctionGroupSwapper swapper = null;
            if (enumValue != null) this.swappers.TryGetValue(enumValue.Value, out swapper);
            swapper = swapper ?? this.defaultSwapper;
            swapper.Swap();
        }

        #endregion Private Methods

        #region Private Classes

        /// <summary>
        /// Simple FunctionInvoker to redirect swaps and informs the parent EnumDrivenGroupSwapper of displayed
        /// Enum value
        /// </summary>
        private class FunctionInvoker : AssignerControl
        {
            #region Public Constructors

            public FunctionInvoker(string name, AssignerRegularity regularity, int regular, int index, EnumDrivenGroupSwapper<TEnum> parent)
                : base(name, regularity, regular, index)
            {
                this.parent = parent;
            }

            #endregion Public Constructors

            #region Public Methods

            public override void Display(ValueEventArgs e)
            {
                // Acts only when the most recent Prepare reported valid output. A Display with no
                // earlier Prepare does nothing. After an invalid Prepare it also does nothing,
                // because Prepare has already selected the default.
                var preparedEvent = this.preparedArgs;
                if (preparedEvent != null && preparedEvent.OutputValid == OutputValidity.OutputValid)
                {
                    if (e is EnumValueEventArgs<TEnum> enumArgs)
                    {
                        this.parent.SwapTo(enumArgs.EnumValue);
                    }
                    else
                    {
                        // Any event that is not EnumValueEventArgs of this TEnum is logged and
                        // treated as carrying no value, which selects the default groups.
                        trace.TraceEvent(TraceEventType.Error, "Received unsupported ValueEventArgs of type " + e.GetType());
                        this.parent.SwapTo(default);
                    }
                }
            }

            /// <summary>
            /// Stores the arguments for the next Display; when output is not valid, the default
            /// groups are swapped in at once instead of waiting for Display.
            /// </summary>
            public override void Prepare(PrepareEventArgs e)
            {
                this.preparedArgs = e;
                if (this.preparedArgs.OutputValid != OutputValidity.OutputValid)
                {
                    this.parent.SwapTo(default);
                }
            }

            #endregion Public Methods

            #region Private Fields

            private readonly EnumDrivenGroupSwapper<TEnum> parent;
            private PrepareEventArgs preparedArgs;

            #endregion Private Fields
        }

        #endregion Private Classes

        /// <summary>
        /// Holds one contained group name and one optional specifier per swap point for a single
        /// enum value; a null EnumValue marks the default entry.
        /// </summary>
        public class FunctionDetails
        {
            public FunctionDetails(TEnum? enumValue, string newContainedGroupName, FunctionGroupSpecifier groupSpecifier = null)
                : this(enumValue, new[] { newContainedGroupName }, new[] { groupSpecifier })
            {
            }

            public FunctionDetails(TEnum? enumValue, string[] newContainedGroupNames, FunctionGroupSpecifier[] groupSpecifiers = null)
            {
                this.enumValue = enumValue;
                this.newContainedGroupNames = newContainedGroupNames;
                // When no specifiers are given, an array of nulls matching the names is used, so
                // every swap point falls back to the parent's own specifier.
                this.groupSpecifiers = groupSpecifiers ?? Enumerable.Repeat((FunctionGroupSpecifier)null, newContainedGroupNames.Length).ToArray();
            }

            public TEnum? EnumValue => this.enumValue;
            public string[] NewContainedGroupNames => this.newContainedGroupNames;
            public FunctionGroupSpecifier[] GroupSpecifiers => this.groupSpecifiers;

            private readonly TEnum? enumValue;
            private readonly string[] newContainedGroupNames;
            private readonly FunctionGroupSpecifier[] groupSpecifiers;
        }
    }
}
