/*
 * Lets a caller switch an object on or off; the state cannot be read back.
 */
namespace AudioEngine
{
    interface IEnableable
    {
        bool Enabled { set; }
    }
}
