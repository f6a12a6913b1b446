/*
 * Input action bound to a set of GPI inputs. It matches when the stored collection reports that it
 * contains any of the incoming ones, and it can also carry the uid of a port.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.InputActionLib;

namespace PRIRORA.TalbeVik.InputActionLib
{
    public class GpiInputAction : InputAction
    {
        public GpiInputAction(int uid
                              , GpiCollection gpiCollection
                              , FireHandler fireHandler
                              , bool enabled
                              , bool oneShot) : base(uid, gpiCollection, fireHandler, enabled, oneShot)
        {
        }

        /// <summary>
        /// A plain settable value; ShouldFire ignores it.
        /// </summary>
        public int? OriginatingPortUid
        {
            get => _originatingPortUid;
            set => _originatingPortUid = value;
        }

        public override InputActionEventArgs Settings =>
            new GpioInputActionEventArgs(Data as GpiCollection, Armed, OneShot, HasFired);

        public override bool ShouldFire(IInputActionData inputData)
        {
            // A non-GPI or null input becomes null here and never matches.
            var gpiData = inputData as GpiCollection;
            return gpiData != null && (Data as GpiCollection).ContainsAnyOfThese(gpiData);
        }

        private int? _originatingPortUid;
    }
}
