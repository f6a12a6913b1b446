/*
 * Event data holding one whole-number percentage, raised by PackageService and read by
 * ActivityDictionary.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public class PluginManager : EventArgs
    {
        private int _pct;
        public PluginManager(int pct = 0)
        {
            PercentProgress = pct;
        }
        public int PercentProgress
        {
            get { return _pct; }
            set { _pct = value; }
        }
    }
}
