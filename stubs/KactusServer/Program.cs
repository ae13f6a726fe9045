// Stand-in for the Kactus application server: hosts IAppServerContract over net.tcp under Mono
// and answers each call from an in-memory SQLite database. Not a rebuild of Kactus.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using KNmMpfieBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KactusServer
{
    public static class Program
    {
        public static readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        public static SqliteConnection Db;

        // usage: KactusServer.exe PORT USER=PASSWORD...
        public static void Main(string[] args)
        {
            for (int i = 1; i < args.Length; i++)
            {
                int eq = args[i].IndexOf('=');
                Users[args[i].Substring(0, eq)] = args[i].Substring(eq + 1);
            }
            Db = new SqliteConnection("Data Source=:memory:");
            Db.Open();
            Query("CREATE TABLE programas(codigo, ruta); CREATE TABLE salidas(programa, usuario, empresa)", null);

            var host = new ServiceHost(typeof(AppServer));
            var endpoint = host.AddServiceEndpoint(typeof(IAppServerContract), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + args[0] + "/KNmMpfieWCF");
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
            }
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(new FaultReplyHandler());
            Console.WriteLine("KactusServer listening on " + endpoint.Address);
            Console.In.ReadToEnd();
            host.Close();
        }

        // Runs sql with args bound to its parameters in order; returns its rows, and its column names in columns.
        public static List<object[]> Query(string sql, object[] args, List<string> columns = null)
        {
            lock (Db)
            using (var command = new SqliteCommand(sql, Db))
            {
                foreach (var arg in args ?? new object[0])
                    command.Parameters.Add(new SqliteParameter { Value = arg });
                using (var reader = command.ExecuteReader())
                {
                    for (int i = 0; columns != null && i < reader.FieldCount; i++)
                        columns.Add(reader.GetName(i));
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        for (int i = 0; i < row.Length; i++)
                            if (row[i] is DBNull) row[i] = null;
                        rows.Add(row);
                    }
                    return rows;
                }
            }
        }
    }

    // Mono's formatter reads an operation's known types only for the Begin/End pattern:
    // this serializer behavior hands them on for the synchronous operations too.
    public class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
    {
        readonly OperationDescription operation;

        public KnownTypesSerializerBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, operation.KnownTypes);
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, operation.KnownTypes);
        }
    }

    // Mono's dispatcher sends a fault without RelatesTo, so the client never matches it to its request,
    // and with a fixed text in place of the exception's: this sends the exception's text as the reply.
    public class FaultReplyHandler : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (OperationContext.Current == null) // an error outside any operation: no request to answer
                return;
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), (string)null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}
