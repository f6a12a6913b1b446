namespace PRIRORA.Routing.ViewModels.MelleNor
{
    /// <summary>
    /// Represents a view model that provides routing destination labels.
    /// </summary>
    public interface IProvidesMelleNorDestinationLabels
    {
        /// <summary>
        /// Labels for the destinations this view model routes to.
        /// </summary>
        MelleNorDestinationLabel[] DestinationLabels { get; }
    }
}
