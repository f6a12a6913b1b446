/*
 * Declares three calls taking an index, two of which return double values.
 */
namespace AudioServer
{
    interface DomainSite
    {
        void ProcessContext(int index);

        double JoinDeployment(int index);

        double RebuildDrive(int index);
    }
}
