// Small working replacement of the MLAPI networking library: players and RPCs over TCP between programs on this machine.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using MLAPI.Messaging;
using MLAPI.Transports.UNET;
using UnityEngine;

namespace MLAPI
{
    public class SocketTasks
    {
        public bool Success;
    }

    class Connection
    {
        public ulong id;
        public TcpClient tcp;

        public void Send(byte[] message)
        {
            try
            {
                var stream = tcp.GetStream();
                stream.Write(BitConverter.GetBytes(message.Length));
                stream.Write(message);
            }
            catch (Exception)
            {
            }
        }
    }

    public class NetworkingManager : MonoBehaviour
    {
        /// <summary>
        /// These message kinds, length-framed over TCP, are this stub's own format, so only
        /// programs running this stub can talk to each other; real MLAPI uses its transport's
        /// protocol.
        /// </summary>
        const byte Hello = 1, Spawn = 2, Despawn = 3, Rpc = 4;
        public static NetworkingManager Singleton => FindObjectOfType<NetworkingManager>();
        public Func<GameObject> PlayerPrefab;
        public event Action OnServerStarted;
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public ulong LocalClientId { get; private set; }
        internal Dictionary<ulong, NetworkedObject> SpawnedObjects = new Dictionary<ulong, NetworkedObject>();
        Dictionary<ulong, Connection> clients = new Dictionary<ulong, Connection>();
        ConcurrentQueue<(Connection from, byte[] message)> inbox = new ConcurrentQueue<(Connection, byte[])>();
        TcpListener listener;
        Connection server;
        ulong nextClientId = 1, nextNetworkId = 1;

        public SocketTasks StartHost()
        {
            var started = StartServer();
            IsClient = true;
            LocalClientId = 0;
            SpawnPlayer(0);
            return started;
        }

        public SocketTasks StartClient()
        {
            var transport = GetComponent<UnetTransport>();
            var tcp = new TcpClient();
            try
            {
                // Connects synchronously, waits up to 3 s and reports failure at once; real
                // MLAPI's StartClient returns before the connection is made.
                tcp.ConnectAsync(IPAddress.Parse(transport.ConnectAddress), transport.ConnectPort).Wait(3000);
            }
            catch (Exception)
            {
            }
            if (!tcp.Connected)
            {
                tcp.Dispose();
                return new SocketTasks();
            }
            server = new Connection { tcp = tcp };
            IsClient = true;
            LocalClientId = ulong.MaxValue;
            Read(server);
            return new SocketTasks { Success = true };
        }

        public void StopHost() => StopServer();

        public void StopServer()
        {
            listener?.Stop();
            foreach (var c in clients.Values)
                c.tcp.Close();
            StopClient();
        }

        public void StopClient()
        {
            server?.tcp.Close();
            listener = null;
            server = null;
            clients.Clear();
            inbox.Clear();
            IsServer = IsClient = false;
            foreach (var o in SpawnedObjects.Values)
                Destroy(o.gameObject);
            SpawnedObjects.Clear();
        }

        public SocketTasks StartServer()
        {
            listener = new TcpListener(IPAddress.Any, GetComponent<UnetTransport>().ServerListenPort);
            listener.Start();
            IsServer = true;
            var accepting = listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var c = new Connection { tcp = accepting.AcceptTcpClient() };
                        inbox.Enqueue((c, new byte[0]));
                        Read(c);
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            OnServerStarted?.Invoke();
            return new SocketTasks { Success = true };
        }

        void Read(Connection c)
        {
            new Thread(() =>
            {
                try
                {
                    var reader = new BinaryReader(c.tcp.GetStream());
                    while (true)
                    {
                        int length = reader.ReadInt32();
                        inbox.Enqueue((c, reader.ReadBytes(length)));
                    }
                }
                catch (Exception)
                {
                    inbox.Enqueue((c, null));
                }
            }) { IsBackground = true }.Start();
        }

        static byte[] Message(byte kind, params ulong[] values)
        {
            var stream = new MemoryStream();
            stream.WriteByte(kind);
            foreach (var v in values)
                stream.Write(BitConverter.GetBytes(v));
            return stream.ToArray();
        }

        void Broadcast(byte[] message)
        {
            foreach (var c in clients.Values)
                c.Send(message);
        }

        void SpawnPlayer(ulong owner)
        {
            ulong id = nextNetworkId++;
            Create(id, owner);
            Broadcast(Message(Spawn, id, owner));
        }

        void Create(ulong id, ulong owner)
        {
            // Every spawn builds the player prefab, so every networked object here is a player;
            // real MLAPI spawns prefabs of any kind.
            var o = PlayerPrefab().GetComponent<NetworkedObject>();
            o.NetworkId = id;
            o.OwnerClientId = owner;
            SpawnedObjects[id] = o;
        }

        void Remove(ulong id)
        {
            Destroy(SpawnedObjects[id].gameObject);
            SpawnedObjects.Remove(id);
        }

        void Update()
        {
            while (inbox.TryDequeue(out var e))
            {
                try
                {
                    if (e.from == server && server != null)
                    {
                        FromServer(e.message);
                    }
                    else if (IsServer)
                    {
                        FromClient(e.from, e.message);
                    }
                }
                catch (Exception x)
                {
                    print(x.InnerException ?? x);
                }
            }
        }

        void FromServer(byte[] message)
        {
            if (message == null)
            {
                StopClient();
                return;
            }
            var r = new BinaryReader(new MemoryStream(message));
            switch (r.ReadByte())
            {
                case Hello:
                    LocalClientId = r.ReadUInt64();
                    break;
                case Spawn:
                    Create(r.ReadUInt64(), r.ReadUInt64());
                    break;
                case Despawn:
                    Remove(r.ReadUInt64());
                    break;
                case Rpc:
                    Receive(r, 0, false);
                    break;
            }
        }

        void FromClient(Connection c, byte[] message)
        {
            if (message == null)
            {
                if (clients.Remove(c.id))
                {
                    foreach (var o in SpawnedObjects.Values.Where(o => o.OwnerClientId == c.id).ToArray())
                    {
                        Remove(o.NetworkId);
                        Broadcast(Message(Despawn, o.NetworkId));
                    }
                }
            }
            else if (message.Length == 0)
            {
                c.id = nextClientId++;
                clients[c.id] = c;
                c.Send(Message(Hello, c.id));
                foreach (var o in SpawnedObjects.Values)
                    c.Send(Message(Spawn, o.NetworkId, o.OwnerClientId));
                SpawnPlayer(c.id);
            }
            else if (clients.ContainsKey(c.id))
            {
                var r = new BinaryReader(new MemoryStream(message));
                r.ReadByte();
                Receive(r, c.id, true);
            }
        }

        void Receive(BinaryReader r, ulong sender, bool toServer)
        {
            if (!SpawnedObjects.TryGetValue(r.ReadUInt64(), out var o))
                return;
            string type = r.ReadString(), method = r.ReadString();
            var b = o.gameObject.components.OfType<NetworkedBehaviour>().First(x => x.GetType().Name == type);
            var m = Engine.Find(b.GetType(), method);
            var server = m.GetCustomAttribute<ServerRPC>();
            if (toServer ? server != null && (!server.RequireOwnership || o.OwnerClientId == sender) : m.GetCustomAttribute<ClientRPC>() != null)
                Invoke(b, m, sender, r.ReadBytes(r.ReadInt32()));
        }

        static void Invoke(NetworkedBehaviour b, MethodInfo m, ulong sender, byte[] data)
        {
            var r = new BinaryReader(new MemoryStream(data));
            // Only two RPC shapes are handled here, one Vector3 or a sender id plus a stream; real
            // MLAPI also accepts other parameter types.
            m.Invoke(b, m.GetParameters()[0].ParameterType == typeof(Vector3) ? new object[] { new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()) } : new object[] { sender, r.BaseStream });
        }

        static byte[] RpcMessage(NetworkedBehaviour b, MethodInfo m, byte[] data)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(Rpc);
            w.Write(b.NetworkedObject.NetworkId);
            w.Write(b.GetType().Name);
            w.Write(m.Name);
            w.Write(data.Length);
            w.Write(data);
            return stream.ToArray();
        }

        internal void ServerRpc(NetworkedBehaviour b, MethodInfo m, byte[] data)
        {
            if (IsServer)
            {
                Invoke(b, m, LocalClientId, data);
            }
            else
            {
                server?.Send(RpcMessage(b, m, data));
            }
        }

        internal void ClientRpc(NetworkedBehaviour b, MethodInfo m, byte[] data, ulong? except)
        {
            if (!IsServer)
                return;
            var message = RpcMessage(b, m, data);
            foreach (var c in clients.Values.Where(c => c.id != except))
                c.Send(message);
            if (IsHost && except != LocalClientId)
                Invoke(b, m, 0, data);
        }
    }

    public class NetworkedObject : MonoBehaviour
    {
        public ulong NetworkId { get; internal set; }
        public ulong OwnerClientId { get; internal set; }
        public bool IsLocalPlayer => NetworkingManager.Singleton is NetworkingManager n && n.IsClient && OwnerClientId == n.LocalClientId;
    }

    public class NetworkedBehaviour : MonoBehaviour
    {
        static NetworkingManager Manager => NetworkingManager.Singleton;
        public NetworkedObject NetworkedObject => GetComponent<NetworkedObject>();
        public bool IsLocalPlayer => NetworkedObject is NetworkedObject o && o.IsLocalPlayer;
        /// <summary>
        /// The same as IsLocalPlayer here. In MLAPI, IsOwner holds for any owned object, while
        /// IsLocalPlayer also needs the object to be the player object.
        /// </summary>
        public bool IsOwner => IsLocalPlayer;
        public bool IsServer => Manager is NetworkingManager m && m.IsServer;
        public bool IsClient => Manager is NetworkingManager m && m.IsClient;
        public bool IsHost => Manager is NetworkingManager m && m.IsHost;

        static byte[] Bytes(Stream stream) => ((MemoryStream)stream).ToArray();

        static byte[] Bytes(Vector3 v) => new[] { v.x, v.y, v.z }.SelectMany(BitConverter.GetBytes).ToArray();

        /// <summary>
        /// The channel is ignored: everything goes over the one ordered TCP connection, whatever
        /// channel MLAPI would use.
        /// </summary>
        public void InvokeServerRpcPerformance(Action<ulong, Stream> method, Stream stream, string channel = null) => Manager.ServerRpc(this, method.Method, Bytes(stream));

        public void InvokeClientRpcOnEveryonePerformance(Action<ulong, Stream> method, Stream stream, string channel = null) => Manager.ClientRpc(this, method.Method, Bytes(stream), null);

        public void InvokeClientRpcOnEveryoneExceptPerformance(Action<ulong, Stream> method, ulong clientIdToIgnore, Stream stream, string channel = null) =>
            Manager.ClientRpc(this, method.Method, Bytes(stream), clientIdToIgnore);

        public void InvokeServerRpc(Action<Vector3> method, Vector3 v, string channel = null) => Manager.ServerRpc(this, method.Method, Bytes(v));

        public void InvokeClientRpcOnEveryone(Action<Vector3> method, Vector3 v, string channel = null) => Manager.ClientRpc(this, method.Method, Bytes(v), null);
    }
}

namespace MLAPI.Prototyping
{
    public class NetworkedTransform : NetworkedBehaviour
    {
        void FixedUpdate()
        {
            // Sends the position on every fixed step, with none of the send rate, distance
            // threshold or interpolation of MLAPI's NetworkedTransform.
            if (IsOwner)
                InvokeServerRpc(ServerMove, transform.position);
        }

        [ServerRPC]
        void ServerMove(Vector3 position) => InvokeClientRpcOnEveryone(ClientMove, position);

        [ClientRPC]
        void ClientMove(Vector3 position)
        {
            if (!IsOwner)
                transform.position = position;
        }
    }
}

namespace MLAPI.Messaging
{
    public class ServerRPC : Attribute
    {
        public bool RequireOwnership = true;
    }

    public class ClientRPC : Attribute
    {
    }
}

namespace MLAPI.Serialization.Pooled
{
    public class PooledBitStream : MemoryStream
    {
        /// <summary>
        /// Makes a new stream on every call; nothing is pooled or returned.
        /// </summary>
        public static PooledBitStream Get() => new PooledBitStream();
    }

    public class PooledBitWriter : IDisposable
    {
        BinaryWriter writer;
        public static PooledBitWriter Get(Stream stream) => new PooledBitWriter { writer = new BinaryWriter(stream, Encoding.UTF8, true) };
        public void WriteByte(byte value) => writer.Write(value);
        /// <summary>
        /// A bool takes a whole byte here, where MLAPI packs bits.
        /// </summary>
        public void WriteBit(bool bit) => writer.Write(bit);
        public void WriteInt16(short value) => writer.Write(value);

        public void WriteByteArray(byte[] value)
        {
            writer.Write(value.Length);
            writer.Write(value);
        }

        public void Dispose() => writer.Dispose();
    }

    public class PooledBitReader : IDisposable
    {
        BinaryReader reader;
        public static PooledBitReader Get(Stream stream) => new PooledBitReader { reader = new BinaryReader(stream, Encoding.UTF8, true) };
        public byte ReadByte() => reader.ReadByte();
        public bool ReadBit() => reader.ReadBoolean();
        public short ReadInt16() => reader.ReadInt16();
        /// <summary>
        /// readTo and knownLength are ignored: the length is always read from the stream, and a new
        /// array is returned.
        /// </summary>
        public byte[] ReadByteArray(byte[] readTo = null, long knownLength = -1) => reader.ReadBytes(reader.ReadInt32());
        public void Dispose() => reader.Dispose();
    }
}

namespace MLAPI.Transports
{
}

namespace MLAPI.Logging
{
}

namespace MLAPI.Transports.UNET
{
    public class UnetTransport : MonoBehaviour
    {
        public string ConnectAddress = "127.0.0.1";
        public int ConnectPort = 7777;
        public int ServerListenPort = 7777;
    }
}
