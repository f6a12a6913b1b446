namespace PRIRORA.Blacklight
{
    /// <summary>
    /// The Blacklight ports, by their regular of AssignerRegularity.PerBlacklightCard (numbered from 1):
    /// the ports beyond B are the extended ones, which only some models have.
    /// </summary>
    public enum BlacklightPortIndex
    {
        BlacklightPortA = 1,
        BlacklightPortB = 2,
        BlacklightPortC = 3
    }
}
