using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// Where assigner controls are built: the regularity, regular and index of their control IDs and
    /// the prefix that goes before their names. Extending a scope makes a copy with a longer prefix.
    /// </summary>
    public class AssignerScope : IDisposable, ICloneable
    {
        public AssignerScope()
        {
            NamePrefix = string.Empty;
        }

        public AssignerScope(AssignerScope scope)
        {
            Regularity = scope.Regularity;
            Regular = scope.Regular;
            Index = scope.Index;
            NamePrefix = scope.NamePrefix;
        }

        public AssignerRegularity Regularity { get; set; }

        public int Regular { get; set; }

        public int Index { get; set; }

        public string NamePrefix { get; set; }

        /// <summary>
        /// A copy of this scope whose name prefix is extended; this scope stays as it is.
        /// </summary>
        public AssignerScope Extend(string namePrefixExtension)
        {
            return new AssignerScope(this) { NamePrefix = NamePrefix + namePrefixExtension };
        }

        /// <summary>
        /// A copy of this scope, which can be changed without changing this one.
        /// </summary>
        public object Clone()
        {
            return new AssignerScope(this);
        }

        /// <summary>
        /// The ID of the control of the given name in this scope.
        /// </summary>
        public ControlId GetControlId(string controlName)
        {
            return new ControlId(NamePrefix + controlName, Regularity, Regular, Index);
        }

        /// <summary>
        /// A scope holds no resources: the controls built in it live on after it is disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
