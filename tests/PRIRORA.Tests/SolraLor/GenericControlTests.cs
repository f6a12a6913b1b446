using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.Construction;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using Xunit;

namespace PRIRORA.Tests.SolraLor
{
    /// <summary>
    /// The generic control layer: parameters joined to generic functions on the one process-wide
    /// assigner; each test names its functions uniquely.
    /// </summary>
    public class GenericControlTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static Assigner TheAssigner()
        {
            lock (typeof(Assigner))
                return Assigner.TheAssigner ?? new TestAssigner();
        }

        private static int s_next;

        private static string Unique(string name) => "GenericControlTests." + name + "." + Interlocked.Increment(ref s_next);

        private sealed class Setter<T> : Parameter<T>.ISetsValue
        {
            public readonly List<T> Requests = new List<T>();

            public T FormattedValue { get; private set; }

            public bool RequestSet(T value)
            {
                Requests.Add(value);
                ReportFromDevice(value);
                return true;
            }

            public void ReportFromDevice(T value)
            {
                var args = new ParameterValueUpdatedEventArgs<T>(value, FormattedValue, true);
                FormattedValue = value;
                ValueUpdated?.Invoke(this, args);
            }

            public event EventHandler<ParameterValueUpdatedEventArgs<T>> ValueUpdated;
        }

        private static EventAssignerControl Press(GenericFunction function)
        {
            var control = new EventAssignerControl(Unique("Control"), AssignerRegularity.PerConsole, 0, 0);
            TheAssigner().AssignById(control, ((AssignableFunction)function.GenericAssignerFunction).Id);
            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            return control;
        }

        [Fact]
        public void AMonitoringControllerShowsTheParameterButDoesNotSetIt()
        {
            TheAssigner();
            var setter = new Setter<bool>();
            var parameter = new BoolParameter("monitored", setter);
            var function = new BoolParameterControlBoolGenericFunction(new FunctionId(Unique("Monitored"), AssignerRegularity.PerConsole, 0, 0), new[] { "Mon" }, AutoSection.NotSet);
            var controller = new BoolParameterController(function);

            parameter.Attach(controller, ControlLevel.Monitor);
            setter.ReportFromDevice(true);
            Press(function);

            Assert.True(function.CurrentBoolValue.BoolValue);
            Assert.Empty(setter.Requests);

            parameter.Attach(controller, ControlLevel.Control);
            Press(function);

            Assert.Equal(new[] { false }, setter.Requests);
        }

        private sealed class Gain : Parameter<bool>
        {
            public Gain(string name, ISetsValue setter) : base(name, setter) { }
        }

        private sealed class GainFactory : ParameterControllerFactory
        {
            public readonly List<FunctionId> Built = new List<FunctionId>();

            protected override Type ControlledParameterType => typeof(Gain);

            protected override ParameterController Build(Args args)
            {
                Built.Add(args.FunctionId);
                return new BoolParameterController(new BoolParameterControlBoolGenericFunction(args.FunctionId, new[] { "Gain" }, AutoSection.NotSet));
            }
        }

        [Fact]
        public void ARangeBuildsEachParametersControllerFromTheFactoryRegisteredForItsType()
        {
            TheAssigner();
            var factory = new GainFactory();
            Profiler.Instance.RegisterParameterControllerFactories(factory);
            var range = new ParameterRangeController(new FunctionIdFactory(AssignerRegularity.PerConsole, 2, 3));
            var gain = new Gain(Unique("Gain"), new Setter<bool>());
            var name = new StringParameter(Unique("Name"), new Setter<string>());

            range.ConnectParameters(new Host(new HostID(0x6C0), "Controlled"), new Parameter[] { gain, name });

            var id = Assert.Single(factory.Built);
            Assert.Equal(new object[] { gain.Name, 2, 3 }, new object[] { id.Name, id.Regular, id.Index });
            Assert.Same(gain, range.GetParameterControllerForParameter(gain).Parameter);
            Assert.Null(range.GetParameterControllerForParameter(name));

            range.DisconnectParameters(new Parameter[] { gain });

            Assert.Null(range.GetParameterControllerForParameter(gain));
        }
    }
}
