/*
 * Serializes game data for UNET messages: PlayerState as five fields in a fixed order, and
 * saveData2 as nine length-prefixed arrays, each with a reader that must consume fields in exactly
 * the order its writer emits them. Every array is framed as a UInt16 count followed by its
 * elements, with Int32 values packed as unsigned integers and floats written as raw singles. A
 * null array and an empty one both go out as count 0, and readers return a new empty array in that
 * case, so null never survives a round trip. Several writers are identical copies of each other.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
namespace Unity
{
    [System.Runtime.InteropServices.StructLayout (System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class GeneratedNetworkCode
    {
        public GeneratedNetworkCode()
        {
        }
        /// <summary>
        /// The object initializer's member order sets the read order: position, platform, rotation,
        /// then the two times, matching _WritePlayerState_BattlePlayerSync field for field;
        /// swapping either side shifts every later field.
        /// </summary>
        public static BattlePlayerSync.PlayerState _ReadPlayerState_BattlePlayerSync(NetworkReader reader)
        {  return new BattlePlayerSync.PlayerState(){relativePosition=reader.ReadVector3(), relativePlatform=reader.ReadGameObject(), worldRotation=reader.ReadQuaternion(), timeFromClient=(int)reader.ReadPackedUInt32(), timeFromServer=(int)reader.ReadPackedUInt32()};
        }

        public static void _WritePlayerState_BattlePlayerSync(NetworkWriter writer, BattlePlayerSync.PlayerState value)
        {
        	writer.Write(value.relativePosition);
        	// The platform goes through the writer's GameObject overload, which UNET encodes as
        	// the object's network identity rather than its contents.
        	writer.Write(value.relativePlatform);
        	writer.Write(value.worldRotation);
        	// Ints are cast to uint for packing, where small values take fewer bytes; a negative
        	// time such as -1 becomes 4294967295, takes the longest form, and the reader's cast
        	// back to int restores -1.
        	writer.WritePackedUInt32((uint) value.timeFromClient);
        	writer.WritePackedUInt32((uint) value.timeFromServer);
        
        }
        public static System.Int32[] _ReadArrayInt32_None(NetworkReader reader)
        {
            // The count is a UInt16, so it can describe 0 to 65535 elements; a zero count returns
            // a new empty array, never null.
            int n = reader.ReadUInt16();
            if (n == 0)
            {
            	return new System.Int32[0];
            }
            var output = new System.Int32[n];
            for (int i = 0; i < n; i++)
            {
                output[i] = (System.Int32)reader.ReadPackedUInt32();
            }
            return output;
        }

        public static void _WriteArrayInt32_None(NetworkWriter writer, System.Int32[] value)
        {
            // Null is written as count 0, the same bytes as an empty array, so the reader cannot
            // tell the two apart and gives back an empty array.
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            
            for (UInt16 i = 0; i < value.Length; i++)
            {
                // Each element is reinterpreted as unsigned before packing; the reader's Int32
                // cast undoes it bit for bit.
                writer.WritePackedUInt32((UInt32)value[i]);
            }
        }
        
        /// <summary>
        /// Same behaviour as _WriteArrayInt32_None, byte for byte.
        /// </summary>
        public static void _WriteArrayInt32_None1(NetworkWriter writer, System.Int32[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            
            for (UInt16 i = 0; i < value.Length; i++)
            {
                writer.WritePackedUInt32((UInt32)value[i]);
            }
        }

        /// <summary>
        /// Floats are read as raw four-byte singles with no packing, so a float array costs 2 + 4 ×
        /// count bytes.
        /// </summary>
        public static System.Single[] _ReadArraySingle_None(NetworkReader reader)
        {
            int n = reader.ReadUInt16();
            if (n == 0)
            {
            	return new System.Single[0];
            }
            var output = new System.Single[n];
            for (int i = 0; i < n; i++)
            {
                output[i] = reader.ReadSingle();
            }
            return output;
        }
        /// <summary>
        /// The field order here, objID, the four rotation components, the three position
        /// components, then savedWeaponGroups, must stay in step with _WritesaveData2_None, since
        /// nothing in the stream marks where one array ends except its count.
        /// </summary>
        public static saveData2 _ReadsaveData2_None(NetworkReader reader)
        {  return new saveData2(){objID=_ReadArrayInt32_None(reader), rotx=_ReadArraySingle_None(reader), roty=_ReadArraySingle_None(reader), rotz=_ReadArraySingle_None(reader), rotw=_ReadArraySingle_None(reader), posx=_ReadArraySingle_None(reader), posy=_ReadArraySingle_None(reader), posz=_ReadArraySingle_None(reader), savedWeaponGroups=_ReadArrayInt32_None(reader)};
        }

        
        /// <summary>
        /// Same behaviour as the other Int32 array writers; _WritesaveData2_None uses it for objID.
        /// </summary>
        public static void _WriteArrayInt32_None2(NetworkWriter writer, System.Int32[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            
            for (UInt16 i = 0; i < value.Length; i++)
            {
                writer.WritePackedUInt32((UInt32)value[i]);
            }
        }

        /// <summary>
        /// This writer and _WriteArraySingle_None1 through None6 behave identically: count 0 for
        /// null, otherwise a UInt16 count followed by the raw floats.
        /// </summary>
        public static void _WriteArraySingle_None(NetworkWriter writer, System.Single[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            
            for (UInt16 i = 0; i < value.Length; i++)
            {
                writer.Write(value[i]);
            }
        }
        
        public static void _WriteArraySingle_None1(NetworkWriter writer, System.Single[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            
            for (UInt16 i = 0; i < value.Length; i++)
            {
                writer.Write(value[i]);
            }
        }
        
        public static void _WriteArraySingle_None2(NetworkWriter writer, System.Single[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            
            for (UInt16 i = 0; i < value.Length; i++)
            {
                writer.Write(value[i]);
            }
        }

        public static void _WriteArraySingle_None3(NetworkWriter writer, System.Single[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            
            for (UInt16 i = 0; i < value.Length; i++)
            {
                writer.Write(value[i]);
            }
        }

        public static void _WriteArraySingle_None4(NetworkWriter writer, System.Single[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            
            for (UInt16 i = 0; i < value.Length; i++)
            {
                writer.Write(value[i]);
            }
        }
        
        public static void _WriteArraySingle_None5(NetworkWriter writer, System.Single[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            
            for (UInt16 i = 0; i < value.Length; i++)
            {
                writer.Write(value[i]);
            }
        }
        
        public static void _WriteArraySingle_None6(NetworkWriter writer, System.Single[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            
            for (UInt16 i = 0; i < value.Length; i++)
            {
                writer.Write(value[i]);
            }
        }
        /// <summary>
        /// Same as the other Int32 array writers; used for savedWeaponGroups.
        /// </summary>
        public static void _WriteArrayInt32_None3(NetworkWriter writer, System.Int32[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            
            for (UInt16 i = 0; i < value.Length; i++)
            {
                writer.WritePackedUInt32((UInt32)value[i]);
            }
        }

        /// <summary>
        /// Writes the nine arrays with no overall header, so the size depends only on the counts:
        /// for three parts, each of the seven float arrays takes 2 + 3 × 4 = 14 bytes, 98 in total,
        /// plus the two packed int arrays.
        /// </summary>
        public static void _WritesaveData2_None(NetworkWriter writer, saveData2 value)
        {
            _WriteArrayInt32_None2(writer, value.objID);
            _WriteArraySingle_None(writer, value.rotx);
            _WriteArraySingle_None1(writer, value.roty);
            _WriteArraySingle_None2(writer, value.rotz);
            _WriteArraySingle_None3(writer, value.rotw);
            _WriteArraySingle_None4(writer, value.posx);
            _WriteArraySingle_None5(writer, value.posy);
            _WriteArraySingle_None6(writer, value.posz);
            _WriteArrayInt32_None3(writer, value.savedWeaponGroups);
        }
        /// <summary>
        /// Reads a count followed by that many network object references, one per element, using
        /// the same framing as the other arrays.
        /// </summary>
        public static UnityEngine.GameObject[] _ReadArrayGameObject_None(NetworkReader reader)
        {
            int n = reader.ReadUInt16();
            if (n == 0)
            {
            	return new UnityEngine.GameObject[0];
            }
            var output = new UnityEngine.GameObject[n];
            for (int i = 0; i < n; i++)
            {
                output[i] = reader.ReadGameObject();
            }
            return output;
        }

        /// <summary>
        /// Counterpart of _ReadArrayGameObject_None; each element goes through the same GameObject
        /// overload used for PlayerState's platform.
        /// </summary>
        public static void _WriteArrayGameObject_None(NetworkWriter writer, UnityEngine.GameObject[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            
            for (UInt16 i = 0; i < value.Length; i++)
            {
                writer.Write(value[i]);
            }
        }
        
        /// <summary>
        /// Same behaviour as the other Int32 array writers.
        /// </summary>
        public static void _WriteArrayInt32_None4(NetworkWriter writer, System.Int32[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            
            for (UInt16 i = 0; i < value.Length; i++)
            {
                writer.WritePackedUInt32((UInt32)value[i]);
            }
        }

    }
}
