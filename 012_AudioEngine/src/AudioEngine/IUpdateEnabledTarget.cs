/*
 * Lets a caller switch an implementer's update availability through a write-only flag.
 */
namespace AudioEngine
{
    interface IUpdateEnabledTarget
    {
        bool UpdateEnabled { set; }
    }
}
