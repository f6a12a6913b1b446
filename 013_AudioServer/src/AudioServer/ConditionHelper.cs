/*
 * Declares a single method that takes one boolean value.
 */
namespace AudioServer
{
    interface ConditionHelper
    {
        void AttachDatabase(bool value);
    }
}
