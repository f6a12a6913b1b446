using System;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// One lazily created, process-wide instance of <typeparamref name="T"/>. The instance is made on
    /// the first read of <see cref="Instance"/>, through the type's parameterless constructor, which
    /// may be non-public; creation is thread-safe.
    /// </summary>
    public class Singleton<T> where T : class
    {
        private static readonly Lazy<T> instance =
            new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));

        public static T Instance
        {
            get { return instance.Value; }
        }
    }
}
