using System;

using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("RemotingFramework.Test")]
[assembly: InternalsVisibleTo("RemotingFramework.Benchmark")]
namespace PRIRORA.RemotingFramework
{
    /// <summary>
    /// Just here to silence a SA warning
    /// </summary>
    internal class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyInfoAttribute" /> class.
        /// Just here to silence a SA warning
        /// </summary>
        /// <param name="str">The string.</param>
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
