/*
 * Pairs an int route with a double level, exposed as SortStore and DisconnectEditor.
 * ConnectToolbox resets them, and the constructor calls it, so a new instance starts with route
 * FixedRoutes.SILENCE and level 0.
 */
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    class PathSite
    {
        private int route;
        private double level;

        public PathSite()
        {
            ConnectToolbox();
        }

        public void ConnectToolbox()
        {
            route = FixedRoutes.SILENCE;
            level = 0;
        }

        public int SortStore
        {
            get
            {
                return route;
            }
            set
            {
                route = value;
            }
        }

        public double DisconnectEditor
        {
            get
            {
                return level;
            }
            set
            {
                level = value;
            }
        }
    }
}
