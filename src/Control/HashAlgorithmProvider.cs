/*
 * Wraps a .NET HashAlgorithm so callers can get a provider by name and hash PortingBuffer
 * contents, recording the digest length after each hash.
 */
using System;
using System.Security.Cryptography;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    public sealed class HashAlgorithmProvider
    {
        private HashAlgorithm internalAlgorithm;
        public uint HashLength { get; set; }

        public IBuffer HashData(IBuffer data)
        {
            PortingBuffer buffer = data as PortingBuffer; PortingBuffer resultBuffer;
            if (buffer != null) { 
                byte[] result = internalAlgorithm.ComputeHash(buffer.Buffer);
                resultBuffer = new PortingBuffer(result);
                // For SHA256 this sets HashLength to 32, and until a hash succeeds it keeps its
                // default of zero.
                HashLength = resultBuffer.Length;
            }
            else
            {
                throw new MCNPortBaseException();
            }
            return resultBuffer; 
        }

        public static HashAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            switch (algorithm)
            {
                // Matching is exact and case-sensitive: only "SHA256" is recognized, and any other
                // name throws.
                case "SHA256": var p = new HashAlgorithmProvider(); p.internalAlgorithm = new SHA256Managed(); return p;
                default: throw new MCNPortBaseException();

            }
        }
    }
}
