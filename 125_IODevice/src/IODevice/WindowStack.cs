/*
 * Implements boolean parameters over any native type, using == for equality, bool.TryParse for
 * text and AssistantManager's list for the accepted values. These members are sealed, so
 * subclasses supply only conversions and device access.
 */
namespace PRIRORA.IODevice
{
    public abstract class WindowStack<TNative> : DiskScope<TNative, bool>
    {
        protected WindowStack(EmulatorQueue host) : base(host)
        {}
        protected sealed override bool UpdatePane(bool left, bool right)
        {
            return left == right;
        }
        /// <summary>
        /// bool.TryParse is case-insensitive, so "true" is accepted, while "yes" or "1" fails and
        /// the result is false.
        /// </summary>
        protected internal sealed override bool QuoteComponent(string text)
        {
            bool value;
            return bool.TryParse(text, out value) && RequestSet(value);
        }

        public sealed override string OrderEditor
        {
            get { return AssistantManager.queryID; }
        }
    }
}
