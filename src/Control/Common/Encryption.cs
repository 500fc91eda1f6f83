/*
 * Provides SHA-256 hashing and AES encryption for the control layer. Every string input, the key
 * included, is turned into UTF-8 bytes, and results come back as text: hex for the hash and ECB,
 * Base64 for CBC. Each method opens its own algorithm provider, so calls share no state. ECB
 * output is read back by DecryptionAesEcb with the same key string. CBC hands back a fresh IV
 * through its out parameter, and the caller has to keep that IV with the cipher text.
 */
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Common
{
    /// <summary>
    /// 暗号化・ハッシュ。文字列はUTF-8、鍵は文字列のUTF-8バイト列(16/24/32バイト)。
    /// </summary>
    public static class Encryption
    {
        /// <summary>
        /// SHA-256ハッシュ値を小文字の16進数文字列で取得
        /// </summary>
        public static string ToSHA256HashHexValue(string value)
        {
            IBuffer data = CryptographicBuffer.ConvertStringToBinary(value, BinaryStringEncoding.Utf8);
            IBuffer hash = HashAlgorithmProvider.OpenAlgorithm("SHA256").HashData(data);
            // A SHA-256 digest is 32 bytes and each byte becomes two hex digits, so the result is
            // 64 characters long for any input length.
            return CryptographicBuffer.EncodeToHexString(hash);
        }

        /// <summary>
        /// AES(ECB)で暗号化し、16進数文字列で返す
        /// </summary>
        /// <param name="plainText">平文</param>
        /// <param name="key">鍵</param>
        /// <param name="blockBits">ブロック長(ビット)</param>
        public static string EncryptionAesEcb(string plainText, string key, int blockBits)
        {
            SymmetricKeyAlgorithmProvider provider = SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithmNames.AesEcb);
            // The block size is set on the provider's algorithm before the key is created from it;
            // blockBits is given in bits, for example 128.
            provider.Algorithm.BlockSize = blockBits;
            // The key's UTF-8 byte count sets the AES key size: a 16-character ASCII key gives 16
            // bytes and so AES-128, while a non-ASCII character takes 2 to 4 bytes and changes
            // that count.
            CryptographicKey cryptKey = provider.CreateSymmetricKey(CryptographicBuffer.ConvertStringToBinary(key, BinaryStringEncoding.Utf8));
            IBuffer data = CryptographicBuffer.ConvertStringToBinary(plainText, BinaryStringEncoding.Utf8);
            // ECB takes no IV, hence null. Each cipher byte becomes two hex digits, so 32 bytes of
            // cipher text give a 64-character string.
            return CryptographicBuffer.EncodeToHexString(CryptographicEngine.Encrypt(cryptKey, data, null));
        }

        /// <summary>
        /// EncryptionAesEcbの16進数文字列を復号化
        /// </summary>
        /// <param name="cipherText">暗号文(16進数文字列)</param>
        /// <param name="key">鍵</param>
        public static string DecryptionAesEcb(string cipherText, string key)
        {
            SymmetricKeyAlgorithmProvider provider = SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithmNames.AesEcb);
            CryptographicKey cryptKey = provider.CreateSymmetricKey(CryptographicBuffer.ConvertStringToBinary(key, BinaryStringEncoding.Utf8));
            // The hex text is turned back into bytes, reversing the two-digits-per-byte form that
            // EncryptionAesEcb produced.
            IBuffer data = CryptographicBuffer.DecodeFromHexString(cipherText);
            return CryptographicBuffer.ConvertBinaryToString(BinaryStringEncoding.Utf8, CryptographicEngine.Decrypt(cryptKey, data, null));
        }

        /// <summary>
        /// AES(CBC/PKCS7)で暗号化し、Base64文字列で返す。IVは毎回生成し、Base64文字列でivに返す。
        /// </summary>
        /// <param name="plainText">平文</param>
        /// <param name="key">鍵</param>
        /// <param name="iv">使用したIV(Base64)</param>
        public static string EncryptionAesCbc(string plainText, string key, out string iv)
        {
            SymmetricKeyAlgorithmProvider provider = SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithmNames.AesCbcPkcs7);
            CryptographicKey cryptKey = provider.CreateSymmetricKey(CryptographicBuffer.ConvertStringToBinary(key, BinaryStringEncoding.Utf8));
            // A new random IV of one block is drawn on every call, so the same plaintext and key
            // give a different cipher text each time.
            IBuffer ivBuffer = CryptographicBuffer.GenerateRandom(provider.BlockLength);
            IBuffer data = CryptographicBuffer.ConvertStringToBinary(plainText, BinaryStringEncoding.Utf8);
            // The IV is returned Base64-encoded; decryption needs it together with the same key.
            iv = CryptographicBuffer.EncodeToBase64String(ivBuffer);
            return CryptographicBuffer.EncodeToBase64String(CryptographicEngine.Encrypt(cryptKey, data, ivBuffer));
        }
    }
}
