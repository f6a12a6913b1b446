using AssignerGroups;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    ///<summary>
    /// Provides context information for building
    /// control strips of peak meters.
    ///</summary>
    public class BuilderContext
    {
        /// <summary>
        /// Preferred regularity for the control strip.
        /// </summary>
        private AssignerRegularity regularity;
        /// <summary>
        /// Function for the control strip.
        /// </summary>
        private ServerQueue function;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="regularity">The regularity.</param>
        /// <param name="function">The function.</param>
        public BuilderContext(AssignerRegularity regularity, ServerQueue function)
        {
            // Both values are set only here, because the setters are private, so the context
            // cannot change after it is built.
            this.RegularityOut = regularity;
            this.Function = function;
        }

        /// <summary>
        /// Gets or sets the preferred regularity.
        /// </summary>
        public AssignerRegularity RegularityOut
        {
            get { return this.regularity; }
            private set { this.regularity = value; }
        }

        /// <summary>
        /// Gets or sets the function.
        /// </summary>
        public ServerQueue Function
        {
            get { return this.function; }
            private set { this.function = value; }
        }
    }
}
