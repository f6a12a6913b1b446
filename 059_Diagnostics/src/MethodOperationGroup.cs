/*
 * Groups path tokens by a method name. Two instances are equal when their MethodName strings
 * match, and the hash follows that name, so they behave consistently as dictionary or set keys.
 * ToString adds the quoted name to the base attribute's text.
 */
using System;
namespace PRIRORA.Diagnostics
{
    internal sealed class MethodOperationGroup : PathTokenGroupAttribute, IEquatable<MethodOperationGroup>
    {
		private readonly string _methodName; // method associated with the operation
		public string MethodName => this._methodName;
        public override int GetHashCode()
        {
            // A null name hashes to 0, consistent with two null-named groups comparing equal.
            return this.MethodName?.GetHashCode() ?? 0;
        }
        public override bool Equals(object obj)
        {
            // Any object that is not a MethodOperationGroup becomes null here and so compares
            // unequal.
            return this.Equals(obj as MethodOperationGroup);
        }
        public bool Equals(MethodOperationGroup other)
        {
            if (other == null)
                return false;
            return other == this || other.MethodName == this.MethodName;
        }
        public override string ToString()
        {
            return base.ToString() + $"[\"{this._methodName}\"]";
        }
        private sealed class MethodNameMatcher
        {
            public string RequestedMethodName;
            public bool  Matches(DispatcherOperationInfo operation)
            {
                return operation.Name.Contains(this.RequestedMethodName);
            }
        }
    }
}
