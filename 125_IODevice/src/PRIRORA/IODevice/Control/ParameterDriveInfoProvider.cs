/*
 * Builds a ParameterDriveInfo for each member of an enum by reading the attributes on that
 * member's field. A FactoryAttribute selects a factory registered with ParameterFactoryRepository,
 * and every other attribute becomes a behaviour. Results are cached per field under a lock, and
 * once the map is built the repository may swap factories by member name through a lookup
 * registered for that enum type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice.Control
{
    /// <summary>
    /// A simple convertor model with the ability to resolve e.g.Dut vectors into <c>ParameterFactory</c> extensions.
    /// </summary>
    internal sealed class ParameterDriveInfoProvider
    {
        /// <summary>
        /// Construct dictionary of parameters with their attendant data
        /// </summary>
        /// <typeparam name="TEnum">enumeration whose members describe the parameters</typeparam>
        /// <returns><c>Dictionary</c> of <c>ParameterDriveInfo</c> instances</returns>
        public Dictionary<TEnum, ParameterDriveInfo> GetDriveInfos<TEnum>()
            where TEnum : struct
        {
            var members = typeof(TEnum);

            // Pairing by Zip relies on GetNames and GetValues listing members in the same order;
            // e.g. for an enum of A=0, B=1 the names A,B pair with the values A,B. Members sharing
            // one value would yield a repeated key, and ToDictionary throws ArgumentException on
            // that.
            var parameterAdvances = Enum.GetNames(members)
                                        .Select(members.GetField)
                                        .Select(GetDriveInfo)
                                        .Zip(Enum.GetValues(members).Cast<TEnum>(),
                                             (driveInfo, keyValue) => new
                                                {
                                                    Key=keyValue, Value=driveInfo
                                                });


            // The factory remapping runs on the finished dictionary, so it sees every member at
            // once.
            var x = parameterAdvances.ToDictionary(e => e.Key, e => e.Value);

            // re-map parameters with possible extensions
            ParameterFactoryRepository.Instance.ResolveFactories(x);

            return x;
        }

        private ParameterDriveInfo GetDriveInfo(System.Reflection.FieldInfo fieldInfo)
        {
            // The lock covers both the check and the store, so concurrent calls cannot interleave
            // between them.
            lock (driveInfoCache)
            {
                if (driveInfoCache.ContainsKey(fieldInfo))
                {
                    return driveInfoCache[fieldInfo];
                }

                var result = CreateDriveInfo(fieldInfo);
                driveInfoCache[fieldInfo] = result;
                return result;
            }
        }

        private ParameterDriveInfo CreateDriveInfo(System.Reflection.FieldInfo fieldInfo)
        {
            ParameterFactory factory = null;
            
            // Only the first FactoryAttribute is used; with none, or with a factory type never
            // registered, Factory stays null.
            var factoryAttribs = fieldInfo.GetCustomAttributes(typeof(FactoryAttribute), false);
            if (factoryAttribs.Length > 0)
            {
                var factoryAttrib = (FactoryAttribute)factoryAttribs[0];
                factory = ParameterFactoryRepository.Instance.GetFactory(factoryAttrib.FactoryType);
            }

            // The remaining attributes, such as ReadOnly, Colour or Snapshotted, are later
            // interpreted by ParameterFactory when the parameter is created.
            var behaviours = fieldInfo.GetCustomAttributes(false).Except(factoryAttribs).ToArray();
            return new ParameterDriveInfo
            {
                Factory = factory,
                Behaviours = behaviours
            };
        }

        private readonly Dictionary<System.Reflection.FieldInfo, ParameterDriveInfo> driveInfoCache
                        = new Dictionary<System.Reflection.FieldInfo, ParameterDriveInfo>();
    }
}
