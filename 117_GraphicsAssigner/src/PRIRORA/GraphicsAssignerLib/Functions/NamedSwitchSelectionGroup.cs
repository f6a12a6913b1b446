using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib.Functions
{
    /// <summary>
    /// Utilities to create groups of bool generic functions which are intercanceling
    /// (eg accept at most one 'true' bool generic function value at any time).
    /// </summary>
    public class NamedSwitchSelectionGroup
    {
        /// <summary>
        /// One set shared by every function added through this instance; this is what limits the
        /// group to at most one true value.
        /// </summary>
        private readonly IntercancelSet _selectionGroup;
        private readonly bool _allowSwitchOff;
        private readonly FunctionStorageType _storageType;

        /// <summary>
        /// Initializes a new instance that allows the creation of groups of bool generic functions which are intercanceling
        /// (eg accept at most one 'true' bool generic function value at any time).
        /// </summary>
        /// <param name="storageType">Whether or not created functions should have <see cref="NoGenericStorage"/>
        /// or <see cref="ShowfileStorageGenericStorage"/>.</param>
        /// <param name="allowSwitchOff">Whether to specify that the switch cannot be turned off once it has been
        /// turned on (false), or can (true). If false, the default value of the switch is true.</param>
        public NamedSwitchSelectionGroup(FunctionStorageType storageType = FunctionStorageType.Showfile, bool allowSwitchOff = true)
        {
            // Applied to every function added later; it cannot be changed per function.
            _storageType = storageType;
            _allowSwitchOff = allowSwitchOff;
            _selectionGroup = new IntercancelSet(false);
        }

        /// <summary> Specifies how this object should store its values. </summary>
        public enum FunctionStorageType
        {
            /// <summary> Does not create functions with storage, to be used with <see cref="GenericFunction"/>s that store their values outside of the assigner. </summary>
            None,
            /// <summary> Functions store their values in the showfile.</summary>
            Showfile
        }

        /// <summary>
        /// Adds a bool generic function to the group of intercanceling bool generic function.
        /// Note that these functions cannot be assigned as function presets.
        /// </summary>
        /// <param name="name">Name of the function.</param>
        /// <param name="regular">The regular number.</param>
        /// <param name="regularity">The regular type.</param>
        /// <param name="index">The index of this action.</param>
        /// <param name="legends">The name for each step for this bool switch action (2 length array).</param>
        /// <param name="initValue">The initial value of the bool generic function. If true, it will also be
        /// the default. Note that if multiple bool generic functions are added to the intercancelling group
        /// with values of true, then the first one of these to be assigned will become the true one. (Exception:
        /// if allowSwitchOff is false, the default will always be the true one.)</param>
        /// <param name="baseColour">The colour function to apply by default.</param>
        public void AddSelectionFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, bool initValue = false, LedColourType baseColour = LedColourType.NotSet)
        {
            // The created function is discarded here; use the overload with the out parameter to
            // keep a reference.
            BoolGenericFunction boolGeneric;
            AddSelectionFunction(
                name,
                regularity,
                regular,
                index,
                legends,
                out boolGeneric,
                initValue,
                baseColour);
        }

        /// <summary>
        /// Adds a bool generic function to the group of intercanceling bool generic function.
        /// Note that these functions cannot be assigned as function presets.
        /// </summary>
        /// <param name="name">Name of the function.</param>
        /// <param name="regular">The regular number.</param>
        /// <param name="regularity">The regular type.</param>
        /// <param name="index">The index of this action.</param>
        /// <param name="legends">The name for each step for this bool switch action (2 length array).</param>
        /// <param name="boolGenericFunction">The bool generic function added.</param>
        /// <param name="initValue">The initial value of the bool generic function. If true, it will also be
        /// the default. Note that if multiple bool generic functions are added to the intercancelling group
        /// with values of true, then the first one of these to be assigned will become the true one. (Exception:
        /// if allowSwitchOff is false, the default will always be the true one.)</param>
        /// <param name="baseColour">The colour function to apply by default.</param>
        public void AddSelectionFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, out BoolGenericFunction boolGenericFunction, bool initValue = false, LedColourType baseColour = LedColourType.NotSet)
        {
            // Created before any default is registered, because the set needs the finished
            // function instance.
            SelectionBoolGenericFunction selectionFunction =
                new SelectionBoolGenericFunction(name, regular, regularity, index, legends, initValue, _selectionGroup, _storageType, baseColour);
            // A default is registered only when switching off is allowed and this function starts
            // true. With switching off disallowed, no default is set here, and any function
            // starting true is passed only its initial value.
            if (_allowSwitchOff && initValue)
            {
                _selectionGroup.SetDefaultFunction(selectionFunction);
            }

            // Assigned last, so the caller only receives a function that is already part of the
            // set and has any default applied.
            boolGenericFunction = selectionFunction;
        }

        /// <summary>
        /// Private, so instances can only come from AddSelectionFunction and always belong to this
        /// group's set.
        /// </summary>
        private class SelectionBoolGenericFunction : IntercancellingBoolGenericFunction
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="SelectionBoolGenericFunction"/> class.
            /// </summary>
            /// <param name="name">Name of the function.</param>
            /// <param name="regular">The regular number.</param>
            /// <param name="regularity">The regular type.</param>
            /// <param name="index">The index of this action.</param>
            /// <param name="legends">The name for each step for this action.</param>
            /// <param name="initValue">The initial value of the bool generic function.</param>
            /// <param name="selectionGroup">The intercancelling set this function belongs to.</param>
            /// <param name="storageType">Whether or not to store the state of this button in the showfile.</param>
            /// <param name="baseColour">The base colour function to send to the controlling assigner.</param>
            public SelectionBoolGenericFunction(string name, int regular, AssignerRegularity regularity, int index, string[] legends, bool initValue, IntercancelSet selectionGroup, FunctionStorageType storageType, LedColourType baseColour = LedColourType.NotSet)
                : base(selectionGroup, BoolValueEventArgs.GetBoolValueEventArgs(initValue))
            {
                GenericStorage storage;
                // Any value other than Showfile, including None, gets NoGenericStorage, so the
                // value is kept only while the program runs.
                if (storageType == FunctionStorageType.Showfile)
                {
                    storage = new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc);
                }
                else
                {
                    storage = new NoGenericStorage(this);
                }

                // No grouping is attached; mutual exclusion comes only from the set passed to the
                // base constructor.
                SetFunctions(
                    new SwitchGenericAssignerFunction(name, regularity, regular, index, legends, this),
                    storage,
                    new NoGenericGrouping(this));

                // Runs after SetFunctions, which hands over the switch function created just
                // above.
                GenericAssignerFunction.SetBaseColour(baseColour, true);
            }

            /// <summary> This function does not create hardware changes. </summary>
            protected override void UpdateHardware()
            {
                // DO NOTHING
            }
        }
    }
}
