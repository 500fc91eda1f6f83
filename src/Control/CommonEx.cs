/*
 * Converts data between strings and byte buffers (UTF-8 text, hex, Base64, random bytes), appends
 * UTF-8 text to files, and sets up AES encryption with a key. Every buffer argument must be a
 * PortingBuffer, because each method casts to it and reads its byte array directly. OpenAlgorithm
 * must be called first. CreateSymmetricKey then writes the key bytes into that provider's single
 * SymmetricAlgorithm instance, so the algorithm exposed through Provider.Algorithm always carries
 * the most recently created key.
 */
using System;
using System.Collections.Generic;

#region MCL固有

#region FileIOメソッド
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    public static class FileIO
    {
        /// <summary>
        /// 指定したファイルに文字列を追加
        /// </summary>
        /// <param name="file"></param>
        /// <param name="contents"></param>
        public static void AppendTextAsync(IStorageFile file, string contents)
        {
            // The file must be a StorageFile, because only its Path is used. File.AppendAllText
            // creates the file when it does not exist yet and writes the text as UTF-8.
            StorageFile stFile = file as StorageFile;
            System.IO.File.AppendAllText(stFile.Path, contents, System.Text.Encoding.UTF8);
        }
    }
}
#endregion

#region CryptographicBufferMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    public static class CryptographicBuffer
    {
        /// <summary>
        /// バイナリデータを文字列に変換
        /// </summary>
        /// <param name="encoding"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static string ConvertBinaryToString(BinaryStringEncoding encoding, IBuffer buffer)
        {
            // The cast expects a PortingBuffer; any other IBuffer gives null here and fails when
            // Buffer is read.
            byte[] buf = (buffer as PortingBuffer).Buffer;
            string ret;

            switch (encoding)
            {
                case BinaryStringEncoding.Utf8:
                    ret = System.Text.Encoding.UTF8.GetString(buf);
                    break;
                // Utf8 is the only supported encoding; every other value throws
                // MCNPortBaseException rather than falling back.
                default:
                    throw new MCNPortBaseException();
            }
            return ret;
        }

        /// <summary>
        /// 文字列をバイナリデータに変換
        /// </summary>
        /// <param name="value"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static IBuffer ConvertStringToBinary(string value, BinaryStringEncoding encoding)
        {
            byte[] buf;

            switch (encoding)
            {
                case BinaryStringEncoding.Utf8:
                    buf = System.Text.Encoding.UTF8.GetBytes(value);
                    break;
                default:
                    throw new MCNPortBaseException();
            }

            PortingBuffer pBuff = new PortingBuffer(buf);
            return pBuff;
        }

        /// <summary>
        /// 文字列からバイナリデータに変換
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IBuffer DecodeFromHexString(string value)
        {
            byte[] srcByte = null;
            List<byte> addList = new List<byte>();

            // Reads two characters per byte, and Convert.ToInt32 accepts either letter case. For
            // example, "0aFf" gives 0x0A, 0xFF. With an odd length the last digit stands alone, so
            // "abc" gives 0xAB, 0x0C. An empty string gives an empty buffer, and a non-hex
            // character throws FormatException.
            for (int i = 0; i < value.Length; i += 2)
            {
                string checkStr;
                char tmpChar = value[i];
                checkStr = tmpChar.ToString();

                // 入力データサイズが奇数の場合は 終端チェック省略
                if (i < (value.Length - 1))
                {
                    checkStr += (value[i + 1]).ToString();
                }

                int byteValue = Convert.ToInt32(checkStr, 16);
                Byte add = (byte)byteValue;
                addList.Add(add);
            }

            srcByte = addList.ToArray();
            return new PortingBuffer(srcByte);
        }

        /// <summary>
        /// バイナリデータをBase64のバイナリ文字列に変換
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static string EncodeToBase64String(IBuffer buffer)
        {
            Byte[] buf = (buffer as PortingBuffer).Buffer;
            string ret = Convert.ToBase64String(buf);

            return ret;
        }

        /// <summary>
        /// バイナリデータを16進数表記のバイナリ文字列に変換
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static string EncodeToHexString(IBuffer buffer)
        {
            Byte[] buf = (buffer as PortingBuffer).Buffer;
            // BitConverter yields "0A-FF" for {0x0A, 0xFF}; removing dashes and lowering case
            // gives "0aff", the same form DecodeFromHexString reads back.
            string ret = BitConverter.ToString(buf);
            ret = ret.Replace("-", "");

            // Win32 の印象に合わせた指定 … 暗号化されるので実質不要
            ret = ret.ToLower();

            return ret;
        }

        /// <summary>
        /// One generator instance is shared by every GenerateRandom call for the life of the
        /// process.
        /// </summary>
        private static System.Security.Cryptography.RandomNumberGenerator rndNumGenerator = new System.Security.Cryptography.RNGCryptoServiceProvider();

        public static IBuffer GenerateRandom(uint length)
        {
            // A length of 0 gives an empty buffer; otherwise every byte is filled from the shared
            // generator.
            Byte[] buf = new Byte[length];

            rndNumGenerator.GetBytes(buf);

            PortingBuffer p = new PortingBuffer(buf);

            return p;
        }
    }
}
#endregion

#region SymmetricKeyAlgorithmProvider クラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    /// <summary>
    /// 暗復号化のアルゴリズムを提供するProviderクラス
    /// </summary>
    public sealed class SymmetricKeyAlgorithmProvider
    {
        private System.Security.Cryptography.SymmetricAlgorithm internalAlgorithm = null;

        /// <summary>
        /// ブロック長を取得
        /// </summary>
        public UInt32 BlockLength
        {
            get
            {
                // BlockSize is in bits, and OpenAlgorithm fixes it at 128, so this returns 128 / 8
                // = 16 bytes.
                uint ret = (uint)(this.internalAlgorithm.BlockSize / 8);
                return ret;
            }
        }

        /// <summary>
        /// SymmetricAlgorithmインスタンスを取得
        /// </summary>
        public System.Security.Cryptography.SymmetricAlgorithm Algorithm
        {
            get
            {
                return this.internalAlgorithm;
            }
        }

        /// <summary>
        /// 共有鍵インスタンスの作成
        /// </summary>
        /// <param name="keyMaterial"></param>
        /// <returns></returns>
        public CryptographicKey CreateSymmetricKey(IBuffer keyMaterial)
        {
            // The new key writes its bytes into this provider's shared algorithm, so keys created
            // from one provider do not stay independent.
            CryptographicKey retKey = new CryptographicKey(this, keyMaterial as PortingBuffer);

            return retKey;
        }

        /// <summary>
        /// アルゴリズムインスタンスを生成
        /// </summary>
        /// <param name="algorithm"></param>
        /// <returns></returns>
        public static SymmetricKeyAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            // String == compares values case-sensitively, so only the exact texts from
            // SymmetricAlgorithmNames pass; "aesecb" throws.
            if ((algorithm != SymmetricAlgorithmNames.AesEcb)
                && (algorithm != SymmetricAlgorithmNames.AesCbcPkcs7))
            {
                throw new MCNPortBaseException();
            }

            SymmetricKeyAlgorithmProvider provider = new SymmetricKeyAlgorithmProvider();

            System.Security.Cryptography.AesCryptoServiceProvider aes = new System.Security.Cryptography.AesCryptoServiceProvider();
            aes.BlockSize = 128;
            aes.KeySize = 128;

            if (algorithm == SymmetricAlgorithmNames.AesEcb)
            {
                // ECB leaves Padding at the SymmetricAlgorithm default, which is PKCS7.
                aes.Mode = System.Security.Cryptography.CipherMode.ECB;
            }
            else
            {
                aes.Mode = System.Security.Cryptography.CipherMode.CBC;
                aes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            }

            provider.internalAlgorithm = aes;
            return provider;
        }
    }
}
#endregion

#region SymmetricAlgorithmNamesクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    public static class SymmetricAlgorithmNames
    {
        /// <summary>
        /// These two values are the only names OpenAlgorithm accepts.
        /// </summary>
        private static string AesEcbName = "AesEcb";
        private static string AesCbcPkcs7Name = "AesCbcPkcs7";

        public static string AesEcb
        {
            get { return SymmetricAlgorithmNames.AesEcbName; }
        }

        public static string AesCbcPkcs7
        {
            get { return SymmetricAlgorithmNames.AesCbcPkcs7Name; }
        }
    }
}
#endregion

#region CryptographicKeyクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    /// <summary>
    /// 共有鍵クラス
    /// </summary>
    public sealed class CryptographicKey
    {
        private SymmetricKeyAlgorithmProvider internalProvider = null;
        private PortingBuffer internalKey = null;

        /// <summary>
        /// SymmetricKeyAlgorithmProviderインスタンスの取得
        /// </summary>
        public SymmetricKeyAlgorithmProvider Provider
        {
            get { return this.internalProvider; }
        }

        public CryptographicKey(SymmetricKeyAlgorithmProvider target, IBuffer key)
        {
            this.internalProvider = target;
            // The key bytes are kept in a separate PortingBuffer, which clones the array when it
            // is constructed.
            this.internalKey = new PortingBuffer((key as PortingBuffer).Buffer);

            // The key length must be valid for AES (16, 24 or 32 bytes), or the Key setter throws.
            // A valid key also changes the algorithm's KeySize to match its length.
            this.internalProvider.Algorithm.Key = (key as PortingBuffer).Buffer;
        }
    }
}
#endregion

#endregion
