/*
 * Looks up a TypeCodec either by a CLR Type or by a ParameterId.
 */
namespace PRIRORA.WelveZo.Implementation.Streaming {
    using PRIRORA.WelveZo.Ownership;
    using System;

    public interface ILooksUpTypeCodecs {
        TypeCodec GetTypeEncoder(Type encodedType);
        TypeCodec GetTypeEncoder(ParameterId parameterId);
    }
    
}
