/*
 * Registers the Families-based and domain-name event argument types as subtypes of
 * PrepareEventArgs and ValueEventArgs. Each is added both to the known-type lists and to the
 * shared protobuf type model.
 */
namespace PRIRORA.ConsoleIO
{
	using NetworkTypes;
	using SolraLor.Parameters;
	using NetworkUtils.Platform;
	using UtilsLib;

	public static class ConsoleIONetworkTypesUtil
	{
		public static void RegisterAssignerEventArgsForSolraLorTypes()
		{
            PrepareEventArgs.AddKnownTypes(typeof(EnumPrepareEventArgs<Families>));
            ValueEventArgs.AddKnownTypes(typeof (DomainNamesValueEventArgs), typeof(EnumValueEventArgs<Families>));

            // Each call pairs a base type with a derived one, mirroring the known-type
            // registrations above.
            Singleton<ProtoBufTypeModelUtils>.Instance.AddExtraSubType(typeof(PrepareEventArgs), typeof(EnumPrepareEventArgs<Families>));
            Singleton<ProtoBufTypeModelUtils>.Instance.AddExtraSubType(typeof(ValueEventArgs), typeof(DomainNamesValueEventArgs));
			Singleton<ProtoBufTypeModelUtils>.Instance.AddExtraSubType(typeof(ValueEventArgs), typeof(EnumValueEventArgs<Families>));
        }
    }
}
