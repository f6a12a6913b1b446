namespace PRIRORA.SolraLor.Labelling
{
    /// <summary>
    /// A label of a labelling system: its id, which label associations name, and its text.
    /// </summary>
    public sealed class Label
    {
        public Label(ushort id, string name)
        {
            Id = id;
            Name = name;
        }

        public ushort Id { get; private set; }

        public string Name { get; private set; }
    }
}
