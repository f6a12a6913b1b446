/*
 * Models an audio device that reports at least three inputs and exactly two outputs, and that
 * reports RecordReturn as its input when the helper's CheckOptions is true. DisposeCommand and
 * UnregisterForm both take the variableAndcancelAvailable lock before touching ExtractResource,
 * CloneReference and PluginDictionary, and SearchControl reads CloneReference under the same lock.
 */
using System;
using System.Linq;
using Generic;
using PRIRORA;
using PRIRORA.NetworkTypes;
using PRIRORA.DanteDotNet;
using PRIRORA.TempestDante;
using TempestDante.IODevice;
using Routing;
using ConsoleRouting.Config;
using ConsoleRouting.Mapper;
using PRIRORA.Diagnostics;
using Options;
using DanteDotNet.Device.Status;
using DanteDotNet.Transmitter.Config;
using EventManagement;
using PRIRORA.ModalDialogLib;
using GUIUtils.Forms;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.DropDown;
using FormChecker;
using PRIRORA.RoutingEngine;
using TempestUtils;
using TempestUtils.LoadableObjects;
using GUIUtils.Custom;
using Routing.Remote;
using DanteDotNet.Transmitter.Flow;
using Routing.DeviceApi;
using Options.NetworkSource;
using System.Linq.Expressions;
using GUIUtils;
using System.Windows.Forms;
using TempestUtils.Crosspoints;
using Options.Asm.AudioNetwork;
using ConsoleIO;
using DspIO;
using DanteDotNet.Device.DevManage;
using DanteDotNet.NetConfig;
using DanteDotNet.Device;
using DanteDotNet.Transmitter;
using TempestUtils.Misc.Digitals;
using ConsoleIO.Driver.StateMachine;
using ConsoleRouting.Config.OutStructs;
using DanteDotNet.DeviceApi;
using DanteDotNet.Driver;
using DanteDotNet.Receivers;
using DanteDotNet.Receivers.Config;
using DanteDotNet.Transmitter.Stream;

namespace AudioServer
{
	internal class MethodInvoker : DeploymentEventArgs, QueueResolver, ComponentManager
	{
		private readonly OutlineHelper lineEnabled;

		public MethodInvoker(AssignerRegularity parentUri, int cancelAvailable, AutoSection containerDisposed, bool sessionPosition, bool generatorInstance = true, bool valuesPosition = false, bool uriCache = false, bool queryHeader = false, LedColourType userDataSet = LedColourType.Failed) : base(parentUri, cancelAvailable, containerDisposed, sessionPosition, generatorInstance, valuesPosition, uriCache, queryHeader, userDataSet)
		{
			// The helper is given this instance, so it is created in the constructor after the
			// base constructor has run.
			this.lineEnabled = new OutlineHelper(this);
		}

		public override int NumInputs
		{
			get
			{
				// Clamps up to a floor of three; for example, a base count of 1 gives 3, and 5
				// stays 5.
				return Math.Max(base.NumInputs, 3);
			}
		}

		public override int NumOutputs
		{
			get
			{
				return 2;
			}
		}

		public override PackageTree.Input IncreaseBitmap
		{
			get
			{
				// Falls back to the base input unless CheckOptions is true.
				if (!lineEnabled.CheckOptions)
				{
					return base.IncreaseBitmap;
				}
				return PackageTree.Input.RecordReturn;
			}
		}

		SoloBusToFeed QueueResolver.EditMenu
		{
			get
			{
				return managerID;
			}
		}

		protected override void DisposeCommand()
		{
			lock (variableAndcancelAvailable)
			{
				// Stores the result of DetachServer under the lock, so SearchControl and
				// UnregisterForm never run at the same time as this assignment.
				ExtractResource = PluginDictionary.DetachServer(this);
			}
		}

		protected override void UnregisterForm()
		{
			lock (variableAndcancelAvailable)
			{
				// With no CloneReference nothing is passed to GenerateDevice and ExtractResource
				// is left unchanged.
				if (CloneReference != null)
				{
					PluginDictionary.GenerateDevice(CloneReference);
					ExtractResource = null;
				}
			}
		}

		void QueueResolver.RebuildBuilder()
		{
			// ChangeMemory(false) runs before UnregisterConnection.
			uriEnabled.ChangeMemory(false);
			UnregisterConnection();
		}

		int? QueueResolver.SearchControl()
		{
			int? result = null;
			lock (variableAndcancelAvailable)
			{
				// Returns null while CloneReference is null; otherwise returns the route for the
				// RecordReturn input.
				if (CloneReference != null)
				{
					result = new int?(CloneReference.GetInputRoute(PackageTree.ConnectMenuItem(PackageTree.Input.RecordReturn)));
				}
			}
			return result;
		}

		public override void ClearCondition(SoloBusToFeed parentUri)
		{
			base.ClearCondition(parentUri);
			// The base handling runs first, then the helper's AllocatePackage.
			lineEnabled.AllocatePackage();
		}
	}
}
