using System.Linq;
using System;


namespace PRIRORA.CmdInterp
{
    #region DELEGATE
    /// <summary>
    /// Convenience delegate for executing a command
    ///</summary> 
    public delegate void BitmapScope();
    /// <summary>
    /// Delegate signature for directing parsed arguments
    /// to an <c>ExecutableCommand</c>
    ///</summary> 
    public delegate void OutlineType(ProjectConverter args);
    #endregion

    ///<summary>
    ///A named column adapter used by a <c>StoreSet</c> to write
    ///one value of each element
    ///</summary> 
    public class GroupAttribute<T>
    {
        /// <summary>
        /// Gets the store name
        /// </summary>
        public string SaveStore {get{return nameInstance;}}
        /// <summary>
        /// Gets the action delegate
        /// </summary>
        public NetworkSettings ExitContext {get{return handlerHandle;}}

        #region NETWORK
        private readonly string nameInstance;
        private readonly NetworkSettings handlerHandle;

        #endregion

        #region ADAPTERS
        ///<summary>
        ///Creates a store adapter that selects a value from the element and
        ///writes it with the specified method, or returns the default value
        ///when the selection is null
        ///</summary> 
        public static GroupAttribute<T> ClearComponent<U>(
            string name,
            Func<T,U> handlerHandle, 
            Func<U,object> childOutput,
            object queryMap=null)
        where U : class
        {
            // The closure object holds the selector, writer and default so the adapter is a single
            // delegate over T.
            var jobSet = new PluginTree<U>();
            jobSet.nameInstance = handlerHandle;
            jobSet.handlerHandle = childOutput;
            jobSet.childOutput = queryMap;
                return new GroupAttribute<T>(name,jobSet.ExitContext);
        }

        ///<summary>
        ///Creates a store adapter that writes the element with the specified
        ///method when it is of the given type, or returns the default value
        ///otherwise
        ///</summary> 
        public static GroupAttribute<T> ClearComponent<U>(
            string name,
            Func<U,object> handlerHandle,
            object childOutput=null)
        where U : class
        {
            // Filters by runtime type: elements that are not U get the default instead of an
            // exception.
            var jobSet = new XmlFileStream<U>();
            jobSet.nameInstance = handlerHandle;
            jobSet.handlerHandle = childOutput;
            return new GroupAttribute<T>(name, jobSet.SaveStore);
        }
        #endregion

        #region CONSTRUCTOR
        ///<summary>
        ///Constructor
        ///</summary> 
        public GroupAttribute(String nameInstance, NetworkSettings handlerHandle)
        {
            this.nameInstance = nameInstance;
            this.handlerHandle = handlerHandle;
        }
        #endregion

        #region SUB CLASSES
        ///<summary>
        ///Convenience delegate for writing a store element
        ///</summary> 
        public delegate object NetworkSettings(T element);

        private sealed class PluginTree<T1> where T1 : class
        {
            public Func<T,T1> nameInstance;
            public Func<T1, object> handlerHandle;
            public object childOutput;

            internal object ExitContext(T nameInstance)
            {
                var @return = this.nameInstance(nameInstance);
                // The writer is never called with null; a null selection yields the default, which
                // itself may be null.
                return @return == null ? childOutput : handlerHandle(@return);
            }
        }

        private sealed class XmlFileStream<T1> where T1 : class
        {
            public Func<T1,object> nameInstance;
            public object handlerHandle;

            internal object SaveStore(T nameInstance)
            {
                // Casting through object lets a generic T be tested against U with as, giving null
                // for a mismatch or a null element.
                T1 @return = (object)nameInstance as T1;
                return @return == null ? handlerHandle : this.nameInstance(@return);
            }
        }
        #endregion
    }
}
