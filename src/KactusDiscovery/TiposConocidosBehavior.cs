using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Hands each operation's own known types to its serializer.
    /// </summary>
    public class TiposConocidosBehavior : DataContractSerializerOperationBehavior
    {
        private OperationDescription operacion;

        public TiposConocidosBehavior(OperationDescription operation) : base(operation)
        {
            operacion = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, operacion.KnownTypes);
        }

        /// <summary>
        /// Puts this behaviour in place of the DataContractSerializerOperationBehavior of every
        /// operation of the contract.
        /// </summary>
        public static void Aplicar(ContractDescription contract)
        {
            // Mono passes [ServiceKnownType] to the serializer only for async operations; on .NET Framework this changes nothing.
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new TiposConocidosBehavior(operation));
            }
        }
    }
}
