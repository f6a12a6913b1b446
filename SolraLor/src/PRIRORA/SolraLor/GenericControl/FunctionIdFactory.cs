using PRIRORA.NetworkTypes;

namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// Builds the function ids of one range of parameters (e.g. one device slot, or one channel
    /// number of it): the parameter's name with the range's regularity, regular and index.
    /// </summary>
    public sealed class FunctionIdFactory
    {
        private readonly AssignerRegularity m_regularity;
        private readonly int m_regular;
        private readonly int m_index;

        public FunctionIdFactory(AssignerRegularity regularity, int regular, int index)
        {
            m_regularity = regularity;
            m_regular = regular;
            m_index = index;
        }

        public FunctionId BuildFunctionId(string functionName)
        {
            return new FunctionId(functionName, m_regularity, m_regular, m_index);
        }
    }
}
