using System;

namespace PRIRORA.FrontPanel
{
    /// <summary>
    /// The front panel's layer manager options. The start casts each value to
    /// <see cref="PRIRORA.GraphicsAssignerLib.LayerManagerFlags"/> and ORs them, so each one holds
    /// the bit of one layer manager option, in the order both enums declare them; no file gives
    /// the values, and the last one holds a bit that no layer manager option reads.
    /// </summary>
    [Flags]
    public enum SystemFlags
    {
        EnablePgmMetering = 0x001,
        EnablePflMetering = 0x002,
        EnableDstMetering = 0x004,
        EnablePreGainMetering = 0x008,
        EnableTrimMetering = 0x0010,
        EnableOutputTypeDetection = 0x0020,
        Default_Matrix_Output_Type_1 = 0x0040,
        Default_Matrix_Output_Type_2 = 0x0080,
        Default_Matrix_Output_Type_3 = 0x0100,
        Default_Matrix_Output_Type_4 = 0x0200,
        Default_Matrix_Output_Type_5 = 0x0400,
        Default_Matrix_Output_Type_6 = 0x0800
    }
}
