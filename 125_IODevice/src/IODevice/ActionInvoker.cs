/*
 * Turns an enum type into a dictionary from each enum value to a ResourceResolver built from the
 * attributes on that value's field. ReduceSelection reads the enum's names and values, gets or
 * builds one resolver per field through the locked fieldCache, pairs each resolver with its value
 * and keys the pairs by value. An AddinDesigner attribute on a field supplies the Factory through
 * ConfigService.UncheckAction, and the field's other attributes become behaviours. As a shared
 * part, one instance and one cache serve a whole container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;

namespace PRIRORA.IODevice {

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ActionInvoker {
        readonly ConfigService factoryProvider;
        /// <summary>
        /// Keyed by field, so a field's attributes are read only on its first request and the same
        /// resolver is returned after that.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<FieldInfo, ResourceResolver> fieldCache =
          new System.Collections.Generic.Dictionary<FieldInfo, ResourceResolver>();

        [ImportingConstructor]
        public ActionInvoker([Import] ConfigService factoryProvider) {
            this.factoryProvider = factoryProvider;
        }

        public System.Collections.Generic.Dictionary<TEnum, ResourceResolver>
          ReduceSelection<TEnum>() where TEnum : struct {
            Type enumType = typeof(TEnum);
            // GetNames and GetValues list an enum in the same order, so Zip pairs each field's
            // resolver with that field's own value. If two names share one value, ToDictionary
            // throws on the repeated key.
            var result = System.Linq.Enumerable.Zip(
                from name in System.Enum.GetNames(enumType)
                let field = enumType.GetField(name)
                select GetFieldInfo(field),
                from value in System.Enum.GetValues(enumType).Cast<TEnum>()
                select value,
                MakePair).ToDictionary(GetValue, GetBehaviour);
            factoryProvider.ExitXmlFile(result);
            return result;
        }

        ResourceResolver GetFieldInfo(FieldInfo field) {
            // The lock covers both the lookup and the build, so concurrent callers cannot each
            // create a resolver for the same field.
            lock (fieldCache) {
                if (fieldCache.ContainsKey(field))
                    return fieldCache[field];
                var info = CreateFieldInfo(field);
                fieldCache[field] = info;
                return info;
            }
        }

        ResourceResolver CreateFieldInfo(FieldInfo field) {
            TeltanexDictionary factory = null;
            object[] factoryAttr = field.GetCustomAttributes(
              typeof(AddinDesigner), false);
            if (factoryAttr.Length > 0) {
                var designerAttribute = (AddinDesigner)factoryAttr[0];
                factory = factoryProvider.UncheckAction(designerAttribute.FactoryType);
            }

            // Every attribute except AddinDesigner becomes a behaviour; a field without
            // AddinDesigner keeps a null Factory.
            var behaviours = field.GetCustomAttributes(false).Except(
              factoryAttr).ToArray();

            var info = new ResourceResolver {
                Factory = factory, Behaviours = behaviours
            };
            return info;
        }

        static NodeProvider<ResourceResolver, TEnum> MakePair<TEnum>(
          ResourceResolver info, TEnum value) where TEnum : struct {
            return new NodeProvider<ResourceResolver, TEnum>(info, value);
        }

        static TEnum GetValue<TEnum>(NodeProvider<ResourceResolver,
            TEnum> pair) where TEnum : struct {
            return pair.value;
        }

        static ResourceResolver GetBehaviour<TEnum>(NodeProvider<ResourceResolver,
            TEnum> pair) where TEnum : struct {
            return pair.behaviour;
        }
    }
}
