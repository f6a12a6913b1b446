namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// The key by which a controller maps to a parameter of its routing point, e.g. in the
    /// parameter control listings and in the per-parameter colour tables.
    /// </summary>
    public sealed class ParameterMappingKey
    {
        public ParameterMappingKey(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
