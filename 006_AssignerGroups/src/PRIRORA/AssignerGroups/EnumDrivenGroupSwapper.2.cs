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
    /// <summary>
    /// Simple type used to define the details to be involved when a particular
    /// TEnum value is sent to a method or into the input of a function
    /// </summary>
    public class EnumDrivenGroupSwapper<TEnum> where TEnum : struct
    {
        #region Public Constructors

        /// <summary>
        /// Construct an EnumDrivenGroupSwapper using only one location for functions to be placed
        /// </summary>
        public EnumDrivenGroupSwapper(FunctionId functionId, string controlNameSuffix,
            string parentGroupName, string swapPoint,
            FunctionGroupSpecifier[] parentGroupSpecifiers, FunctionDetails[] functionDetails)
            : this(functionId, controlNameSuffix, new[] { parentGroupName }, new[] { swapPoint }, parentGroupSpecifiers, functionDetails)
        {
        }

        /// <summary>
        /// Construct an EnumDrivenGroupSwapper using multiple locations for functions to be placed
        /// </summary>
        public EnumDrivenGroupSwapper(FunctionId functionId, string controlNameSuffix,
            string[] parentGroupNames, string[] swapPoints,
            FunctionGroupSpecifier[] parentGroupSpecifiers, FunctionDetails[] functionDetails)
        {
            // The count of swap points sets how many entries every parent name array and every
            // FunctionDetails array must have; shorter arrays throw in the loop below.
            var SECTION_LENGTH = swapPoints.Length;

            var functionDetailsList = functionDetails.ToList();

            // If no detail has a null enum value, a blank-group default is appended, so
            // defaultSwapper is always assigned before the assert.
            if (!functionDetails.Any(details => !details.EnumValue.HasValue))
            {
                var defaultSettings = FunctionGroup.BlankFunctionGroupId;
                functionDetailsList.Add(new FunctionDetails(default(TEnum?),
                   Enumerable.Repeat(defaultSettings.Name, SECTION_LENGTH).ToArray(),
                   Enumerable.Repeat(new FunctionGroupSpecifier(
                       defaultSettings.Regularity, defaultSettings.Regular, defaultSettings.Index), SECTION_LENGTH).ToArray()));
            }

            // A repeated enum value overwrites the earlier swapper, and a second null-valued
            // detail replaces the default swapper.
            foreach (FunctionDetails detail in functionDetailsList)
            {
                var swapper = new FunctionGroupSwapper();
                if (detail.EnumValue != null)
                {
                    this.swappers[detail.EnumValue.Value] = swapper;
                }
                else
                {
                    this.defaultSwapper = swapper;
                }

                for (var i = 0; i < SECTION_LENGTH; ++i)
                {
                    var parent = parentGroupNames[i];
                    var token = swapPoints[i];
                    var container = detail.NewContainedGroupNames[i];
                    var spec = detail.GroupSpecifiers[i];
                    // Every parent specifier is paired with a container id; a detail's own
                    // specifier, when given, overrides the parent specifier for that swap point.
                    swapper.AddGroups(token,
                        parentGroupSpecifiers.Select(specifier => new FunctionGroupSwapper.SwapFunctionGroupIdPair(
                            specifier.ToFunctionGroupId(parent),
                            (spec ?? specifier).ToFunctionGroupId(container))));
                }
            }

            // Holds because of the default appended above whenever no detail carries a null enum
            // value.
            PriroraAssert.Assert(this.defaultSwapper != null);

            var driver = new FunctionInvoker(functionId.Name + controlNameSuffix, functionId.Regularity, functionId.Regular, functionId.Index, this);

            // After assignment, Prepare and Display from the assigned function drive which swapper
            // runs.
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
        /// Null values and values with no swapper of their own fall back to the default swapper.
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

            /// <summary>
            /// Upon Input being displayed save the value and work out which
            /// TEnum it relates to
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                var preparedEvent = this.preparedArgs;
                // Displayed values are acted on only after a Prepare with valid output; before any
                // Prepare, nothing swaps.
                if (preparedEvent != null && preparedEvent.OutputValid == OutputValidity.Valid)
                {
                    if (e is EnumValueEventArgs<TEnum> enumArgs)
                    {
                        this.parent.SwapTo(enumArgs.EnumValue);
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, "Received unsupported ValueEventArgs of type " + e.GetType());
                        this.parent.SwapTo(default);
                    }
                }
            }

            /// <summary>
            /// Capture the event arguments for use in Display
            /// </summary>
            public override void Prepare(PrepareEventArgs e)
            {
                this.preparedArgs = e;
                if (this.preparedArgs.OutputValid != OutputValidity.Valid)
                {
                    this.parent.SwapTo(default); // use the default group
                }
            }

            #endregion Public Methods

            #region Private Fields

            // parent object to use functions to swap appropriate group
            private readonly EnumDrivenGroupSwapper<TEnum> parent;
            private PrepareEventArgs preparedArgs; // cache for event args of the current display call

            #endregion Private Fields
        }

        #endregion Private Classes

        #region Inner Types

        /// <summary>
        /// Container type for the details to swap to for a particular TEnum value
        /// </summary>
        public class FunctionDetails
        {
            #region Public Constructors

            /// <summary>
            /// Use this constructor when there is only one set of
            /// FunctionGroupSpecifier to store the destination to be swapped to
            /// such as when an EnumDrivenGroupSwapper only has one location to work with
            /// </summary>
            public FunctionDetails(TEnum? enumValue, string newContainedGroupName, FunctionGroupSpecifier groupSpecifier = null)
                : this(enumValue, new[] { newContainedGroupName }, new[] { groupSpecifier })
            {
            }

            /// <summary>
            /// Use this constructor when there are multiple FunctionGroupSpecifiers to
            /// store the destinations to be used
            /// This allows the user of this class to configure the placements to
            /// swap between based on the value of the TEnum that comes into play
            /// </summary>
            public FunctionDetails(TEnum? enumValue, string[] newContainedGroupNames, FunctionGroupSpecifier[] groupSpecifiers = null)
            {
                this.enumValue = enumValue;
                this.newContainedGroupNames = newContainedGroupNames;
                // With no specifiers given, the array is filled with nulls of matching length, so
                // each swap point uses the parent specifier.
                this.groupSpecifiers = groupSpecifiers ?? Enumerable.Repeat((FunctionGroupSpecifier)null, newContainedGroupNames.Length).ToArray();
            }

            #endregion Public Constructors

            #region Public Properties

            public TEnum? EnumValue => this.enumValue;
            public string[] NewContainedGroupNames => this.newContainedGroupNames;
            public FunctionGroupSpecifier[] GroupSpecifiers => this.groupSpecifiers;

            #endregion Public Properties

            #region Private Fields

            private readonly TEnum? enumValue;
            private readonly string[] newContainedGroupNames;
            private readonly FunctionGroupSpecifier[] groupSpecifiers;

            #endregion Private Fields
        }

        #endregion Inner Types
    }
}
