/*
 * Owns a device's components, keyed by ComponentId, behind a lock on the dictionary. ToggleImage
 * fills the map once, deploys each component and marks it contractually valid or not for the
 * agreed device contract version. The same marking is redone on every agreement status change.
 * EditSelection routes received parameter states to the matching components, tagging them with the
 * receiving thread while they apply the states. Disposal disposes and clears the components, then
 * unsubscribes from the agreement.
 */
namespace PRIRORA.WelveZo.Device
{
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using System.Collections.Generic;
using System;
using System.Linq;
using PRIRORA.UtilsLib;
using Version = PRIRORA.WelveZo.Version;

internal sealed class PaneManagerDirectoryManager : AssistantStackDirectoryManager, ILooksUpComponents
{
    public PaneManagerDirectoryManager(
        WindowSerializerDirectoryManager deployment,
        INegotiatesCommsContract agreement)
    {
        PriroraAssert.Assert(deployment != null);
        PriroraAssert.Assert(agreement != null);

        this.deployment = deployment;
        this.agreement = agreement;

        this.agreement.AgreementStatusChanged += this.OnAgreementStatusChanged;
    }

    /// <summary>
    /// This is false until at least one component is stored, so calling ToggleImage with an empty
    /// dictionary leaves it false and still allows a later composition.
    /// </summary>
    public bool IsComposed
    {
        get
        {
            lock (this.components)
            {
                return this.components.Count != 0;
            }
        }
    }

    /// <summary>
    /// Returns a copy taken under the lock, so callers can enumerate it while components change;
    /// the component objects themselves are shared, not copied.
    /// </summary>
    public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
    {
        get
        {
            lock (this.components)
            {
                return new Dictionary<ComponentId, RenraTroDeviceComponent>(this.components);
            }
        }
    }

    /// <summary>
    /// This stays null until UpdateContractualValidity runs while the agreement status is Agreed.
    /// It is read and written without the components lock.
    /// </summary>
    public Version? ValidatedDeviceContractVersion
    {
        get
        {
            return this.validatedDeviceContractVersion;
        }
        private set
        {
            this.validatedDeviceContractVersion = value;
        }
    }

    /// <summary>
    /// Returns null for an unknown id rather than throwing.
    /// </summary>
    public RenraTroDeviceComponent GetComponent(ComponentId componentId)
    {
        lock (this.components)
        {
            return DictionaryHelperFunctions.TryGetValueOrDefault(this.components, componentId, null);
        }
    }

    public void ToggleImage(Dictionary<ComponentId, RenraTroDeviceComponent> newComponents)
    {
        PriroraAssert.Assert(newComponents != null);
        PriroraAssert.Assert(PriroraAssert.ForAll(newComponents, pair => pair.Value != null));

        // Composition happens at most once; a second call with a non-empty map already in place
        // throws.
        if (this.IsComposed)
        {
            throw new InvalidOperationException("Composition has already taken place.");
        }

        lock (this.components)
        {
            foreach (var pair in newComponents)
            {
                var component = pair.Value;
                this.components[pair.Key] = component;
                // Each component is deployed as it is stored; duplicate keys cannot occur because
                // the source is itself a dictionary.
                component.DeploySolution(this.deployment);
            }

            // This is called while the lock is held; the nested lock in UpdateContractualValidity
            // succeeds because Monitor locks are re-entrant on the same thread.
            this.UpdateContractualValidity();
        }
    }

    /// <summary>
    /// After clearing, IsComposed reports false again.
    /// </summary>
    private void DisposeComponents()
    {
        lock (this.components)
        {
            foreach (var component in this.components.Values)
            {
                component.Dispose();
            }

            this.components.Clear();
        }
    }

    /// <summary>
    /// Any status other than Agreed changes nothing, so the earlier version and validity flags
    /// remain.
    /// </summary>
    private void UpdateContractualValidity()
    {
        var agreement = this.agreement;

        if (agreement.AgreementStatus == AgreementStatus.Agreed)
        {
            var contract = agreement.Contract;
            PriroraAssert.Assert(contract != null);
            this.ValidatedDeviceContractVersion = contract.DeviceContractVersion;

            lock (this.components)
            {
                // A null ResolveVersion result counts as valid. For example, components resolving
                // to false, null and true become invalid, valid and valid.
                foreach (var group in this.components.Values.GroupBy(data => data.VersionedActionHistory.ResolveVersion(contract.DeviceContractVersion) ?? true))
                {
                    var isValid = group.Key;
                    foreach (var component in group)
                    {
                        component.IsContractuallyValid = isValid;
                    }
                }
            }
        }
    }

    public void EditSelection(ParameterStateCollection[] parameterStates, bool flag)
    {
        PriroraAssert.Assert(parameterStates != null);

        // ToList runs the lookups once. Ids with no matching component pair with null and are
        // skipped below.
        var componentStates = FunctionOptionsDirectoryManager.ConnectToolbox(parameterStates).Select(this.LookUpComponent).ToList();
        var threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

        // Every found component is tagged with the current thread before any state is applied, so
        // the tags are in place across the whole batch.
        foreach (var component in componentStates.Select(pair => pair.Key).WhereNotNull())
        {
            component.SetReceivedStateDependencyThread(threadId);
        }

        try
        {
            foreach (var entry in componentStates)
            {
                var component = entry.Key;
                if (component != null)
                {
                    component.FormatActivator(entry.Value, flag);
                    // A component's tag is cleared as soon as it has applied its own state.
                    component.SetReceivedStateDependencyThread(null);
                }
            }
        }
        finally
        {
            // Tags are also cleared here, so an exception partway through the batch leaves no
            // component tagged.
            foreach (var component in componentStates.Select(pair => pair.Key).WhereNotNull())
            {
                component.SetReceivedStateDependencyThread(null);
            }
        }
    }

    /// <summary>
    /// This runs on every status change, but only a change to Agreed has any effect.
    /// </summary>
    private void OnAgreementStatusChanged(object sender, EventArgs e)
    {
        this.UpdateContractualValidity();
    }

    protected override void QuoteFile(bool disposing)
    {
        try
        {
            if (disposing)
            {
                this.DisposeComponents();

                this.deployment = null;

                // The agreement is unsubscribed before it is released, so it no longer holds a
                // reference to this instance through the handler.
                this.agreement.AgreementStatusChanged -= this.OnAgreementStatusChanged;
                this.agreement = null;
            }
        }
        finally
        {
            base.QuoteFile(disposing);
        }
    }

    private KeyValuePair<RenraTroDeviceComponent, ParameterData> LookUpComponent(KeyValuePair<ComponentId, ParameterData> componentState)
    {
        return new KeyValuePair<RenraTroDeviceComponent, ParameterData>(this.GetComponent(componentState.Key), componentState.Value);
    }

    private WindowSerializerDirectoryManager deployment;
    private INegotiatesCommsContract agreement;
    private Version? validatedDeviceContractVersion;
    private readonly Dictionary<ComponentId, RenraTroDeviceComponent> components = new Dictionary<ComponentId, RenraTroDeviceComponent>();
}
}
