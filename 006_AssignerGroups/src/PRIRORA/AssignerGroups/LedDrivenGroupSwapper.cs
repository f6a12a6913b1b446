/*
 * Builds one LED-watching control for each entry that has a function id, and each control owns a
 * group swapper. An entry without an id fills a fallback swapper instead. Every swapper gets, for
 * each swap point, pairs linking parent groups to the entry's contained groups. Once all swappers
 * are filled, each control is passed with its id to Assigner.TheAssigner.AssignById. A control
 * whose LED turns on swaps its own groups. When its LED turns off it asks the owning
 * LedDrivenGroupSwapper, which swaps the fallback groups only if no control still reports its LED
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// This is a convenience class for creating a FunctionGroupSwapper that is driven by the Led changes of multiple
    /// functions.
    /// </summary>
    public class LedDrivenGroupSwapper
    {
        #region Private fields

        /// <summary>
        /// Fallback swapper, created only for an entry whose FunctionId is null. It stays null when
        /// every entry has an id, and HandleLedSwitchOff then does nothing.
        /// </summary>
        private readonly FunctionGroupSwapper falseGroupsSwapper;
        /// <summary>
        /// Every LED-driven control created by the constructor; HandleLedSwitchOff checks all of
        /// them before swapping the fallback groups.
        /// </summary>
        private readonly List<LedDrivenFunction> trueFunctions = new List<LedDrivenFunction>();

        #endregion

        #region Constructors

        /// <summary>
        /// Precondition: parentGroupNames and each entry's NewContainedGroupNames and
        /// GroupSpecifiers need at least swapPoints.Length elements, because they are indexed by
        /// swap number. Example: with two swap points and three parent specifiers, each swapper
        /// gets two AddGroups calls of three pairs each.
        /// </summary>
        public LedDrivenGroupSwapper(string controlNameSuffix, string[] parentGroupNames, string[] swapPoints, FunctionGroupSpecifier[] parentGroupSpecifiers, FunctionDetails[] functionDetails)
        {
            // Get a constant copy of the swap point count so we don't have to check the array every time we use it
            var numSwapPoints = swapPoints.Length;

            // Keep a list of the created functions, so we can set functions at the end
            var functionsAndIds = new Dictionary<AssignerControl, FunctionId>();
            foreach (var details in functionDetails)
            {
                FunctionGroupSwapper swapper;
                // An entry with an id gets its own control and swapper. The control's name is the
                // id's name plus the suffix, and it keeps the id's regularity, regular and index.
                if (details.FunctionId != null)
                {
                    var functionId = details.FunctionId;
                    var function = new LedDrivenFunction(functionId.Name + controlNameSuffix, functionId.Regularity, functionId.Regular, functionId.Index, this);
                    trueFunctions.Add(function);
                    functionsAndIds.Add(function, details.FunctionId);
                    swapper = function.FunctionGroupSwapper;
                }
                else
                {
                    // An entry without an id gets no control; its groups go to the fallback
                    // swapper, which is swapped when LEDs switch off.
                    falseGroupsSwapper = new FunctionGroupSwapper();
                    swapper = falseGroupsSwapper;
                }

                for (var swapNum = 0; swapNum < numSwapPoints; ++swapNum)
                {
                    // Get a copy of the variables that need to be copied so we can use lamda functions.
                    var aspect = new AspectInfo
                    {
                        parentGroupName = parentGroupNames[swapNum],
                        swapPoint = swapPoints[swapNum],
                        contained = details.NewContainedGroupNames[swapNum],
                        containedSpecifier = details.GroupSpecifiers[swapNum]
                    };
                    // Select is deferred, so each loop turn builds its own AspectInfo and binds
                    // CreateSwapPair to that instance. One pair is made per parent specifier.
                    swapper.AddGroups(aspect.swapPoint, parentGroupSpecifiers.Select(aspect.CreateSwapPair));
                }
            }

            // This runs only after the loop above, so any LED value delivered to a control finds
            // its swapper already filled.
            foreach (var pair in functionsAndIds)
            {
                // Do the actual assignment (now we've got all the information in there).
                Assigner.TheAssigner.AssignById(pair.Key, pair.Value);
            }
        }
        /// <summary>
        /// Takes a single parent group and swap point and wraps them in one-element arrays.
        /// </summary>
        public LedDrivenGroupSwapper(string controlNameSuffix, string parentGroupName, string swapPoint, FunctionGroupSpecifier[] parentGroupSpecifiers, FunctionDetails[] functionDetails)
            : this(controlNameSuffix, new[] { parentGroupName }, new[] { swapPoint }, parentGroupSpecifiers, functionDetails)
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Called by a control after its LED turned off. That control's flag is already false by
        /// then, so the check covers only the others. Example: with two controls, the fallback
        /// groups swap only once both are off.
        /// </summary>
        public void HandleLedSwitchOff()
        {
            if (falseGroupsSwapper != null)
            {
                // Only swap the function if all of our functions are swapped off
                if (!trueFunctions.Any(f => f.IsLedOn))
                {
                    falseGroupsSwapper.Swap();
                }
            }
        }

        #endregion

        #region Public classes

        /// <summary>
        /// Specifies the details of a Page that can be swapped to by a RadioGroupedFunction.
        /// </summary>
        public class FunctionDetails
        {
            private readonly FunctionId functionId;
            private readonly string[] newContainedGroupNames;
            private readonly FunctionGroupSpecifier[] groupSpecifiers;

            /// <summary>
            /// Wraps the single name and specifier in one-element arrays; a null specifier becomes
            /// an array holding one null.
            /// </summary>
            public FunctionDetails(FunctionId functionId, string newContainedGroupName, FunctionGroupSpecifier groupSpecifier = null)
                : this(functionId, new[] { newContainedGroupName }, new[] { groupSpecifier })
            {
            }
            /// <summary>
            /// A null specifier array is replaced by one of nulls matching the name count, so
            /// lookups by swap number stay in range. A null FunctionId marks the entry that fills
            /// the fallback swapper.
            /// </summary>
            public FunctionDetails(FunctionId functionId, string[] newContainedGroupNames, FunctionGroupSpecifier[] groupSpecifiers = null)
            {
                this.functionId = functionId;
                this.newContainedGroupNames = newContainedGroupNames;
                this.groupSpecifiers = groupSpecifiers ?? Enumerable.Repeat((FunctionGroupSpecifier)null, newContainedGroupNames.Length).ToArray();
            }

            public FunctionId FunctionId
            {
                get { return functionId; }
            }
            public string[] NewContainedGroupNames
            {
                get { return newContainedGroupNames; }
            }
            public FunctionGroupSpecifier[] GroupSpecifiers
            {
                get { return groupSpecifiers; }
            }
        }

        #endregion

        #region Private classes

        /// <summary>
        /// Snapshot for one swap point of the names and contained specifier that CreateSwapPair
        /// reads.
        /// </summary>
        private sealed class AspectInfo
        {
            public string parentGroupName;
            public string swapPoint;
            public FunctionGroupSpecifier containedSpecifier;
            public string contained;

            /// <summary>
            /// Builds the parent id from the given specifier and parentGroupName. The contained id
            /// uses containedSpecifier with the contained name, or the parent specifier when
            /// containedSpecifier is null.
            /// </summary>
            internal FunctionGroupSwapper.SwapFunctionGroupIdPair CreateSwapPair(FunctionGroupSpecifier parentGroupSpecifier)
            {
                return new FunctionGroupSwapper.SwapFunctionGroupIdPair(parentGroupSpecifier.ToFunctionGroupId(parentGroupName),
                                                                        (containedSpecifier ?? parentGroupSpecifier).ToFunctionGroupId(contained));
            }
        }

        #endregion
    }
}

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// A function that swaps the groups inside our swapper according to the Led status of the function it is assigned to
    /// </summary>
    internal class LedDrivenFunction : AssignerControl
    {
        #region Private fields

        /// <summary>
        /// Null until the first LED state is set, so the first SetLedOn call always acts, even with
        /// false.
        /// </summary>
        private bool? ledOn;
        private readonly FunctionGroupSwapper functionGroupSwapper;
        private readonly LedDrivenGroupSwapper ledDrivenGroupSwapper;
        /// <summary>
        /// Latest Prepare arguments; Display ignores values until one of these arrives with valid
        /// output.
        /// </summary>
        private PrepareEventArgs prepareArgs;

        #endregion

        #region Constructors

        /// <summary>
        /// Each control owns a fresh swapper, which the owning LedDrivenGroupSwapper fills after
        /// construction.
        /// </summary>
        public LedDrivenFunction(string name, AssignerRegularity regularity, int regular, int index, LedDrivenGroupSwapper ledDrivenGroupSwapper)
            : base(name, regularity, regular, index)
        {
            functionGroupSwapper = new FunctionGroupSwapper();
            this.ledDrivenGroupSwapper = ledDrivenGroupSwapper;
        }

        #endregion

        #region Public properties

        public bool IsLedOn
        {
            // Reads false while no state has been set yet.
            get { return ledOn ?? false; }
        }
        public FunctionGroupSwapper FunctionGroupSwapper
        {
            get { return functionGroupSwapper; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Only LED values are used. Other value types, and values arriving before a valid Prepare,
        /// are ignored.
        /// </summary>
        public override void Display(ValueEventArgs e)
        {
            if (prepareArgs != null && prepareArgs.OutputValid == OutputValidity.OutputValid)
            {
                var led = e as LedValueEventArgs;
                if (led != null)
                {
                    SetLedOn(led.LedStatus == LedStatus.On);
                }
            }
        }
        public override void Prepare(PrepareEventArgs e)
        {
            prepareArgs = e;
            // Invalid output counts as LED off, which may trigger the owner's fallback swap.
            if (prepareArgs.OutputValid != OutputValidity.OutputValid)
            {
                SetLedOn(false);
            }
        }

        #endregion

        #region Private methods

        private void SetLedOn(bool on)
        {
            // Acts only when the state changes, so repeated identical values don't swap again.
            if (!ledOn.HasValue || ledOn.Value != on)
            {
                // The flag is stored before notifying, so the owner's check of IsLedOn sees this
                // control as off.
                ledOn = on;
                if (on)
                {
                    FunctionGroupSwapper.Swap();
                }
                else
                {
                    HandleLedSwitchOff();
                }
            }
        }
        private void HandleLedSwitchOff()
        {
            ledDrivenGroupSwapper.HandleLedSwitchOff();
        }

        #endregion
    }
}
