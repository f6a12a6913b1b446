namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Tells of an entity renamed.
    /// </summary>
    public class NameChangedEventArgs<T> : IdEventArgs<T>
    {
        public NameChangedEventArgs(T id, string oldName, string newName)
            : base(id)
        {
            OldName = oldName;
            NewName = newName;
        }

        public string OldName { get; private set; }

        public string NewName { get; private set; }
    }
}
