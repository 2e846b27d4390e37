using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to the application server at host valueA, TCP port valueB.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + valueA + ":" + valueB + "/");
            KnownTypesBehavior.Apply(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Serializer behaviour that hands the known types of the contract's operations on.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly IList<Type> contractKnownTypes;

        private KnownTypesBehavior(OperationDescription operation, IList<Type> contractKnownTypes) : base(operation)
        {
            this.contractKnownTypes = contractKnownTypes;
        }

        public static void Apply(ServiceEndpoint endpoint)
        {
            // Mono passes [ServiceKnownType] on to the serializer only for async operations, and
            // AS_GetProviderNames has none of its own although it returns an object[] too.
            IList<Type> knownTypes = endpoint.Contract.Operations.SelectMany(o => o.KnownTypes).Distinct().ToList();
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation, knownTypes));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, contractKnownTypes);
        }
    }
}
