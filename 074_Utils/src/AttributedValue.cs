/*
 * Pairs an attribute instance with a value of any type, so code can carry a value together with
 * the metadata that describes it; both fields are set once in the constructor.
 */
namespace PRIRORA.UtilsLib {

    using System;

    public class AttributedValue<TAttribute,TValue> where TAttribute : Attribute {

        public readonly TAttribute Metadata;
        public readonly TValue Value;

        public AttributedValue(TAttribute metadata, TValue value) {
            this.Metadata = metadata;
            this.Value = value;
        }

    }
}
