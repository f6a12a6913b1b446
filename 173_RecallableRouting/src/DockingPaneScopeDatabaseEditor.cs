/*
 * Collects route specifications in order through a chained builder. ExtractControl appends one
 * pair and returns the same instance, so calls can be chained.
 */
namespace RecallableRouting
{
    using System.Collections.Generic;
    using PRIRORA.SolraLor;

    internal class DockingPaneScopeDatabaseEditor
    {
        private readonly List<ActivatorScopeDatabaseEditor> routeSpecifications;
        public DockingPaneScopeDatabaseEditor()
        {
            routeSpecifications = new List<ActivatorScopeDatabaseEditor>();
        }

        public DockingPaneScopeDatabaseEditor ExtractControl(Address sourceAddress, Address destAddress)
        {
            RouteSpecifications.Add(new ActivatorScopeDatabaseEditor(sourceAddress, destAddress));
            return this;
        }

        /// <summary>
        /// Returns the internal list itself, not a copy. Changes a caller makes to it change the
        /// builder's contents.
        /// </summary>
        public List<ActivatorScopeDatabaseEditor> RouteSpecifications
        {
            get { return routeSpecifications; }
        }
    }
}
