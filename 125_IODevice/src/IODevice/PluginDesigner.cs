/*
 * Composed part that indexes every imported PathContext by its runtime type and every
 * AspectAttribute by the enum type it handles. DisconnectServer then assigns factories to a
 * dictionary's values by mapping each key to a type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;

namespace PRIRORA.IODevice
{
    [Export]
    sealed class PluginDesigner
    {
        [ImportingConstructor]
        public PluginDesigner([ImportMany] IEnumerable<PathContext> factories, [ImportMany] IEnumerable<AspectAttribute> aspects)
        {
            // ToDictionary throws ArgumentException when two factories share a runtime type or two
            // aspects share a LoadMenuItem type, so construction fails on such duplicates.
            this.factories = factories.ToDictionary(factory => factory.GetType(), factory => factory);
            this.aspects = aspects.ToDictionary(aspect => aspect.LoadMenuItem, aspect => aspect);
        }

        private readonly Dictionary<Type, PathContext> factories;
        private readonly Dictionary<Type, AspectAttribute> aspects;

        public PathContext AttachAssistant(Type type)
        {
            PathContext factory;
            if (!this.factories.TryGetValue(type, out factory))
                return null;
            return factory;
        }

        public void DisconnectServer<TKey>(Dictionary<TKey, BuilderLoader> reference)
        {
            AspectAttribute attribute;
            if (!this.aspects.TryGetValue(typeof(TKey), out attribute))
                return;

            foreach (var property in reference)
            {
                // Each key goes through ToString, so an enum key becomes its member name for
                // RebuildNode to parse. A null result leaves that value's Factory alone, while a
                // type with no registered factory sets Factory to null.
                var t = attribute.RebuildNode(property.Key.ToString());
                if (t != null)
                    property.Value.Factory = this.AttachAssistant(t);
            }
        }
    }
}
