namespace SystemStartSequencer
{
    /// <summary>
    ///   Helper delegate for notifying subscribers of progress of options in the startup sequence.
    /// </summary>
    /// <param name = "percent">Precentage accumulated of the entire set of options in the startup sequence.</param>
    public delegate void EmulatorLoader(int percent);
}
