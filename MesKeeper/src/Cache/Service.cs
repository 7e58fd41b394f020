/*
 * Stores each cache entry as one file under the application path in data/cache, named by the key.
 * Numbers and booleans are stored as BitConverter bytes in machine byte order, and strings go
 * through Bytes and Text. Typed reads of a missing key return default(T), byte reads return an
 * empty array, and only the raw helper without a fallback throws.
 */
using Apewer;
using System;
using System.Text;

namespace MesKeeper.Cache
{
    internal class Service
    {
        /// <summary>
        /// Without onNotFound a missing file throws; with it, the fallback's result is returned and
        /// the disk is not touched further.
        /// </summary>
        private static byte[] ReadCache(string key, Func<byte[]> onNotFound = null)
        {
            if (key.IsEmpty()) { throw new ArgumentNullException("key"); }
            // Any key that SafeKey would change is refused, so the key is always used unchanged as
            // the file name.
            if (key.SafeKey() != key) { throw new ArgumentException("键中含有不允许的字符。"); }
            string path = StorageUtility.CombinePath(RuntimeUtility.ApplicationPath, "data", "cache", key);
            if (!StorageUtility.PathExists(path))
            {
                if (onNotFound == null) { throw new ArgumentException("键【" + key + "】不存在。"); }
                return onNotFound();
            }
            return StorageUtility.ReadFile(path);
        }

        private static void WriteCache(string key, byte[] data)
        {
            if (key.IsEmpty()) { throw new ArgumentNullException("key"); }
            if (key.SafeKey() != key) { throw new ArgumentException("键中含有不允许的字符。"); }
            string path = StorageUtility.CombinePath(RuntimeUtility.ApplicationPath, "data", "cache", key);
            // WriteFile reports failure through its return value, which is turned into an
            // exception here.
            if (!StorageUtility.WriteFile(path, data))
            {
                throw new Exception("保存失败。");
            }
        }

        /// <summary>
        /// The fallback returns null, so a missing key yields default(T): 0, false, or null for
        /// strings, never the not-found exception.
        /// </summary>
        private static T ReadCache<T>(string key, Func<byte[], T> convert)
        {
            byte[] data = ReadCache(key, () => null);
            if (data == null) { return default(T); }
            //
            return convert(data);
        }

        public byte[] ReadBytes(string key)
        {
            // A missing key gives an empty array instead of null.
            return ReadCache(key, () => new byte[0]);
        }

        public void WriteBytes(string key, byte[] value)
        {
            WriteCache(key, value);
        }

        public string ReadString(string key)
        {
            // Text decodes the bytes written by Bytes in WriteString.
            return ReadCache(key, x => x.Text());
        }

        public void WriteString(string key, string value)
        {
            WriteCache(key, value.Bytes());
        }

        public bool ReadBoolean(string key)
        {
            // Every typed read decodes from offset 0; a file shorter than the type throws
            // ArgumentException, and a longer one has its extra bytes ignored, so an 8-byte file
            // read as Int32 uses its first 4 bytes.
            return ReadCache(key, x => BitConverter.ToBoolean(x, 0));
        }

        public void WriteBoolean(string key, bool value)
        {
            // GetBytes(bool) yields a single byte, which ReadBoolean treats as true when it is
            // nonzero.
            WriteCache(key, BitConverter.GetBytes(value));
        }

        public System.Int16 ReadInt16(string key)
        {
            return ReadCache(key, x => BitConverter.ToInt16(x, 0));
        }

        public void WriteInt16(string key, System.Int16 value)
        {
            // Two bytes in machine byte order; on a little-endian machine 258 is stored as 02 01.
            WriteCache(key, BitConverter.GetBytes(value));
        }

        public int ReadInt32(string key)
        {
            return ReadCache(key, x => BitConverter.ToInt32(x, 0));
        }

        public void WriteInt32(string key, int value)
        {
            WriteCache(key, BitConverter.GetBytes(value));
        }

        public System.Int64 ReadInt64(string key)
        {
            return ReadCache(key, x => BitConverter.ToInt64(x, 0));
        }

        public void WriteInt64(string key, System.Int64 value)
        {
            WriteCache(key, BitConverter.GetBytes(value));
        }

        public System.UInt16 ReadUInt16(string key)
        {
            return ReadCache(key, x => BitConverter.ToUInt16(x, 0));
        }

        public void WriteUInt16(string key, System.UInt16 value)
        {
            WriteCache(key, BitConverter.GetBytes(value));
        }

        public uint ReadUInt32(string key)
        {
            return ReadCache(key, x => BitConverter.ToUInt32(x, 0));
        }

        public void WriteUInt32(string key, uint value)
        {
            WriteCache(key, BitConverter.GetBytes(value));
        }

        public System.UInt64 ReadUInt64(string key)
        {
            return ReadCache(key, x => BitConverter.ToUInt64(x, 0));
        }

        public void WriteUInt64(string key, System.UInt64 value)
        {
            WriteCache(key, BitConverter.GetBytes(value));
        }

        public float ReadSingle(string key)
        {
            return ReadCache(key, x => BitConverter.ToSingle(x, 0));
        }

        public void WriteSingle(string key, float value)
        {
            WriteCache(key, BitConverter.GetBytes(value));
        }

        public System.Double ReadDouble(string key)
        {
            return ReadCache(key, x => BitConverter.ToDouble(x, 0));
        }

        public void WriteDouble(string key, System.Double value)
        {
            WriteCache(key, BitConverter.GetBytes(value));
        }
    }
}
