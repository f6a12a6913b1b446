/*
 * Interface with one event, a bool-returning method and a void method.
 */
namespace PRIRORA.AssignerGroups
{
    using System;

    interface NodeSite
    {
        event EventHandler managerID;

        bool RegisterLine();

        void GenerateProject();
    }
}
