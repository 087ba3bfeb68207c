// Stand-in for UNET's messages (the engine is not available here): MessageBase's default Serialize/Deserialize
// writes the public fields in declaration order, as the engine's code generator does (int/uint/enum packed,
// arrays as a UInt16 count and the elements, nested classes field by field, GameObjects by netId).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { FieldCodec.WriteFields(writer, this, GetType()); }
        public virtual void Deserialize(NetworkReader reader) { FieldCodec.ReadFields(reader, this, GetType()); }
    }

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;

        /// <summary>
        /// UNET's NetworkMessage also has a channelId field and a ReadMessage overload that fills a
        /// message passed in; neither exists here.
        /// </summary>
        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new() { var m = new TMsg(); m.Deserialize(reader); return m; }
    }

    /// <summary>
    /// Only these ids are defined here; UNET's MsgType also has others, such as Error and
    /// RemovePlayer.
    /// </summary>
    public class MsgType
    {
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Ready = 35;
        public const short NotReady = 36;
        public const short AddPlayer = 37;
        public const short LobbyReadyToBegin = 43;
        public const short LobbyAddPlayerFailed = 45;
    }

    /// <summary>
    /// Writes only the controller id. UNET's AddPlayerMessage also carries the bytes of the
    /// optional extra message that ClientScene.AddPlayer can attach, and that overload of AddPlayer
    /// is absent here.
    /// </summary>
    class AddPlayerMessage : MessageBase { public short playerControllerId; public override void Serialize(NetworkWriter w) { w.Write(playerControllerId); } public override void Deserialize(NetworkReader r) { playerControllerId = r.ReadInt16(); } }
    class LobbyReadyToBeginMessage : MessageBase { public byte slotId; public bool readyState; }

    static class FieldCodec
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] Fields(Type t)
        {
            if (cache.TryGetValue(t, out var f)) return f;
            var chain = new List<Type>();
            for (Type x = t; x != null && x != typeof(object) && x != typeof(MessageBase); x = x.BaseType) chain.Insert(0, x);
            f = chain.SelectMany(x => x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
                    .Where(fi => !fi.IsNotSerialized && !fi.IsInitOnly).OrderBy(fi => fi.MetadataToken)).ToArray();
            return cache[t] = f;
        }

        internal static void WriteFields(NetworkWriter w, object obj, Type t)
        {
            foreach (var f in Fields(t)) Write(w, obj == null ? null : f.GetValue(obj), f.FieldType);
        }
        internal static void ReadFields(NetworkReader r, object obj, Type t)
        {
            foreach (var f in Fields(t)) f.SetValue(obj, Read(r, f.FieldType));
        }

        static void Write(NetworkWriter w, object v, Type t)
        {
            if (t.IsEnum) { t = Enum.GetUnderlyingType(t); v = v == null ? null : Convert.ChangeType(v, t); }
            if (t == typeof(int)) w.WritePackedUInt32((uint)(int)(v ?? 0));
            else if (t == typeof(uint)) w.WritePackedUInt32((uint)(v ?? 0u));
            else if (t == typeof(short)) w.Write((short)(v ?? (short)0));
            else if (t == typeof(byte)) w.Write((byte)(v ?? (byte)0));
            else if (t == typeof(float)) w.Write((float)(v ?? 0f));
            else if (t == typeof(bool)) w.Write((bool)(v ?? false));
            else if (t == typeof(string)) w.Write((string)v);
            else if (t == typeof(Vector3)) w.Write((Vector3)(v ?? Vector3.zero));
            else if (t == typeof(Quaternion)) w.Write((Quaternion)(v ?? Quaternion.identity));
            else if (t == typeof(NetworkInstanceId)) w.Write((NetworkInstanceId)(v ?? NetworkInstanceId.Invalid));
            else if (t == typeof(GameObject)) w.Write((GameObject)v);
            else if (t == typeof(byte[])) w.WriteBytesFull((byte[])v);
            else if (t.IsArray)
            {
                var a = (Array)v;
                if (a == null) { w.Write((ushort)0); return; }
                w.Write((ushort)a.Length);
                foreach (object e in a) Write(w, e, t.GetElementType());
            }
            else if (typeof(MessageBase).IsAssignableFrom(t)) ((MessageBase)(v ?? Activator.CreateInstance(t))).Serialize(w);
            else if ((t.IsClass || (t.IsValueType && !t.IsPrimitive)) && !typeof(Object).IsAssignableFrom(t)) WriteFields(w, v, t);
            else throw new NotSupportedException("MessageBase stand-in: no serializer for field type " + t);
        }

        static object Read(NetworkReader r, Type t)
        {
            if (t.IsEnum) return Enum.ToObject(t, Read(r, Enum.GetUnderlyingType(t)));
            if (t == typeof(int)) return (int)r.ReadPackedUInt32();
            if (t == typeof(uint)) return r.ReadPackedUInt32();
            if (t == typeof(short)) return r.ReadInt16();
            if (t == typeof(byte)) return r.ReadByte();
            if (t == typeof(float)) return r.ReadSingle();
            if (t == typeof(bool)) return r.ReadBoolean();
            if (t == typeof(string)) return r.ReadString();
            if (t == typeof(Vector3)) return r.ReadVector3();
            if (t == typeof(Quaternion)) return r.ReadQuaternion();
            if (t == typeof(NetworkInstanceId)) return r.ReadNetworkId();
            if (t == typeof(GameObject)) return r.ReadGameObject();
            if (t == typeof(byte[])) return r.ReadBytesAndSize();
            if (t.IsArray)
            {
                int n = r.ReadUInt16();
                var a = Array.CreateInstance(t.GetElementType(), n);
                for (int i = 0; i < n; i++) a.SetValue(Read(r, t.GetElementType()), i);
                return a;
            }
            if (typeof(MessageBase).IsAssignableFrom(t)) { var m = (MessageBase)Activator.CreateInstance(t); m.Deserialize(r); return m; }
            if ((t.IsClass || (t.IsValueType && !t.IsPrimitive)) && !typeof(Object).IsAssignableFrom(t))
            {
                object o = Activator.CreateInstance(t);
                ReadFields(r, o, t);
                return o;
            }
            throw new NotSupportedException("MessageBase stand-in: no deserializer for field type " + t);
        }
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class EmptyMessage : MessageBase
    {
        public override void Serialize(NetworkWriter writer) { }
        public override void Deserialize(NetworkReader reader) { }
    }
}
