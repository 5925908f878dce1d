using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using System.Xml;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Mono's serializer ignores an operation's [ServiceKnownType]s on synchronous operations; this
    /// hands them to the serializer. Servers and clients of the contracts apply it to their endpoints.
    /// </summary>
    public sealed class MWKnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription _operation;

        private MWKnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            _operation = operation;
        }

        /// <summary>
        /// Replaces the serializer behaviour of every operation of the endpoint's contract.
        /// </summary>
        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new MWKnownTypesBehavior(operation));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, WithOperationKnownTypes(knownTypes));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, WithOperationKnownTypes(knownTypes));
        }

        private IList<Type> WithOperationKnownTypes(IList<Type> knownTypes)
        {
            return (knownTypes ?? new List<Type>()).Union(_operation.KnownTypes).ToList();
        }
    }
}
