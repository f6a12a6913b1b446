/*
 * Three assigner functions (enum, knob and switch) that can each be bound to a partner assigner
 * function. Each one first lets its base class process the action, then pushes the processed value
 * into the partner's GenericFunction. The partner is set through LinkedPartner, normally by
 * ActionLink.LinkWith, which sets both sides of a pair. The partner is cleared again by
 * ActionLink.Unlink. When no partner is set, or the base asks for the action to be ignored, the
 * classes behave exactly like their bases.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class ActionLinkableEnumGenericAssignerFunction<TEnum> : EnumGenericAssignerFunction<TEnum>, IActionLinkable where TEnum : struct, System.Enum
    {
        /// <summary>
        /// Partner that receives this function's processed values. It is null while unlinked.
        /// </summary>
        private GenericAssignerFunction actionLinkedFunction;

        public ActionLinkableEnumGenericAssignerFunction(FunctionId functionId, string[] legends, EnumGenericFunction<TEnum> genFunc, DisplayAs displayAs = DisplayAs.DisplayAsEnum)
            : base(functionId, legends, genFunc, displayAs)
        {
        }

        public GenericAssignerFunction LinkedPartner
        {
            get
            {
                return actionLinkedFunction;
            }
            set
            {
                actionLinkedFunction = value;
            }
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            var processedValue =  base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
            // The partner is only updated when the base accepted the action. An ignored action
            // leaves the partner untouched.
            if (!ignoreAction)
            {
                // The property is read once into a local, so a concurrent Unlink cannot turn it
                // null between the check and the call.
                var linkedPartner = LinkedPartner;
                if (linkedPartner != null)
                {
                    // The partner's generic function gets the already processed value, not the raw
                    // input, so both sides end up holding the same value.
                    linkedPartner.GenericFunction.SetValue(processedValue);
                }
            }

            return processedValue;
        }
    }

    public class ActionLinkableKnobGenericAssignerFunction : KnobGenericAssignerFunction, IActionLinkable
    {
        private GenericAssignerFunction actionLinkedFunction;

        /// <summary>
        /// The base constructor receives double.NaN for the two arguments between scale and
        /// travelMultiplier.
        /// </summary>
        public ActionLinkableKnobGenericAssignerFunction(PRIRORA.NetworkTypes.FunctionId functionId, PRIRORA.NetworkTypes.DisplayAs displayAs, string[] legends,
            RealGenericFunction genFunc, bool inverted = false, ScaleType scale = ScaleType.Linear, double travelMultiplier = 1,
            DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown
            )
            : base(functionId, displayAs, legends, genFunc, inverted, scale, double.NaN, double.NaN, travelMultiplier, displayUnits)
        {
        }

        public GenericAssignerFunction LinkedPartner
        {
            get 
            {
                return actionLinkedFunction;
            }

            set
            {
                actionLinkedFunction = value;
            }
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            // Same forwarding rule as the enum variant: let the base process the action, then copy
            // the result to the partner unless the action was ignored.
            var processedValue =  base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
            if (!ignoreAction)
            {
                var linkedPartner = LinkedPartner;
                if (linkedPartner != null)
                {
                    linkedPartner.GenericFunction.SetValue(processedValue);
                }
            }

            return processedValue;
        }
    }

    public class ActionLinkableSwitchGenericAssignerFunction : SwitchGenericAssignerFunction, IActionLinkable
    {
        private GenericAssignerFunction actionLinkedFunction;

        public ActionLinkableSwitchGenericAssignerFunction(FunctionId functionId, string[] legends, GenericFunction genFunc) : base(functionId, legends, genFunc)
        {
        }

        public GenericAssignerFunction LinkedPartner
        {
            get
            {
                return actionLinkedFunction;
            }
            set
            {
                actionLinkedFunction = value;
            }
        }

        /// <summary>
        /// Same forwarding rule as the other two variants, applied to switch input.
        /// </summary>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
           var processedValue =  base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
           if (!ignoreAction)
           {
                var linkedPartner = LinkedPartner;
                if (linkedPartner != null)
                {
                    linkedPartner.GenericFunction.SetValue(processedValue);
                }
           }

           return processedValue;
        }
    }
}
