/*
 * Declares a view contract with a click event, enabled check and update, and a single-method task
 * contract.
 */
using System;

namespace PRIRORA.AssignerGroups
{
    internal interface GroupLayout
    {
        event EventHandler GroupClicked;

        bool IsEnabled();

        void Update();
    }

    internal interface MethodAttribute
    {
        void LoadEditor();
    }
}
