namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// Values of DSP.HardwareVariant, the variant of the DSP hardware a hardware description was
    /// made for. Standard is 0, so a description whose XML has no HardwareVariant attribute reads
    /// as Standard, the variant every version 1 description used.
    /// </summary>
    public static class TileHardwareVariant
    {
        public const int Standard = 0;
    }
}
