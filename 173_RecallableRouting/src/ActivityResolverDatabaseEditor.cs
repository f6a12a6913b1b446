/*
 * Maps an address to a package-attribute channel descriptor, and back; a null return means no
 * address matches.
 */
namespace RecallableRouting
{
    using System;
    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib;

    interface ActivityResolverDatabaseEditor
    {
        PackageAttributeDatabaseEditor InsertXmlFile(Address address);

        Nullable<Address> BatchBuildMemory(PackageAttributeDatabaseEditor deviceChannel);
    }
}
