/*
 * Declares the translator contract: the supported device types, address-to-descriptor mapping and
 * its reverse. A null result means no mapping.
 */
namespace RecallableRouting
{
    using System;
    using PRIRORA.SolraLor;

    internal interface XmlFileSettingsDatabaseEditor
    {
        string[] SortStream
        {
            get;
        }

        RegistryAttributeDatabaseEditor DisconnectStub(Address address);

        Nullable<Address> TestEmulator(RegistryAttributeDatabaseEditor deviceChannel);
    }
}
