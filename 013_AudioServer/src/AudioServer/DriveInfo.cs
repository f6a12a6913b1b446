/*
 * Contract of three index-based methods, two returning double; inside AudioServer it takes
 * precedence over System.IO.DriveInfo.
 */
namespace AudioServer;

internal interface DriveInfo
{
    void ProcessGroup(int index);
    double HideComponent(int index);
    double RebuildWindow(int index);
}
