using System.Buffers.Binary;
using System.Numerics;

namespace DCAndroidPort.ScanUtilities
{
    /// <summary>
    /// Seeded 32-bit MurmurHash3 (x86_32 variant) over a byte buffer.
    /// </summary>
    internal static class KHash
    {
        private const uint C1 = 0xcc9e2d51;
        private const uint C2 = 0x1b873593;

        public static uint CalculateHash(byte[] data)
        {
            return CalculateHash(data, data.Length, 0);
        }

        /// <summary>
        /// Hashes the first length bytes of data with the given seed.
        /// </summary>
        public static uint CalculateHash(byte[] data, int length, uint seed)
        {
            uint h = seed;
            int blockEnd = length & ~3;

            for (int i = 0; i < blockEnd; i += 4)
            {
                uint k = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(i, 4));
                k *= C1;
                k = BitOperations.RotateLeft(k, 15);
                k *= C2;

                h ^= k;
                h = BitOperations.RotateLeft(h, 13);
                h = h * 5 + 0xe6546b64;
            }

            // The last one to three bytes are mixed in without the block's rotate-and-add step.
            uint tail = 0;
            switch (length & 3)
            {
                case 3:
                    tail ^= (uint)data[blockEnd + 2] << 16;
                    goto case 2;
                case 2:
                    tail ^= (uint)data[blockEnd + 1] << 8;
                    goto case 1;
                case 1:
                    tail ^= data[blockEnd];
                    tail *= C1;
                    tail = BitOperations.RotateLeft(tail, 15);
                    tail *= C2;
                    h ^= tail;
                    break;
            }

            // Final avalanche so every input bit affects every output bit.
            h ^= (uint)length;
            h ^= h >> 16;
            h *= 0x85ebca6b;
            h ^= h >> 13;
            h *= 0xc2b2ae35;
            h ^= h >> 16;

            return h;
        }
    }
}
