/*
 * Collects source and destination address pairs into a list through a chainable ReplaceBuilder
 * call. RouteSpecifications hands out that same list, so callers can read it or change it
 * directly.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;

namespace PatchRouting
{
    class DatabaseTypeEditorSerializer
    {
        private readonly List<ImageTreeEditorSerializer> routeSpecifications;

        public DatabaseTypeEditorSerializer()
        {
            routeSpecifications = new List<ImageTreeEditorSerializer>();
        }

        public DatabaseTypeEditorSerializer ReplaceBuilder(Address sourceAddress, Address destAddress)
        {
            // Pairs are appended in call order with no duplicate check. Returning this lets
            // several pairs be added in one expression.
            RouteSpecifications.Add(new ImageTreeEditorSerializer(sourceAddress, destAddress));
            return this;
        }

        public List<ImageTreeEditorSerializer> RouteSpecifications
        {
            get {  return routeSpecifications; }
        }
    }
}
