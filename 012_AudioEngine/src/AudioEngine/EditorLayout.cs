/*
 * Derives from StoreHelper. CloseConfig returns DisableNode, which is always 0, until base.Exit is
 * true.
 */
namespace AudioEngine
{
    using DspIO;

    internal sealed class EditorLayout : StoreHelper
    {
        internal EditorLayout(int childHandler) : base(childHandler)
        {
        }

        public override int CloseConfig
        {
            get
            {
                if (!base.Exit)
                {
                    return this.DisableNode;
                }
                // Once Exit is true, the result is offset by 0x80; for example, ToggleConnection 3
                // gives 0x83.
                return (0x80 + base.ToggleConnection);
            }
        }

        public override int DisableNode
        {
            get
            {
                return 0;
            }
        }
    }
}
