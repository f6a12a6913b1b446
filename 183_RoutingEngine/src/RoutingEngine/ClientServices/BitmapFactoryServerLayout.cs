using PRIRORA.NetworkTypes;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    ///     A factory that can create a domain from a subject and that
    ///     provides the conditions under which the factory is applicable.
    /// </summary>
    /// <remarks>
    ///     Factories should only be registered to subjects where they
    ///     intuitively can meet the implicit contracts of the mappings
    ///     to domains of other subjects.
    /// </remarks>
    public interface BitmapFactoryServerLayout
    {
        /// <summary>
        ///     Registers conditions under which this factory is
        ///     applicable for a subject handler domain.
        /// </summary>
        /// <param name="register">
        ///     A factory register.
        /// </param>
        void PrintStub(BitmapQueueServerLayout<AssignerRegularity> register);

        /// <summary>
        ///     Registers conditions under which this factory is
        ///     applicable for a message handler domain.
        /// </summary>
        /// <param name="register">
        ///     A factory register.
        /// </param>
        void DisconnectAspect(BitmapQueueServerLayout<AssignerRegularity> register);
    }
}
