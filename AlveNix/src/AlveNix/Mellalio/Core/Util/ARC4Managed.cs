using System;
using System.Security.Cryptography;

namespace AlveNix.Mellalio.Core.Util
{
    /// <summary>
    /// RC4 stream cipher: encryptor and decryptor are the same keystream; the iv is unused.
    /// </summary>
    internal class ARC4Managed
    {
        public ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            return new ARC4Transform(key);
        }

        public ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            return new ARC4Transform(key);
        }

        private sealed class ARC4Transform : ICryptoTransform
        {
            private readonly byte[] s = new byte[256];
            private int i;
            private int j;

            public ARC4Transform(byte[] key)
            {
                for (int n = 0; n < 256; n++)
                {
                    s[n] = (byte)n;
                }
                for (int n = 0, m = 0; n < 256; n++)
                {
                    m = (m + s[n] + key[n % key.Length]) & 0xff;
                    Swap(n, m);
                }
            }

            private void Swap(int a, int b)
            {
                byte t = s[a];
                s[a] = s[b];
                s[b] = t;
            }

            public int TransformBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
            {
                for (int n = 0; n < count; n++)
                {
                    i = (i + 1) & 0xff;
                    j = (j + s[i]) & 0xff;
                    Swap(i, j);
                    output[outputOffset + n] = (byte)(input[inputOffset + n] ^ s[(s[i] + s[j]) & 0xff]);
                }
                return count;
            }

            public byte[] TransformFinalBlock(byte[] input, int inputOffset, int count)
            {
                byte[] output = new byte[count];
                TransformBlock(input, inputOffset, count, output, 0);
                return output;
            }

            public int InputBlockSize { get { return 1; } }
            public int OutputBlockSize { get { return 1; } }
            public bool CanTransformMultipleBlocks { get { return true; } }
            public bool CanReuseTransform { get { return false; } }

            public void Dispose()
            {
            }
        }
    }
}
