/*
 * Exposes read-only flags that say whether decoded data failed its checksum or was assumed
 * corrupt.
 */
namespace PRIRORA.WelveZo.Implementation.Streaming {
    using PRIRORA.WelveZo.Implementation.Operations;

    public interface IReportsDecodingErrors {

        bool DataFailedChecksum {
            get;
        }
        
        bool DataAssumedCorrupt {
            get;
        }
    }
}
