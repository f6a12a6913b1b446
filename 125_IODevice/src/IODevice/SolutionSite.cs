namespace PRIRORA.IODevice
{
    /// <summary>Specifies the values of the Assistant Options State.</summary>
    public enum SolutionSite
    {

        /// <summary>Solution Pop-Up State</summary>
        childHandler = 0,

        /// <summary>Solution Dock State</summary>
        sessionPosition = 1,

        /// <summary>None</summary>
        idInstance = 2,

        /// <summary>Compact State that "snaps" to the left or right border of the screen.</summary>
        userDataAvailable = 3
    }
}
