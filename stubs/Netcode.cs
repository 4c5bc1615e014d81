// Stand-in for Unity Netcode and Unity.Collections: no network. A named message sent from this
// computer goes on CustomMessagingManager.Sent, the wire that the host's part reads as the other
// computers; one from another computer is handed to Receive with its sender's id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }
}

namespace Unity.Netcode
{
    public enum NetworkDelivery { Unreliable, UnreliableSequenced, Reliable, ReliableSequenced, ReliableFragmentedSequenced }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; set; }

        public bool IsServer;
        public bool IsListening;
        public ulong LocalClientId;
        public IReadOnlyList<ulong> ConnectedClientsIds = new List<ulong>();
        public CustomMessagingManager CustomMessagingManager = new CustomMessagingManager();
    }

    public class SentMessage
    {
        public string Name;
        public ulong[] To;
        public byte[] Payload;
    }

    public class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

        readonly Dictionary<string, HandleNamedMessageDelegate> _handlers = new Dictionary<string, HandleNamedMessageDelegate>();
        public readonly List<SentMessage> Sent = new List<SentMessage>();

        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate handler) => _handlers[name] = handler;
        public void UnregisterNamedMessageHandler(string name) => _handlers.Remove(name);

        public void SendNamedMessage(string name, ulong clientId, FastBufferWriter writer, NetworkDelivery delivery = NetworkDelivery.ReliableSequenced)
            => SendNamedMessage(name, new[] { clientId }, writer, delivery);

        public void SendNamedMessage(string name, IReadOnlyList<ulong> clientIds, FastBufferWriter writer, NetworkDelivery delivery = NetworkDelivery.ReliableSequenced)
            => Sent.Add(new SentMessage { Name = name, To = new List<ulong>(clientIds).ToArray(), Payload = writer.ToArray() });

        // A message from another computer arrives; one with no handler is dropped.
        public void Receive(string name, ulong sender, byte[] payload)
        {
            if (_handlers.TryGetValue(name, out HandleNamedMessageDelegate h)) h(sender, new FastBufferReader(payload));
        }
    }

    // A string is written as its UTF-8 length (int) and bytes.
    public class FastBufferWriter : IDisposable
    {
        readonly MemoryStream _bytes;

        public FastBufferWriter(int size, Collections.Allocator allocator, int maxSize = -1) { _bytes = new MemoryStream(size); }

        public static int GetWriteSize(string s) => sizeof(int) + Encoding.UTF8.GetByteCount(s);

        public void WriteValueSafe(string s)
        {
            byte[] b = Encoding.UTF8.GetBytes(s);
            _bytes.Write(BitConverter.GetBytes(b.Length), 0, sizeof(int));
            _bytes.Write(b, 0, b.Length);
        }

        public byte[] ToArray() => _bytes.ToArray();
        public void Dispose() { }
    }

    public class FastBufferReader
    {
        readonly byte[] _data;
        int _pos;

        public FastBufferReader(byte[] data) { _data = data; }

        public void ReadValueSafe(out string s)
        {
            int n = BitConverter.ToInt32(_data, _pos);
            s = Encoding.UTF8.GetString(_data, _pos + sizeof(int), n);
            _pos += sizeof(int) + n;
        }
    }

    public class NetworkList<T>
    {
        readonly List<T> _items = new List<T>();
        public int Count => _items.Count;
        public T this[int index] => _items[index];
        public void Add(T item) => _items.Add(item);
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
    }
}
