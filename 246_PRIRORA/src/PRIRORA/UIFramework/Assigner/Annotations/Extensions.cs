/*
 * Builds and refines AssignerScope values from the scope attributes on an object. These are the
 * class-level regularity and name prefix, and the int values of properties flagged as the regular
 * or index specifier. GenerateScope starts a fresh scope and requires a regularity. ModifyScope
 * starts from an existing scope and overrides only what the object declares. Calling it at each
 * level of a tree of objects therefore narrows a parent scope step by step.
 */
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Reflection;

namespace PRIRORA.UIFramework.Assigner.Annotations
{
    public static class Extensions
    {
        public static AssignerScope GenerateScope(this object obj)
        {
            PriroraAssert.Assert(obj != null);
            var regularityAttribute = AttributeHelpers.GetAttribute<ScopeRegularityAttribute>(obj, false);
            if (regularityAttribute == null)
            {
                // Regularity has no default, so generation fails instead of producing a scope
                // without one.
                throw new System.InvalidOperationException("Element generating scope must define a regularity");
            }
            // A null result means no specifier value was found; Regular and Index then fall back
            // to 0 and the prefix to an empty string.
            var regularSpecifier = obj.GetPropertyValue<ScopeRegularSpecifierPropertyAttribute, int>();
            var indexSpecifier = obj.GetPropertyValue<ScopeIndexSpecifierPropertyAttribute, int>();
            var namePrefixAttrib = AttributeHelpers.GetAttribute<ScopeNamePrefixAttribute>(obj, false);

            return new AssignerScope
                {
                    Regularity = regularityAttribute.Value,
                    Regular = regularSpecifier != null ? regularSpecifier.Value : 0,
                    Index = indexSpecifier != null ? indexSpecifier.Value : 0,
                    NamePrefix = namePrefixAttrib != null ? namePrefixAttrib.Value : string.Empty,
                };
        }

        public static AssignerScope ModifyScope(this object obj, AssignerScope scope)
        {
            PriroraAssert.Assert(obj != null, "obj != null");
            PriroraAssert.Assert(scope != null, "scope != null");
            // The changes are made on a new scope built from the given one, not on the argument
            // itself.
            var modifiedScope = new AssignerScope(scope);
            var regularityAttribute = AttributeHelpers.GetAttribute<ScopeRegularityAttribute>(obj, false);
            if (regularityAttribute != null)
            {
                modifiedScope.Regularity = regularityAttribute.Value;
            }
            var regularSpecifier = obj.GetPropertyValue<ScopeRegularSpecifierPropertyAttribute, int>();
            if (regularSpecifier != null)
            {
                modifiedScope.Regular = regularSpecifier.Value;
            }
            var indexSpecifier = obj.GetPropertyValue<ScopeIndexSpecifierPropertyAttribute, int>();
            if (indexSpecifier != null)
            {
                modifiedScope.Index = indexSpecifier.Value;
            }
            var namePrefixAttrib = AttributeHelpers.GetAttribute<ScopeNamePrefixAttribute>(obj, false);
            if (namePrefixAttrib != null)
            {
                // The prefix is appended, not replaced. A scope with prefix "A" passed through an
                // object that declares "B" comes out as "AB".
                modifiedScope.NamePrefix += namePrefixAttrib.Value;
            }
            return modifiedScope;
        }
    }
}
