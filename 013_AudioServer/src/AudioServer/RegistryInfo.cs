/*
 * Declares a single method that takes one integer value.
 */
namespace AudioServer
{
    interface RegistryInfo
    {
        void SplitDirectory(int value);
    }
}
