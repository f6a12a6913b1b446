/*
 * Event arguments that carry one ActionDesigner.StubEditor, holding an address and its slot index,
 * through a plain Data property.
 */
using System;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class WindowAttribute : EventArgs
    {
        private ActionDesigner.StubEditor data;
        public ActionDesigner.StubEditor Data
        {

            get
            {
                return data;

            }
            set
            {
                data = value;
            }
        }
    }
}
