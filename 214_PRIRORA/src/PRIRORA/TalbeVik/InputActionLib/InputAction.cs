/*
 * Base for actions triggered by incoming input data. Each subclass decides in ShouldFire whether
 * given data matches its stored Data. Fire then runs the handler, respecting the armed and
 * one-shot flags from ActionBase, and records that it fired. Fire does not call ShouldFire itself,
 * so matching has to happen before Fire is called.
 */
using System;
using System.Diagnostics.Contracts;
using PRIRORA.NetworkTypes.InputActionLib;

namespace PRIRORA.TalbeVik.InputActionLib
{
    public abstract class InputAction : ActionBase<InputActionEventArgs>
    {
        #region construction

        protected internal InputAction(int uid
                                       , IInputActionData data
                                       , FireHandler fireHandler
                                       , bool armed
                                       , bool oneShot)
            : base(uid, armed, oneShot)
        {
            // Data is required because matching, ToString and SortOn all rely on it; the handler
            // may be null.
            _data = data ?? throw new ArgumentNullException(nameof(data));
            _fireHandler = fireHandler;
        }

        #endregion construction

        #region properties

        public IInputActionData Data => _data;

        #endregion properties

        #region methods

        public void Fire(InputDataEventArgs input)
        {
            if (Armed == false)
                return;

            // The handler runs while the action is still armed. A one-shot action is disarmed only
            // after the handler returns. HasFired is set for repeatable actions too. If the
            // handler throws, neither flag changes.
            _fireHandler?.Invoke(this, input);

            if (OneShot)
                Armed = false;
            HasFired = true;
        }

        public FireHandler GetFireHandler() => _fireHandler;

        public override string ToString() =>
            base.ToString()
            + " Armed:" + Armed.ToString()
            + " OneShot:" + OneShot.ToString()
            + " Fired:" + HasFired.ToString()
            + " Data:" + _data?.ToString();

        public abstract bool ShouldFire(IInputActionData inputData);

        #endregion methods

        #region nested types

        public delegate void FireHandler(object o, InputDataEventArgs e);

        #endregion nested types

        #region abstract members

        /// <summary>
        /// Actions sort by their trigger data, and subclasses cannot override this.
        /// </summary>
        public sealed override IComparable SortOn => Data;

        #endregion abstract members

        #region fields

        private readonly IInputActionData _data;

        private readonly FireHandler _fireHandler;

        #endregion fields
    }

    public abstract class InputDataEventArgs : EventArgs, ISpecifiesInputActionData
    {
        #region properties

        public abstract IInputActionData Data { get; }

        #endregion properties
    }
}
