/*
 * Computes a 32-bit cyclic redundancy checksum as a HashAlgorithm, using a 256-entry lookup table
 * derived from a polynomial. Tables are built once per polynomial and can be shared through a
 * process-wide synchronized cache. Each instance keeps a running value: Initialize resets it to
 * the all-ones seed, HashCore folds bytes into it, and HashFinal inverts it and writes it out most
 * significant byte first. The Compute overloads run that sequence and then reset, so one instance
 * can be reused.
 */
using System.Collections;
using System.IO;
using System.Security.Cryptography;

namespace A
{
    public class Crc32 : HashAlgorithm
    {
        protected static uint defaultSeed = uint.MaxValue;

        /// <summary>
        /// Keyed by polynomial and shared by all instances; entries are removed only by ClearCache.
        /// </summary>
        protected static Hashtable tableCache = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Read only by the one-argument constructor; changing it does not affect tables already
        /// cached.
        /// </summary>
        protected static bool autoCache = true;

        protected uint[] table;

        private uint hash;

        public Crc32() : this(DefaultPolynomial)
        {
        }

        public Crc32(uint polynomial) : this(polynomial, Crc32.AutoCache)
        {
        }

        public Crc32(uint polynomial, bool cacheTable)
        {
            HashSizeValue = 32;
            // A cached table is reused even when cacheTable is false; that flag only decides
            // whether a newly built table is added.
            table = (uint[])tableCache[polynomial];
            if (table == null)
            {
                table = Crc32.BuildTable(polynomial);
                if (cacheTable)
                {
                    tableCache[polynomial] = table;
                }
            }
            Initialize();
        }

        public static uint DefaultPolynomial
        {
            get
            {
                return 79764919U;
            }
        }

        public static bool AutoCache
        {
            get
            {
                return Crc32.autoCache;
            }
            set
            {
                Crc32.autoCache = value;
            }
        }

        public static void ClearCache()
        {
            tableCache.Clear();
        }

        protected static uint[] BuildTable(uint polynomial)
        {
            uint[] array = new uint[256];
            for (int i = 0; i < 256; i++)
            {
                uint num = (uint)i;
                // Eight right shifts, one per bit of the index, xoring in the polynomial whenever
                // the bit shifted out is 1; entry 0 therefore stays 0.
                for (int j = 8; j > 0; j--)
                {
                    if ((num & 1U) == 1U)
                    {
                        num = (num >> 1 ^ polynomial);
                    }
                    else
                    {
                        num >>= 1;
                    }
                }
                array[i] = num;
            }
            return array;
        }

        public override void Initialize()
        {
            hash = Crc32.defaultSeed;
        }

        protected override void HashCore(byte[] buffer, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                // The low byte of the running value xored with the input byte picks the table
                // entry, which is then mixed into the value shifted right by one byte.
                ulong num = (ulong)(hash & 255U ^ buffer[i]);
                hash >>= 8;
                hash ^= table[num];
            }
        }

        protected override byte[] HashFinal()
        {
            byte[] array = new byte[4];
            // Removes the all-ones seed; a result of 0x1234ABCD becomes the bytes 12 34 AB CD.
            ulong num = (ulong)(hash ^ Crc32.defaultSeed);
            array[0] = (byte)((num >> 24 & 255UL));
            array[1] = (byte)((num >> 16 & 255UL));
            array[2] = (byte)((num >> 8 & 255UL));
            array[3] = (byte)(num & 255UL);
            return array;
        }

        public byte[] Compute(Stream stream)
        {
            byte[] array = new byte[4096];
            int num;
            while ((num = stream.Read(array, 0, 4096)) > 0)
            {
                HashCore(array, 0, num);
            }
            byte[] result = HashFinal();
            // Resetting here keeps the next Compute from continuing this checksum.
            Initialize();
            return result;
        }

        public byte[] Compute(byte[] buffer)
        {
            return Compute(buffer, 0, buffer.Length);
        }

        public byte[] Compute(byte[] buffer, int offset, int count)
        {
            HashCore(buffer, offset, count);
            byte[] result = HashFinal();
            Initialize();
            return result;
        }
    }
}
