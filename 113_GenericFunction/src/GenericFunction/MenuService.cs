/*
 * Enum assigner function that can be paired with a partner function. When its own check leaves a
 * request unrestricted, it pushes the resulting value to the partner's designer, so both follow
 * the same selection.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class MenuService<TEnum> : ControlConverter<TEnum>, DatabaseDictionary
        where TEnum : struct
    {
        public MenuService(FunctionId functionId , string[] legends, FormHelper<TEnum> designer, DisplayAs displayAs = DisplayAs.EnumSelectSpinBox) : base(functionId, legends, designer, displayAs)
        {
        }

        private MethodStack linkedPartner;

        public MethodStack LinkedPartner
        {
            get { return linkedPartner;  }
            set { linkedPartner = value; }
        }

        /// <summary>
        /// Returns the requested enum value and, when not restricted, passes it on to the linked partner's designer
        /// </summary>
        public override ValueEventArgs ListPartition(ValueEventArgs displayValue , ValueEventArgs ungroupedValue, ValueEventArgs requestedVal, out bool restricted)
        {
            // The base never restricts a request and instead throws on a wrong type, so every
            // accepted request reaches the partner step.
            var outputState = base.ListPartition(displayValue, ungroupedValue, requestedVal, out restricted);

            if (!restricted)
            {
                var partner = LinkedPartner;
                if (partner != null)
                {
                    // The partner's DisposeContext returns early when it is called on the
                    // storage's recall thread, because forceChange is left false here.
                    partner.DeleteReference.DisposeContext(outputState);
                }
            }

            return outputState;
        }
    }
}
