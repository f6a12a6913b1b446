namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.CmdInterp.BuilderStream;

    /// <summary>
    /// Represents an input stream that can be formed by concatenating other
    /// streams. Than turns it back into an array.
    /// </summary>
    /// <typeparam name="T">Type of that array.</typeparam>
    public class FileDictionary<T> : IDisposable
    {
        /// <summary>
        /// Factory to make the initial, unconditioned stream.
        /// </summary>
        private ConnectionQueue<T> inputStreamFactory;

        /// <summary>
        /// Transform to be applied to streams.
        /// </summary>
        /// <param name="input">enumerator</param>
        /// <returns>wrapped enumerator</returns>
        public delegate IEnumerable<T> EditorQueue(IEnumerable<T> input);

        /// <summary>
        /// Transforms to be applied to streams.
        /// </summary>
        private readonly List<EditorQueue> transforms = new List<EditorQueue>();

        /// <summary>
        /// Constructor needs the initial input stream factory.
        /// </summary>
        /// <param name="inputStreamFactory">Factory to make the initial,
        /// unconditioned enumerator. Instance of <see cref="ConnectionQueue{T}"/></param>
        public FileDictionary(ConnectionQueue<T> inputStreamFactory)
        {
            this.inputStreamFactory = inputStreamFactory;
        }

        /// <summary>
        /// Gets the number of transforms to be applied.
        /// </summary>
        public uint TransformCount
        {
            // List.Count is never negative, so the cast to uint cannot wrap.
            get { return (uint)this.transforms.Count; }
        }

        /// <summary>
        /// Adds a function to the end of the transform list.
        /// </summary>
        /// <param name="transform"></param>
        public void AddTransform(EditorQueue transform)
        {
            this.transforms.Add(transform);
        }

        /// <summary>
        /// Extract the answer.
        /// </summary>
        /// <returns>the answer</returns>
        public T[] Materialize()
        {
            // With no transforms the factory gets null instead of a pass-through function.
            if (this.transforms.Count <= 0)
            {
                return this.inputStreamFactory(null);
            }

            // The factory is handed the whole chain as one function and produces the array from
            // its result.
            return this.inputStreamFactory(this.DoMaterialize);
        }

        /// <summary>
        /// See <see cref="IDisposable"/>.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// See <see cref="IDisposable"/>.
        /// </summary>
        /// <param name="disposing">See <see cref="IDisposable"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After disposal the factory is null, so a later Materialize throws
                // NullReferenceException.
                this.transforms.Clear();
                this.inputStreamFactory = null;
            }
        }

        /// <summary>
        /// Internal hedge-hopper function to convert all transformations into one
        /// enumerator.
        /// </summary>
        /// <param name="input">Function to materialize into an enumerator
        /// for the next stage.</param>
        /// <returns>new enumerator</returns>
        private IEnumerable<T> DoMaterialize(IEnumerable<T> input)
        {
            // Transforms run in the order they were added: with [A, B] the result is B(A(input)).
            return this.transforms.Aggregate(input, (current, myFn) => myFn(current));
        }
    }
}
