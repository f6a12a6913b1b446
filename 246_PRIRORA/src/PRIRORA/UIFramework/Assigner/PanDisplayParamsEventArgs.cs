using System;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// Carries the pan display parameters that changed.
    /// </summary>
    public class PanDisplayParamsEventArgs : EventArgs
    {
        public PanDisplayParams Params { get; set; }
    }
}
