/*
 * Pairs an attribute instance with an action value of any type, holding both in readonly fields
 * set once by the constructor.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public class AttributeAction<TAttribute, TAction> where TAttribute : Attribute
    {
        public readonly TAttribute AttributeValue;
        public readonly TAction FixAction;

        public AttributeAction( TAttribute attribute, TAction fixAction )
        {
            this.AttributeValue       = attribute;
            this.FixAction    = fixAction;
        }
    }
}
