using System.Collections.Generic;
using System.ServiceModel.Description;
using ProtoBuf.ServiceModel;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Abstract Operation Behaviour Replacer.  Implementation provides an implementation of 
    /// replacing the default DataContractSerializerOperation behaviour with a different one.
    /// </summary>
    public abstract class OperationBehaviorReplacer
    {
        /// <summary>
        /// Replaces the Operation Contracts of each of the operations in this contract.
        /// </summary>
        public abstract void ReplaceOperationContractBehavior(ContractDescription description);
    }

    /// <summary>
    /// Implementation of replacing CLR DataContract Serializer with ProtoBuf serializer. 
    /// </summary>
    public class ProtoBufBehaviourReplacer : OperationBehaviorReplacer
    {
        /// <summary>
        /// The model is read once at construction and shared by every operation behaviour this
        /// replacer creates.
        /// </summary>
        private readonly ProtoBuf.Meta.RuntimeTypeModel m_model;


        public ProtoBufBehaviourReplacer()
        {
            m_model = ProtoBufTypeModelUtils.Instance.Model;
        }

        public override void ReplaceOperationContractBehavior(ContractDescription description)
        {
            // Extra subtypes must be in the model before the protobuf behaviours start using it;
            // after this call AddExtraSubType throws.
            if (!ProtoBufTypeModelUtils.Instance.ExtraTypesIncluded)
            {
                ProtoBufTypeModelUtils.Instance.IncludeExtraTypesInModel();
            }

            foreach (var operation in description.Operations)
            {
                ReplaceDataContractSerializerOperationBehavior(operation);
            }
        }

        private void ReplaceDataContractSerializerOperationBehavior(OperationDescription description)
        {
            var behavior = description.Behaviors.Find<DataContractSerializerOperationBehavior>();

            // Operations without a data contract serializer behaviour are left as they are.
            if (behavior != null)
            {
                description.Behaviors.Remove(behavior);
                // MaxItemsInObjectGraph is copied from the removed behaviour so the object graph
                // limit stays the same.
                var newBehavior = new ProtoOperationBehavior(description)
                {
                    MaxItemsInObjectGraph = behavior.MaxItemsInObjectGraph, Model = m_model,
                };
                description.Behaviors.Add(newBehavior);
            }
        }
    }
}
