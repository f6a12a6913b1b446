/*
 * Abstract action host that declines every settings object. Its private constructor permits
 * derivation only from within the class itself.
 */
namespace IOActionManagement
{
    internal abstract class RegistrySerializerDatabaseEditor<outputID, firstLog> : PRIRORA.IOActionManagement.ActionHost<outputID, firstLog>
    {
        private RegistrySerializerDatabaseEditor()
        {
        }

        public override bool ProcessesSettings(firstLog actionSettings)
        {
            return false;
        }
    }
}
