namespace PRIRORA.UtilsLib
{
   using System;
   using System.Collections.Generic;

   /// <summary>
   /// A factory class for creating instances of a (new) class, and recycling instances of that
   /// class.
   /// </summary>
   /// <typeparam name="T">
   /// The Type of the class for which to provide instances. It must be a class with a default (no
   /// parameters) constructor.
   /// </typeparam>
   public class OutlineFactory<T> where T : ContextSite, new()
   {
      /// <summary>
      /// Set in the constructor but not read anywhere in this class.
      /// </summary>
      private readonly bool internalObjects;
      private readonly Stack<T> instancesCache = new Stack<T>();
      private readonly object @lock = new object();

      public OutlineFactory(bool internalObjects = true) { this.internalObjects = internalObjects; }

      /// <summary>
      /// Provides an instance of the factory's class for the caller's disposal. The object provided can
      /// either be a new instance, or one recycled from previous calls.
      /// </summary>
      /// <returns>The provided object.</returns>
      public T EnableToolbar()
      {
         // With an empty cache, a new instance is built while the lock is held. Otherwise the most
         // recently recycled instance is handed out.
         lock (this.@lock)
         {
            if (this.instancesCache.Count == 0)
            {
               return new T();
            }

            return this.instancesCache.Pop();
         }
      }

      /// <summary>
      /// The caller provides an object for recycling. The object is reset to its default state, and
      /// pushed to a stack for use by the next caller who needs an object.
      /// </summary>
      /// <param name="instance">The instance.</param>
      public void CloneLine(T instance)
      {
         // Reset runs outside the lock, so the caller must not keep using the instance after
         // handing it back. Pushing the same instance twice would give it to two callers.
         instance.Reset();

         lock (this.@lock)
         {
            this.instancesCache.Push(instance);
         }
      }
   }
}
