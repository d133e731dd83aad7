using System;
using System.Collections.Generic;
using DRARAVAN.Reflection;
using Microsoft.Xna.Framework.Net;

namespace DRARAVAN.Net
{
    /// <summary>
    /// A network message. Each concrete message type of the registered assemblies gets an id, the
    /// same on every machine; DoSend writes that id and the message's data, and the receiving side
    /// creates a new message of that type, reads it back and sets its sender.
    /// </summary>
    public abstract class Message
    {
        private static List<Type> _types;
        private static Dictionary<Type, short> _ids;
        private static int _typesVersion = -1;
        private static PacketWriter _writer = new PacketWriter();

        /// <summary>
        /// The gamer who sent the message, as the receiving session sees it.
        /// </summary>
        public NetworkGamer Sender { get; private set; }

        public abstract SendDataOptions SendDataOptions { get; }

        protected abstract void SendData(PacketWriter writer);

        protected abstract void RecieveData(PacketReader reader);

        protected void DoSend(LocalNetworkGamer from)
        {
            _writer.Write(GetId(GetType()));
            SendData(_writer);
            from.SendData(_writer, SendDataOptions);
        }

        /// <summary>
        /// Reads a message from a packet, or returns null for an unknown id.
        /// </summary>
        public static Message Receive(PacketReader reader, NetworkGamer sender)
        {
            short id = reader.ReadInt16();
            List<Type> types = GetTypes();
            if (id < 0 || id >= types.Count)
            {
                return null;
            }
            Message message = (Message)Activator.CreateInstance(types[id], true);
            message.RecieveData(reader);
            message.Sender = sender;
            return message;
        }

        private static short GetId(Type type)
        {
            GetTypes();
            return _ids[type];
        }

        private static List<Type> GetTypes()
        {
            if (_typesVersion != ReflectionTools.Version)
            {
                _typesVersion = ReflectionTools.Version;
                _types = ReflectionTools.FindSubclasses(typeof(Message));
                _ids = new Dictionary<Type, short>();
                for (int i = 0; i < _types.Count; i++)
                {
                    _ids[_types[i]] = (short)i;
                }
            }
            return _types;
        }
    }
}
