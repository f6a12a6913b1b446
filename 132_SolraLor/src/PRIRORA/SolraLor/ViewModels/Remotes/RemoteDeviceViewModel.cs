/*
 * Builds the view model for one remote host. It wraps the host in a DomainViewModel and turns each
 * sub-host on the allowed-name list into an input view model and an output view model. It then
 * derives the host's capabilities from how many audio and RENSAVIA channels are connected.
 * UpdateFromHost later applies capabilities supplied by the caller, and rebuilds the children only
 * when the host's address differs from the current one. ActualDeviceViewModel is a settable link
 * that raises a dedicated event as well as a property change.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.ViewModels.Logicals;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using Classification = PRIRORA.NetworkTypes.IODevice.Classification;
using Capabilities = PRIRORA.NetworkTypes.IODevice.Capabilities;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.SolraLor.ViewModels.Remotes
{
	public class RemoteDeviceViewModel : DeviceViewModelBase<RemoteDeviceIoViewModel>
	{
	    private ViewModel _actualDeviceViewModel;
	    private Classification _classification;
	    private Capabilities _capabilities;
        /// <summary>
        /// Only sub-hosts with exactly these names are shown; the match is case-sensitive, so "Rensavia"
        /// would be skipped here.
        /// </summary>
        static readonly string[] s_exposedSubHostNames = {"Audio", "GPIO", "RENSAVIA", "Analogue"};
        /// <summary>
        /// Order matters here: Capabilities is computed from Inputs and Outputs, so
        /// CreateInputsOutputs must fill those collections before the counts are taken.
        /// </summary>
        public RemoteDeviceViewModel(Host hostDomain)
        {
            PriroraAssert.Assert(hostDomain != null, "hostDomain is null");

            AddChildren(DeviceDomain = new DomainViewModel(hostDomain));

            Classification = hostDomain.Classification;
		    CreateInputsOutputs(hostDomain);
            Capabilities = new Capabilities(true, ConnectedInputCount(), ConnectedOutputCount());
        }

		/// <summary>
		/// A routable domain that is itself a Component adds one if it is connected; any other
		/// domain adds one for each of its connected sub-domains. For example, one connected
		/// Component plus a group with three sub-domains, two of them connected, gives 3. A null
		/// view model or null RoutableDomains gives 0.
		/// </summary>
		private static int CountConnected(RemoteDeviceIoViewModel ioViewModel) {
            if (ioViewModel == null) {
                return 0;
            }
            var subDomains = ioViewModel.RoutableDomains;
            if (subDomains == null) {
                return 0;
            }
            var extent = 0;
		    foreach (var ioManagementDomainViewModel in subDomains)
		    {
		        if (ioManagementDomainViewModel.Domain is Component dc) {
		            if (dc.IsConnected) {
		                extent++;
		            }
		        } else {
		            extent += ioManagementDomainViewModel.SubDomains.Count(domain => domain.IsConnected);
		        }
		    }
		    return extent;
		}

		private void CreateInputsOutputs(Host hostDomain)
		{
			PriroraAssert.Assert(hostDomain != null, "hostDomain is null");

			// Cast throws if any sub-domain is not a SubHost. Each matching sub-host yields an
			// input and an output built by Create, and any null result is dropped below, so Inputs
			// and Outputs may differ in length.
			var converters = hostDomain.SubDomains
                .Cast<SubHost>()
                .Where(h => Array.Exists(s_exposedSubHostNames, s => s == h.Name))
                .Select(subHost => (inputs: RemoteDeviceIoViewModel.Create(subHost,
                                        RoutingAssignerArgs.IoStyle.Input),
                                    outputs: RemoteDeviceIoViewModel.Create(subHost,
                                        RoutingAssignerArgs.IoStyle.Output)))
                .ToArray();

		    AddChildren(Inputs = converters
		        .Select(io => io.inputs).WhereNotNull().BuildReadOnlyObservableCollection());
		    AddChildren(Outputs = converters
                .Select(io => io.outputs).WhereNotNull().BuildReadOnlyObservableCollection());
		}

		public Classification Classification
		{
		    get => _classification;
		    private set
		    {
		        _classification = value;
		        OnPropertyChanged();
		    }
		}

        public Capabilities Capabilities
        {
            get => _capabilities;
            private set
            {
                _capabilities = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Matches the parent domain's exact, case-sensitive name with string.Equals and returns
        /// the first match, or null when none matches.
        /// </summary>
        RemoteDeviceIoViewModel FindInput(string name)
        {
            if (name == null && Inputs == null) {
                return null;
            }
            return Inputs.FirstOrDefault(input => input.ParentDomain.Name.Equals(name));            
        }

        /// <summary>
        /// Prefers a sub-host named Audio and falls back to Analogue when there is no match.
        /// </summary>
        RemoteDeviceIoViewModel AudioInput => FindInput("Audio") ?? FindInput("Analogue");

        RemoteDeviceIoViewModel RensaviaInput => FindInput("Rensavia") ?? FindInput("RENSAVIA");

		RemoteDeviceIoViewModel FindOutput(string name) {
            if (name == null && Outputs == null) {
                return null;
            }
            return Outputs.FirstOrDefault(input => input.ParentDomain.Name.Equals(name));            
        }

        RemoteDeviceIoViewModel AudioOutput => FindOutput("Audio") ?? FindOutput("Analogue");

		RemoteDeviceIoViewModel RensaviaOutput => FindOutput("Rensavia") ?? FindOutput("RENSAVIA");

		/// <summary>
		/// Sums the audio and RENSAVIA sides only; GPIO channels are not counted.
		/// </summary>
		int ConnectedInputCount() => CountConnected(AudioInput) + CountConnected(RensaviaInput);

		/// <summary>
		/// The same sum as ConnectedInputCount, taken over the output side.
		/// </summary>
		int ConnectedOutputCount() => CountConnected(AudioOutput) + CountConnected(RensaviaOutput);


		/// <summary>
		/// The setter raises ActualDeviceViewModelChanged before the PropertyChanged notification,
		/// so handlers of that event run first.
		/// </summary>
		public ViewModel ActualDeviceViewModel
		{
			get => _actualDeviceViewModel;
		    set
		    {
		        _actualDeviceViewModel = value;
		        OnActualDeviceViewModelChanged();
		        OnPropertyChanged();
		    }
		}

		public event EventHandler ActualDeviceViewModelChanged;
		
		void OnActualDeviceViewModelChanged() {
            ActualDeviceViewModelChanged?.Invoke(this, EventArgs.Empty);
		}


		/// <summary>
		/// The supplied capabilities replace the current value even when nothing else changes; the
		/// count-based value from the constructor is not recomputed here.
		/// </summary>
		public void UpdateFromHost(Host hostDomain, Capabilities capabilities)
		{
		    PriroraAssert.Assert(hostDomain != null, "hostDomain is null");
		    PriroraAssert.Assert(capabilities != null, "capabilities is null");
		    Capabilities = capabilities;
            // When the new address matches the current domain's address, the existing children and
            // Classification are kept as they are.
            if (hostDomain.Address.Equals(DeviceDomain.Domain.Address)) {
		        return;
		    }
            // The old domain, input and output children are removed before the new ones are added,
            // so stale children are not left beside the rebuilt ones.
            if (DeviceDomain != null) {
		        RemoveChild(DeviceDomain);
		        foreach (var input in Inputs) {
		            RemoveChild(input);
		        }
                foreach (var output in Outputs) {
		            RemoveChild(output);
		        }
		        
            }
		    AddChildren(DeviceDomain = new DomainViewModel(hostDomain));
		    Classification = hostDomain.Classification;
			// Assigns fresh Inputs and Outputs collections in place of the previous ones.
			CreateInputsOutputs(hostDomain);
		}
	}



}
