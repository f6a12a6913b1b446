/*
 * Exposes one project server and one project client together.
 */
namespace PRIRORA.ProjectLib.Interfaces
{
    public interface IProvidesProjects
    {
        IProjectServer TheServer { get; }
        IProjectClient TheClient { get; }

    } // end interface IProvidesProjects
}
