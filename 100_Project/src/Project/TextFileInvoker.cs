/*
 * Declares a contract with two events, a method taking EventArgs and a ConditionStream property.
 */
using System;

namespace Project
{
    public interface TextFileInvoker
    {
        event EventHandler idInstance;

        event EventHandler userDataAvailable;

        void FindDockingPane(EventArgs args);

        ConditionStream CleanTextFile { get; set; }
    }
}
