using System.Text;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    ///     IPerformsInit can be used to create a SystemStartSequencer-like step.
    /// </summary>
    public interface IPerformsInit
    {
        /// <summary>
        ///     Return the name of the sequencer.
        /// </summary>
        string Name { get; }

        /// <summary>
        ///     Method to perform initialisation.
        /// </summary>
        /// <param name="parameters">User parameters.</param>
        void PerformInit(InitParameters parameters);

        /// <summary>
        ///     Method to print a string representation of this object.
        /// </summary>
        /// <param name="stringBuilder">Returned string.</param>
        /// <param name="prefix">Prefix to use.</param>
        void Print(StringBuilder stringBuilder, string prefix = "");
    }
}
