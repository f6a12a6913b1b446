using System.Reflection;

namespace PRIRORA.UtilsLib.Reflection
{
    /// <summary>
    /// Pooled invokers for an object's own methods, found by name through the method info cache.
    /// </summary>
    public static class MethodInfoInvokerExtensions
    {
        /// <summary>
        /// An invoker that calls the named one-parameter method on the object with the argument;
        /// the caller frees it after use.
        /// </summary>
        public static MethodInfoInvoker GetMethodInvoker(this object objectInstance, string methodName, object argument, BindingFlags bindingFlags = MethodInfoCache.DefaultBindingFlags)
        {
            return OneParameterMethodInvoker.Get(objectInstance, MethodInfoCache.GetMethodInfo(objectInstance.GetType(), methodName, bindingFlags), argument);
        }
    }
}
