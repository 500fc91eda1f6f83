/*
 * Encrypts or decrypts buffers with the symmetric algorithm of a key's provider. Both methods
 * follow the same steps: they optionally set the IV, push the input bytes through a write-mode
 * CryptoStream into a MemoryStream, and wrap the collected output in a new PortingBuffer.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.IO;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    public static class CryptographicEngine
    {
        public static IBuffer Decrypt(CryptographicKey key, IBuffer data, IBuffer iv)
        {
            SymmetricAlgorithm algo = key.Provider.Algorithm;
            byte[] buffer = (data as PortingBuffer).Buffer; byte[] resultBuffer;
            // A null iv leaves the algorithm's current IV unchanged, while a non-null one is
            // assigned to the algorithm object itself and stays set on it after this call.
            if (iv != null)
            {
                algo.IV = (iv as PortingBuffer).Buffer;
            }
            using (ICryptoTransform decryptor = algo.CreateDecryptor())
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // Create a CryptoStream to decrypt 
                    using (CryptoStream cstream = new CryptoStream(stream, decryptor, CryptoStreamMode.Write))
                    {
                        // The byte count comes from data.Length here, whereas Encrypt writes the
                        // whole underlying array.
                        cstream.Write(buffer, 0, (int)data.Length);
                        cstream.Flush();
                    }
                    stream.Flush();
                    // ToArray runs only after the CryptoStream is disposed, because disposal
                    // transforms the final block and handles padding; ToArray still works on the
                    // closed MemoryStream.
                    resultBuffer = stream.ToArray();
                }
            }
            return new PortingBuffer(resultBuffer);
        }
        public static IBuffer Encrypt(CryptographicKey key, IBuffer data, IBuffer iv)
        {
            SymmetricAlgorithm algo = key.Provider.Algorithm;
            byte[] buffer = (data as PortingBuffer).Buffer; byte[] resultBuffer;
            if (iv != null)
            {
                algo.IV = (iv as PortingBuffer).Buffer;
            }
            using (ICryptoTransform encryptor = algo.CreateEncryptor())
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // Create a CryptoStream to encrypt 
                    using (CryptoStream cstream = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
                    {
                        cstream.Write(buffer, 0, buffer.Length);
                        cstream.Flush();
                    }
                    stream.Flush();
                    resultBuffer = stream.ToArray();
                }
            }
            return new PortingBuffer(resultBuffer);
        }
    }
}
