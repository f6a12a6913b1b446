/*
 * Declares one event, a bool-returning method and a void method.
 */
using System;

namespace AssignerGroups.Debugger
{
    interface StoreTable
    {
        event EventHandler handlerLength;

        bool EditDomain();
        void AttachComponent();
    }
}
