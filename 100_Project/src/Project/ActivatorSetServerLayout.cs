/*
 * Event arguments that carry one PageEditorServerLayout state, set in the constructor and settable
 * only inside the class.
 */
using System;

namespace Project
{
    public class ActivatorSetServerLayout : EventArgs
    {
        public ActivatorSetServerLayout(PageEditorServerLayout state)
        {
            State = state;
        }

        public PageEditorServerLayout State { get; private set; }
    }
}
