// Stand-in for the application server, which can't be had here: it hosts AppServerService at
// net.tcp://127.0.0.1:PORT/ until its standard input ends.
// Start: mono AppServer.exe PORT USER:PASSWORD [USER:PASSWORD ...]
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using AppServerBridge.ServiceReference;

namespace AppServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            for (int i = 1; i < args.Length; i++)
            {
                string[] pair = args[i].Split(new[] { ':' }, 2);
                AppServerService.Users[pair[0]] = pair[1];
            }
            string address = "net.tcp://127.0.0.1:" + args[0] + "/";
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), address);
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ArraySerializerBehavior(operation));
            }
            host.Description.Behaviors.Add(new FaultBehavior());
            // A COM client may leave its sessions open, and each holds a call and a pool thread: the
            // defaults would stop the server after a few of them.
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1000, MaxConcurrentCalls = 1000 });
            ThreadPool.SetMinThreads(1000, 1000);
            host.Open();
            Console.WriteLine("Listening at " + address);
            while (Console.ReadLine() != null) { }
            host.Close();
        }
    }

    // Mono's host ignores ServiceKnownType for object parameters and results that hold object[]:
    // this serializer gives every operation object[] as a known type.
    class ArraySerializerBehavior : DataContractSerializerOperationBehavior
    {
        static readonly Type[] Known = { typeof(object[]) };

        public ArraySerializerBehavior(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, Known);
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, Known);
        }
    }

    // Mono's fault replies carry no RelatesTo header, so the client never matches them: this
    // handler builds each fault itself, related to the message that caused it.
    class FaultBehavior : IServiceBehavior, IErrorHandler
    {
        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }

        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}
