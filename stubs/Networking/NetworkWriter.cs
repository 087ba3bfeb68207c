// Stand-in for UNET's NetworkWriter/NetworkReader (the engine is not available here): messages really are written
// to and read from bytes, little-endian, with Unity's packed-integer scheme; GameObjects travel as their netId.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        readonly MemoryStream buf = new MemoryStream();

        public NetworkWriter() { }
        public byte[] ToArray() { return buf.ToArray(); }

        public void Write(byte value) { buf.WriteByte(value); }
        void Le(ulong v, int n) { for (int i = 0; i < n; i++) buf.WriteByte((byte)(v >> (8 * i))); }
        public void Write(short value) { Le((ushort)value, 2); }
        public void Write(ushort value) { Le(value, 2); }
        public void Write(int value) { Le((uint)value, 4); }
        public void Write(uint value) { Le(value, 4); }
        public void Write(float value) { Le(BitConverter.SingleToUInt32Bits(value), 4); }
        public void Write(bool value) { buf.WriteByte((byte)(value ? 1 : 0)); }
        public void Write(string value)
        {
            if (value == null) { Write((ushort)0); return; }
            byte[] b = Encoding.UTF8.GetBytes(value);
            if (b.Length >= 32768) throw new IndexOutOfRangeException("Serialize(string) too long: " + value.Length);
            Write((ushort)b.Length);
            buf.Write(b, 0, b.Length);
        }
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }
        public void Write(GameObject value)
        {
            if (value == null) { WritePackedUInt32(0); return; }
            var uv = value.GetComponent<NetworkIdentity>();
            if (uv != null) { Write(uv.netId); return; }
            Debug.LogWarning("NetworkWriter " + value + " has no NetworkIdentity");
            WritePackedUInt32(0);
        }
        public void WriteBytesFull(byte[] buffer)
        {
            if (buffer == null) { Write((ushort)0); return; }
            // A buffer over 65535 bytes throws here, while UNET's writer logs an error for it and
            // writes nothing.
            if (buffer.Length > ushort.MaxValue) throw new IndexOutOfRangeException("NetworkWriter WriteBytesFull: buffer is too large (" + buffer.Length + ") bytes.");
            Write((ushort)buffer.Length);
            buf.Write(buffer, 0, buffer.Length);
        }

        public void WritePackedUInt32(uint value)
        {
            if (value <= 240) { Write((byte)value); return; }
            if (value <= 2287) { Write((byte)((value - 240) / 256 + 241)); Write((byte)((value - 240) % 256)); return; }
            if (value <= 67823) { Write((byte)249); Write((byte)((value - 2288) / 256)); Write((byte)((value - 2288) % 256)); return; }
            if (value <= 16777215) { Write((byte)250); Le(value, 3); return; }
            Write((byte)251); Le(value, 4);
        }
    }

    public class NetworkReader
    {
        readonly byte[] data;
        int pos;

        public NetworkReader(byte[] buffer) { data = buffer ?? new byte[0]; }

        public byte ReadByte()
        {
            if (pos >= data.Length) throw new IndexOutOfRangeException("NetworkReader:ReadByte out of range:" + this);
            return data[pos++];
        }
        ulong Le(int n) { ulong v = 0; for (int i = 0; i < n; i++) v |= (ulong)ReadByte() << (8 * i); return v; }
        public byte[] ReadBytes(int count)
        {
            if (count < 0 || pos + count > data.Length) throw new IndexOutOfRangeException("NetworkReader:ReadBytes out of range: (" + count + ") " + this);
            var b = new byte[count];
            Array.Copy(data, pos, b, 0, count);
            pos += count;
            return b;
        }
        public short ReadInt16() { return (short)Le(2); }
        public ushort ReadUInt16() { return (ushort)Le(2); }
        public int ReadInt32() { return (int)Le(4); }
        public uint ReadUInt32() { return (uint)Le(4); }
        public float ReadSingle() { return BitConverter.UInt32BitsToSingle((uint)Le(4)); }
        public bool ReadBoolean() { return ReadByte() == 1; }
        public string ReadString()
        {
            // A length of 32768 or more is read as it stands here, while UNET's ReadString throws
            // for it.
            ushort n = ReadUInt16();
            if (n == 0) return "";
            return Encoding.UTF8.GetString(ReadBytes(n));
        }
        public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }
        public Quaternion ReadQuaternion() { return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle()); }
        public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(ReadPackedUInt32()); }
        public GameObject ReadGameObject()
        {
            NetworkInstanceId id = ReadNetworkId();
            if (id.IsEmpty()) return null;
            GameObject go = NetworkServer.active ? NetworkServer.FindLocalObject(id) : ClientScene.FindLocalObject(id);
            if (go == null) Debug.Log("ReadGameObject netId:" + id + "go: null");
            return go;
        }
        public byte[] ReadBytesAndSize()
        {
            ushort n = ReadUInt16();
            return n == 0 ? new byte[0] : ReadBytes(n);
        }
        public uint ReadPackedUInt32()
        {
            byte a0 = ReadByte();
            if (a0 < 241) return a0;
            byte a1 = ReadByte();
            if (a0 <= 248) return (uint)(240 + 256 * (a0 - 241) + a1);
            byte a2 = ReadByte();
            if (a0 == 249) return (uint)(2288 + 256 * a1 + a2);
            uint v = a1 | ((uint)a2 << 8) | ((uint)ReadByte() << 16);
            if (a0 == 250) return v;
            if (a0 == 251) return v | ((uint)ReadByte() << 24);
            throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + a0);
        }
        public override string ToString() { return "NetworkReader sz:" + data.Length + " pos:" + pos; }
    }
}
