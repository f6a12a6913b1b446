/*
 * Replaces WCF's DataContractSerializer with protobuf-net serialization on each operation of a
 * contract. ProtoBufBehaviourReplacer takes the shared RuntimeTypeModel from the
 * ProtoBufTypeModelUtils singleton. Before it swaps any behaviours, it makes sure the registered
 * extra types have been added to that model, which stops any further registration.
 */
using System.ServiceModel.Description;
using ProtoBuf.Meta;
using ProtoBuf.ServiceModel;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils
{
  public abstract class OperationBehaviorReplacer
  {
    public abstract void ReplaceOperationContractBehavior(ContractDescription description);
  }


  public class ProtoBufBehaviourReplacer : OperationBehaviorReplacer
  {
    private readonly RuntimeTypeModel m_model;

    public ProtoBufBehaviourReplacer()
    {
      m_model = Singleton<ProtoBufTypeModelUtils>.Instance.Model;
    }

    public override void ReplaceOperationContractBehavior(ContractDescription description)
    {
      // After this call, AddExtraBaseType and AddExtraSubType throw, so all registrations must
      // happen before the first contract is processed.
      if (!Singleton<ProtoBufTypeModelUtils>.Instance.ExtraTypesIncluded)
      {
        Singleton<ProtoBufTypeModelUtils>.Instance.IncludeExtraTypesInModel();
      }
      foreach (var operation in description.Operations)
      {
        ReplaceDataContractSerializerOperationBehavior(operation);
      }
    }

    private void ReplaceDataContractSerializerOperationBehavior(OperationDescription description)
    {
      var dataContractSerializerOperationBehavior = description.Behaviors.Find<DataContractSerializerOperationBehavior>();
      // Operations without a DataContractSerializerOperationBehavior are left as they are; the old
      // MaxItemsInObjectGraph limit is copied to the new behaviour.
      if (dataContractSerializerOperationBehavior != null)
      {
        description.Behaviors.Remove(dataContractSerializerOperationBehavior);

        var protoOperationBehavior = new ProtoOperationBehavior(description)
                                     {
                                       MaxItemsInObjectGraph = dataContractSerializerOperationBehavior.MaxItemsInObjectGraph,
                                       Model = m_model
                                     };

        description.Behaviors.Add(protoOperationBehavior);
      }
    }
  }
}
