/*
 * Declares one parameterless call with no return value.
 */
namespace AudioServer
{
    interface TemplateSettings
    {
        void EditNode();
    }
}
