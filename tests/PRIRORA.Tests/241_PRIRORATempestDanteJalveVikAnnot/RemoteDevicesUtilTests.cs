using System;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.TempestDanteJalveVik
{
    /// <summary>The starts' registration of the Dante devices' assigner messages.</summary>
    public class RemoteDevicesUtilTests
    {
        /// <summary>Runs in an application domain of its own: the protobuf type model takes extra types only until it is built once.</summary>
        public sealed class Start : MarshalByRefObject
        {
            public string SendOwnershipState()
            {
                RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes();
                var types = Singleton<ProtoBufTypeModelUtils>.Instance;
                types.IncludeExtraTypesInModel();

                using (var stream = new MemoryStream())
                {
                    types.Model.Serialize(stream, EnumValueEventArgs<OwnershipState>.GetEnumValueEventArgs(OwnershipState.OtherHost));
                    stream.Position = 0;
                    var received = (ValueEventArgs)types.Model.Deserialize(stream, null, typeof(ValueEventArgs));
                    return ((EnumValueEventArgs<OwnershipState>)received).EnumValue.ToString();
                }
            }
        }

        [Fact]
        public void TheLocalOwnershipStateCrossesTheAssignerTypedAsAValue()
        {
            var domain = AppDomain.CreateDomain("RemoteDevicesUtilTests", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var start = (Start)domain.CreateInstanceAndUnwrap(typeof(Start).Assembly.FullName, typeof(Start).FullName);
                Assert.Equal("OtherHost", start.SendOwnershipState());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
