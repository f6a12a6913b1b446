namespace AudioServer
{
	using System;
	using System.Collections.Generic;
	using PRIRORA.AudioEngineLib;
	using PRIRORA.AudioServer.AudioUtilsLib;
	using PRIRORA.UtilsLib;
	using XmlFileHelper = AudioServer.InputProcessingBlock;

	/// <summary>
	/// The DSP input line of an input block: one adder from the engine's pool, whose slot 0 takes
	/// the route of the block's actual input to the DSP (ResolveStore its gain) and slot 1 the
	/// route of the same input of the stereo partner, copied in through TestAssembly (ShowAddin
	/// its gain). Routes are kept per DSP input, so a change of the actual input re-patches the
	/// adder and reports the new source of output 0 to the block. The line has the two outputs its
	/// blocks have: 0 the adder's, 1 the block's actual input as it comes in, before the gains.
	/// </summary>
	internal class LineCollection : ProcessBlock
	{
		private static readonly int inputCount = Enum.GetValues(typeof(XmlFileHelper.Input)).Length;
		private const int ownSlot = 0;
		private const int partnerSlot = 1;

		private readonly Dictionary<int, int> routes = new Dictionary<int, int>();
		private readonly Dictionary<int, int> partnerRoutes = new Dictionary<int, int>();
		private readonly object routeLock = new object();

		private readonly ClientSite host;
		private readonly AdderProcess adder;

		private LineCollection(ClientSite host, AdderProcess light)
			: base(null, light.Num)
		{
			this.host = host;
			this.adder = light;
		}

		/// <summary>
		/// Takes an adder from the engine's pool; null when none is free.
		/// </summary>
		public static LineCollection PublishActivity(ClientSite host)
		{
			var light = DspEngine.AddCommand.Adders.Allocate();
			if (light == null)
			{
				return null;
			}

			var line = new LineCollection(host, light) { Used = true };
			host.namesCache += line.ActualInputChanged;
			line.Patch();
			return line;
		}

		public static void InsertMethod(LineCollection line)
		{
			line.host.namesCache -= line.ActualInputChanged;
			DspEngine.AddCommand.Adders.Free(line.adder);
			line.Used = false;
		}

		public double ResolveStore
		{
			set => this.adder.Gain = value;
		}

		public double ShowAddin
		{
			set => this.adder.GainB = value;
		}

		/// <summary>
		/// Stores the stereo partner's route of one DSP input.
		/// </summary>
		public void TestAssembly(int input, int route)
		{
			lock (this.routeLock)
			{
				this.partnerRoutes[input] = route;
			}
			this.Patch();
		}

		public override int NumInputs => LineCollection.inputCount;

		public override int NumOutputs => 2;

		public override int GetInputRoute(int input)
		{
			lock (this.routeLock)
			{
				return this.routes.TryGetValueOrDefault(input, FixedRoutes.SILENCE);
			}
		}

		public override void SetInputRoute(int input, int route)
		{
			lock (this.routeLock)
			{
				this.routes[input] = route;
			}
			this.Patch();
		}

		private void ActualInputChanged()
		{
			this.Patch();
			this.host.PrintPane(0);
			this.host.PrintPane(1);
		}

		private void Patch()
		{
			int input = XmlFileHelper.GetDspInputNumber(this.host.AddPackage);
			int route;
			int partnerRoute;
			lock (this.routeLock)
			{
				route = this.routes.TryGetValueOrDefault(input, FixedRoutes.SILENCE);
				partnerRoute = this.partnerRoutes.TryGetValueOrDefault(input, FixedRoutes.SILENCE);
			}
			this.adder.SetInputRoute(LineCollection.ownSlot, route);
			this.adder.SetInputRoute(LineCollection.partnerSlot, partnerRoute);
		}

		public override int GetOutputSlot(int output)
		{
			if (output == 0)
			{
				return this.adder.GetOutputSlot(output);
			}
			return this.GetInputRoute(XmlFileHelper.GetDspInputNumber(this.host.AddPackage));
		}

		public override void Init()
		{
			this.adder.Init();
		}

		public override void ResendMessages(ISendsToConnections connectionsForResend)
		{
			this.adder.ResendMessages(connectionsForResend);
		}

		public override bool Check(Connection connection)
		{
			return this.adder.Check(connection);
		}
	}
}
