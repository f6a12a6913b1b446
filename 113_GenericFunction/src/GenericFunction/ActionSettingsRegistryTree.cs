/*
 * Abstract base that holds a Loading flag and a thread id, both settable only by subclasses, and
 * makes every subclass implement ShowMenuItem.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class ActionSettingsRegistryTree
    {
        bool loading;
        int recallThreadId;

        public bool Loading
        {
            get { return loading; }
            protected set { loading = value; }
        }

        public int RecallThreadId
        {
            get { return recallThreadId; }
            protected set { recallThreadId = value; }
        }

        public abstract void ShowMenuItem(ValueEventArgs value);
    }
}
