/*
 * Caches MethodInfo lookups by type and method name in one static dictionary, under a single lock,
 * so concurrent callers run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PRIRORA.UtilsLib.Reflection
{
    public static class MethodInfoCache
    {
        public const BindingFlags DefaultBindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_methodInfoDictionariesByType = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        public static MethodInfo GetMethodInfo(Type type, string methodName, BindingFlags bindingFlags = DefaultBindingFlags)
        {
            lock (s_methodInfoDictionariesByType)
            {
                Dictionary<string, MethodInfo> methodInfoByMethodName;
                if (!s_methodInfoDictionariesByType.TryGetValue(type, out methodInfoByMethodName))
                {
                    methodInfoByMethodName = new Dictionary<string, MethodInfo>();
                    s_methodInfoDictionariesByType.Add(type, methodInfoByMethodName);
                }

                MethodInfo methodInfo;
                // The inner key is the name alone, so once a name is cached, its MethodInfo is
                // returned whatever bindingFlags later calls pass.
                if (!methodInfoByMethodName.TryGetValue(methodName, out methodInfo))
                {
                    // GetMethod throws AmbiguousMatchException when the name is overloaded within
                    // the flags.
                    methodInfo = type.GetMethod(methodName, bindingFlags);
                    // Null results are not stored, so each lookup of a missing name reflects again
                    // and returns null.
                    if (methodInfo != null)
                    {
                        methodInfoByMethodName.Add(methodName, methodInfo);
                    }
                }

                return methodInfo;
            }
        }
    }
}
