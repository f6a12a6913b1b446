using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.ConfigProvider;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Queue of transformations applied to the output of a <seealso cref="CmdInterp.ConfigProvider.XmlFileCollection{T0}"/>.
    /// </summary>
    /// <typeparam name="T0"></typeparam>
    public class ProjectEventArgs<T0> : IDisposable
    {
        //
        // Public interface
        //

        /// <summary>
        /// Returns the number of transformations that have been added so far.
        /// </summary>
        public uint ChangeMemory => (uint)transformations.Count;

        /// <summary>
        /// Adds the specified transformation to a queue of transformations that will be applied to the final result.
        /// </summary>
        /// <param name="transformation">The transformation to be added.</param>
        public void AttachNetwork(DeploymentSerializer transformation)
        {
            // Transformations run in the order they were added, each one taking the previous one's
            // output.
            transformations.Add(transformation);
        }

        /// <summary>
        /// Passes null to the source when the queue is empty so it can skip transformation
        /// entirely.
        /// </summary>
        public T0[] OrderPackage()
        {
            if (transformations.Count > 0)
            {
                return source(ApplyTransformations);
            }
            else
            {
                return source(null);
            }
        }

        //
        // Private implementation
        //

        private XmlFileCollection<T0> source;

        private readonly List<DeploymentSerializer> transformations = new List<DeploymentSerializer>();

        /// <summary>
        /// Returns the final output of the transformation.
        /// </summary>
        /// <param name="input">Enumerator over the original sequence of tokens.</param>
        /// <returns>Enumerator over a sequence of tokens which is the final result of running the transformation queue over the original token sequence.</returns>
        private IEnumerable<T0> ApplyTransformations(IEnumerable<T0> input) =>
            transformations
                .Aggregate(input, (current, x) => x(current));

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="source"><seealso cref="CmdInterp.ConfigProvider.XmlFileCollection{T0}"/> to use as source of transformed tokens.</param>
        public ProjectEventArgs(XmlFileCollection<T0> source)
        {
            this.source = source;
        }

        /// <summary>
        /// The delegate type that <seealso cref="ProjectEventArgs{T0}"/> transformations must implement.
        /// </summary>
        /// <param name="input">A sequence of tokens.</param>
        /// <returns>The transformed output.</returns>
        public delegate IEnumerable<T0> DeploymentSerializer(IEnumerable<T0> input);

        public void Dispose()
        {
            ListBuilder(true);
        }

        protected virtual void ListBuilder(bool disposing)
        {
            // Only the managed state is cleared, and after disposal the source is null, so
            // OrderPackage throws.
            if (disposing)
            {
                transformations.Clear();
                source = null;
            }
        }
    }
}
