using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Pairs a regularity with a function; both are set only in the constructor.
    /// </summary>
    public class EditorContext
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="EditorContext" /> class.
        /// </summary>
        /// <param name="regular">The regular.</param>
        /// <param name="function">The function.</param>
        public EditorContext(AssignerRegularity regular, DeploymentAttribute function)
        {
            RegularityOut = regular;
            Function = function;
        }
        #endregion

        /// <summary>
        /// Gets the regular.
        /// </summary>
        /// <value>The regular.</value>
        public AssignerRegularity RegularityOut { get; private set; }

        /// <summary>
        /// Gets the function.
        /// </summary>
        /// <value>The function.</value>
        public DeploymentAttribute Function { get; private set; }
    }
}
