/*
 * For an enum type T, finds each enum field's DatabaseConverter attribute and other attributes,
 * and maps each enum value to them. A DatabaseConverter's FactoryType is handed to
 * formSite.AttachAssistant to get the PathContext factory. Every other attribute is kept as a
 * behaviour. Results are cached per FieldInfo under a lock, and the class is exported as a shared
 * part, so each field is reflected on once and all callers see the same ClassificationBehaviours
 * instance.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using System.Reflection;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ClassificationScope
    {
        private readonly PluginDesigner formSite;
        private readonly Dictionary<FieldInfo, ClassificationBehaviours> factories = new Dictionary<FieldInfo, ClassificationBehaviours>();

        [ImportingConstructor]
        public ClassificationScope([Import] PluginDesigner _formSite)
        {
            formSite = _formSite;
        }

        public Dictionary<T, ClassificationBehaviours> Behaviours<T>() where T : struct
        {
            var enumType = typeof(T);
            // GetEnumNames and GetValues list members in the same order, so Zip pairs each field
            // with its own value; an enum with two names for one value gives a duplicate key, and
            // ToDictionary throws.
            var result = enumType.GetEnumNames().Select(enumType.GetField)
                .Select(fieldInfo => GetFactory(fieldInfo))
                .Zip(Enum.GetValues(enumType).Cast<T>(), (factory, id) => new { id, factory })
                .ToDictionary(item => item.id, item => item.factory);
            formSite.DisconnectServer<T>(result);
            return result;
        }

        private ClassificationBehaviours GetFactory(FieldInfo f)
        {
            // The lock guards the cache, since the shared instance can be called from several
            // threads.
            lock (factories)
            {
                if (factories.ContainsKey(f))
                    return factories[f];
                var factory = GetFactoryNoCache(f);
                factories[f] = factory;
                return factory;
            }
        }

        private ClassificationBehaviours GetFactoryNoCache(FieldInfo f)
        {
            PathContext factory = null;
            var classificationFactoryAttributes = f.GetCustomAttributes(
                typeof (DatabaseConverter), false);
            if (classificationFactoryAttributes.Length > 0)
            {
                // Only the first DatabaseConverter is used when a field carries several.
                var classificationFactoryAttribute = (DatabaseConverter) classificationFactoryAttributes[0];
                factory = formSite.AttachAssistant(classificationFactoryAttribute.FactoryType);
            }
            // Except removes the converter attributes found above and also yields each remaining
            // attribute only once.
            var attrs = f.GetCustomAttributes(false)
                .Except(classificationFactoryAttributes).ToArray();
            return new ClassificationBehaviours
            {
                Factory = factory,
                Behaviours = attrs,
            };
        }
    }
}
