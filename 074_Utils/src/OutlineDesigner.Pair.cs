namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A candidate file paired with its read event, as ReferenceOptions orders them.
    /// </summary>
    public class OutlineDesigner<TEvent, TItem>
    {
        public readonly TEvent readEvent;
        public readonly TItem fs;

        public OutlineDesigner(TEvent readEvent, TItem fs)
        {
            this.readEvent = readEvent;
            this.fs = fs;
        }
    }
}
