/*
 * Data-contract event args carrying one bool, passed to the BoolValueEventArgs base constructor.
 */
using System.ServiceModel;
using System.Runtime.Serialization;


namespace PRIRORA.NetworkTypes
{
    [DataContract]
    public class InverseLcdBitmapDisplayValueEventArgs : BoolValueEventArgs
    {
        public InverseLcdBitmapDisplayValueEventArgs(bool boolValue) : base(boolValue) { }
    }
}
