/*
 * Contract with a parameterless int method and two methods taking VectorAttribute lists.
 */
using System.Collections.Generic;

namespace AudioServer
{
    interface PaneSerializer
    {
        int OpenCondition();
        bool ResolveOutline(List<VectorAttribute> lockCache);
        void BuildMethod(List<VectorAttribute> lockCache);
    }
}
