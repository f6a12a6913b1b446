/*
 * Declares two write-only unsigned integer properties for implementers to accept.
 */
namespace AudioEngine
{
    public interface StreamAttribute
    {
        uint CleanMenuItem { set; }

        uint ToggleAction { set; }
    }
}
