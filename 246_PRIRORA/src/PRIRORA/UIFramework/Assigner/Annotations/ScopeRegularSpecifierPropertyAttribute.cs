/*
 * Flags the property whose int value supplies a scope's Regular number.
 */
using System;

namespace PRIRORA.UIFramework.Assigner.Annotations
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ScopeRegularSpecifierPropertyAttribute : Attribute
    {
    }
}
