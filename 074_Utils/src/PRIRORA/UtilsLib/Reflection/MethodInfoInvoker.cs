/*
 * Packages a target object, a MethodInfo and up to three arguments into pooled objects that can be
 * invoked later through the MethodInfoInvoker base. Each concrete class keeps its own static
 * MemoryPool. The static Get takes an instance from that pool and fills its fields, InvokeMethod
 * calls MethodInfo.Invoke, and Free hands the object back. Reset clears every reference the
 * invoker holds, and ToString describes the invoker by type names and method signature, never by
 * argument values.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using PRIRORA.UtilsLib.MemoryPool;

namespace PRIRORA.UtilsLib.Reflection
{
    /// <summary>
    /// Base for the pooled invokers; each subclass supplies its arguments, its Reset and the pool
    /// that Free returns it to.
    /// </summary>
    public abstract class MethodInfoInvoker : IMemoryPoolable
    {
        /// <summary>
        /// Set by the subclasses' Get and Reset methods; public reads let callers see which object
        /// a pending call targets.
        /// </summary>
        public object ObjectInstance { get; protected set; }
        protected MethodInfo MethodInfo { get; set; }

        #region IMemoryPoolable implementation

        /// <summary>
        /// Runs the stored method on ObjectInstance; an exception thrown by the target arrives
        /// wrapped in TargetInvocationException, as MethodInfo.Invoke reports it.
        /// </summary>
        public abstract void InvokeMethod();

        /// <summary>
        /// Drops the held references so that a pooled invoker does not keep the target or its
        /// arguments reachable.
        /// </summary>
        public abstract void Reset();

        /// <summary>
        /// Returns a MethodInfoInvoker to it's memory pool.
        /// </summary>
        public abstract void Free();

        #endregion
    }

    /// <summary>
    /// Container class for storing and invoking (parameterless) methodInfo.
    /// </summary>
    public class ParameterlessMethodInvoker : MethodInfoInvoker
    {
        #region Construction

        public ParameterlessMethodInvoker() { }

        #endregion
        
        #region Object Pooling / Creation
        /// <summary>
        /// One pool per concrete class, so invokers of different arities never share storage.
        /// </summary>
        private static readonly MemoryPool.MemoryPool<ParameterlessMethodInvoker> s_memoryPool = new MemoryPool.MemoryPool<ParameterlessMethodInvoker>(false);
        /// <summary>
        /// Both arguments must be non-null; the returned object comes from the pool, so it may be
        /// one that was freed earlier.
        /// </summary>
        public static ParameterlessMethodInvoker Get(object objectInstance, MethodInfo methodInfo)
        {
            if (objectInstance == null) throw new ArgumentNullException("objectInstance", "An object instance is required.");
            if (methodInfo == null) throw new ArgumentNullException("methodInfo", "An MethodInfo is required.");

            var invoker = s_memoryPool.Get();
            invoker.ObjectInstance = objectInstance;
            invoker.MethodInfo = methodInfo;
            return invoker;
        }

        public override void InvokeMethod()
        {
            // A null argument list suits only a method with no parameters; a method with
            // parameters makes Invoke throw TargetParameterCountException.
            MethodInfo.Invoke(ObjectInstance, null);
        }

        public override void Reset()
        {
            ObjectInstance = null;
            MethodInfo = null;
        }

        /// <summary>
        /// Returns a ParameterlessMethodInvoker to it's memory pool.
        /// </summary>
        public override void Free()
        {
            // After Free the caller must drop its reference, since a later Get can hand the same
            // object out with other contents.
            s_memoryPool.Free(this);
        }

        #endregion

        /// <summary>
        /// Example output: [ParameterlessMethodInvoker,App.Widget,Void Refresh()].
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder(256)
                .Append("[")
                .Append("ParameterlessMethodInvoker").Append(",")
                .Append(ObjectInstance == null ? "null" : ObjectInstance.GetType().ToString()).Append(",")
                .Append(MethodInfo == null ? "null" : MethodInfo.GetMethodSignature())
                .Append("]").ToString();
        }
    }

    /// <summary>
    /// Container class for storing and invoking methodInfo.
    /// </summary>
    public abstract class ParameterisedMethodInvoker : MethodInfoInvoker
    {
        protected ParameterisedMethodInvoker() {}

        /// <summary>
        /// Created once per instance and reused across pool cycles; Reset clears its slots when the
        /// invoker goes back to the pool.
        /// </summary>
        protected object[] ArgumentArray { get; set; }

        /// <summary>
        /// The same ArgumentArray is passed on every call, so any ref or out values the method
        /// writes back stay in its slots until Reset clears them.
        /// </summary>
        public override void InvokeMethod()
        {
            MethodInfo.Invoke(ObjectInstance, ArgumentArray);
        }
    }

    /// <summary>
    /// Container class for storing and invoking methodInfo.
    /// </summary>
    public class OneParameterMethodInvoker : ParameterisedMethodInvoker
    {
        #region Construction

        public OneParameterMethodInvoker()
        {
            // The length must equal the method's parameter count, one here, or Invoke throws
            // TargetParameterCountException.
            ArgumentArray = new object[1];
        }

        #endregion

        #region Object Pooling / Creation
        private static readonly MemoryPool.MemoryPool<OneParameterMethodInvoker> s_memoryPool = new MemoryPool.MemoryPool<OneParameterMethodInvoker>(false);
        /// <summary>
        /// A null argument is accepted and passed to the method as null.
        /// </summary>
        public static OneParameterMethodInvoker Get(object objectInstance, MethodInfo methodInfo, object argument)
        {
            if (objectInstance == null) throw new ArgumentNullException("objectInstance", "An object instance is required.");
            if (methodInfo == null) throw new ArgumentNullException("methodInfo", "An MethodInfo is required.");

            // Debug.Assert runs only in builds that define DEBUG, so a release build meets a wrong
            // parameter count only when InvokeMethod runs.
            Debug.Assert(methodInfo.GetParameters().Length == 1);

            var invoker = s_memoryPool.Get();
            invoker.ObjectInstance = objectInstance;
            invoker.MethodInfo = methodInfo;
            invoker.ArgumentArray[0] = argument;
            return invoker;
        }

        /// <summary>
        /// Clears the argument slot as well; otherwise the pool would keep the last argument alive.
        /// </summary>
        public override void Reset()
        {
            ObjectInstance = null;
            MethodInfo = null;
            ArgumentArray[0] = null;
        }

        /// <summary>
        /// Returns a OneParameterMethodInvoker to it's memory pool.
        /// </summary>
        public override void Free()
        {
            s_memoryPool.Free(this);
        }

        #endregion

        /// <summary>
        /// Arguments appear by runtime type only, e.g. [OneParameterMethodInvoker,App.Widget,Void
        /// SetLevel(Int32 level),System.Int32].
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder(256)
                .Append("[")
                .Append("OneParameterMethodInvoker").Append(",")
                .Append(ObjectInstance == null ? "null" : ObjectInstance.GetType().ToString()).Append(",")
                .Append(MethodInfo == null ? "null" : MethodInfo.GetMethodSignature()).Append(",")
                .Append(ArgumentArray[0] == null ? "null" : ArgumentArray[0].GetType().ToString())
                .Append("]").ToString();
        }
    }

    /// <summary>
    /// Container class for storing and invoking methodInfo.
    /// </summary>
    public class TwoParameterMethodInvoker : ParameterisedMethodInvoker
    {
        #region Construction

        public TwoParameterMethodInvoker()
        {
            ArgumentArray = new object[2];
        }

        #endregion

        #region Object Pooling / Creation
        private static readonly MemoryPool.MemoryPool<TwoParameterMethodInvoker> s_memoryPool = new MemoryPool.MemoryPool<TwoParameterMethodInvoker>(false);
        public static TwoParameterMethodInvoker Get(object objectInstance, MethodInfo methodInfo, object argumentOne, object argumentTwo)
        {
            if (objectInstance == null) throw new ArgumentNullException("objectInstance", "An object instance is required.");
            if (methodInfo == null) throw new ArgumentNullException("methodInfo", "An MethodInfo is required.");

            Debug.Assert(methodInfo.GetParameters().Length == 2);

            var invoker = s_memoryPool.Get();
            invoker.ObjectInstance = objectInstance;
            invoker.MethodInfo = methodInfo;
            // Arguments fill the slots in the method's parameter order.
            invoker.ArgumentArray[0] = argumentOne;
            invoker.ArgumentArray[1] = argumentTwo;
            return invoker;
        }

        public override void Reset()
        {
            ObjectInstance = null;
            MethodInfo = null;
            ArgumentArray[0] = null;
            ArgumentArray[1] = null;
        }

        /// <summary>
        /// Returns a TwoParameterMethodInvoker to it's memory pool.
        /// </summary>
        public override void Free()
        {
            s_memoryPool.Free(this);
        }

        #endregion

        public override string ToString()
        {
            return new StringBuilder(256)
                .Append("[")
                .Append("TwoParameterMethodInvoker").Append(",")
                .Append(ObjectInstance == null ? "null" : ObjectInstance.GetType().ToString()).Append(",")
                .Append(MethodInfo == null ? "null" : MethodInfo.GetMethodSignature()).Append(",")
                .Append(ArgumentArray[0] == null ? "null" : ArgumentArray[0].GetType().ToString()).Append(",")
                .Append(ArgumentArray[1] == null ? "null" : ArgumentArray[1].GetType().ToString())
                .Append("]").ToString();
        }
    }

    /// <summary>
    /// Container class for storing and invoking methodInfo.
    /// </summary>
    public class ThreeParameterMethodInvoker : ParameterisedMethodInvoker
    {
        #region Construction

        public ThreeParameterMethodInvoker()
        {
            ArgumentArray = new object[3];
        }

        #endregion

        #region Object Pooling / Creation
        private static readonly MemoryPool.MemoryPool<ThreeParameterMethodInvoker> s_memoryPool = new MemoryPool.MemoryPool<ThreeParameterMethodInvoker>(false);
        /// <summary>
        /// Same contract as the one- and two-argument Get: the instance and the method are
        /// required, and the arguments may be null.
        /// </summary>
        public static ThreeParameterMethodInvoker Get(object objectInstance, MethodInfo methodInfo, object argumentOne, object argumentTwo, object argumentThree)
        {
            if (objectInstance == null) throw new ArgumentNullException("objectInstance", "An object instance is required.");
            if (methodInfo == null) throw new ArgumentNullException("methodInfo", "An MethodInfo is required.");

            Debug.Assert(methodInfo.GetParameters().Length == 3);

            var invoker = s_memoryPool.Get();
            invoker.ObjectInstance = objectInstance;
            invoker.MethodInfo = methodInfo;
            invoker.ArgumentArray[0] = argumentOne;
            invoker.ArgumentArray[1] = argumentTwo;
            invoker.ArgumentArray[2] = argumentThree;
            return invoker;
        }

        public override void Reset()
        {
            ObjectInstance = null;
            MethodInfo = null;
            ArgumentArray[0] = null;
            ArgumentArray[1] = null;
            ArgumentArray[2] = null;
        }

        /// <summary>
        /// Returns a ThreeParameterMethodInvoker to it's memory pool.
        /// </summary>
        public override void Free()
        {
            s_memoryPool.Free(this);
        }

        #endregion

        public override string ToString()
        {
            return new StringBuilder(256)
                .Append("[")
                .Append("ThreeParameterMethodInvoker").Append(",")
                .Append(ObjectInstance == null ? "null" : ObjectInstance.GetType().ToString()).Append(",")
                .Append(MethodInfo == null ? "null" : MethodInfo.GetMethodSignature()).Append(",")
                .Append(ArgumentArray[0] == null ? "null" : ArgumentArray[0].GetType().ToString()).Append(",")
                .Append(ArgumentArray[1] == null ? "null" : ArgumentArray[1].GetType().ToString()).Append(",")
                .Append(ArgumentArray[2] == null ? "null" : ArgumentArray[2].GetType().ToString())
                .Append("]").ToString();
        }
    }

    internal static class MethodInfoExtensions
    {
        /// <summary>
        /// Uses short type names: void Apply(int amount, string label) gives "Void Apply(Int32
        /// amount, String label)", and generic types show as names such as List`1.
        /// </summary>
        public static string GetMethodSignature(this MethodInfo methodInfo)
        {
            var parameterTypes = methodInfo.GetParameters().Select(parameterInfo => parameterInfo.ParameterType.Name + " " + parameterInfo.Name);
            return methodInfo.ReturnType.Name + " " + methodInfo.Name + "(" + string.Join(", ", parameterTypes) + ")";
        }
    }
}
