/*
 * Declares the small set of interfaces, one delegate and the enums that the control layer uses in
 * the shape of the Windows Runtime storage, stream and cryptography types, so that code written
 * against those names builds here. The interfaces expose no more than a length or a path, and each
 * enum carries only the values listed.
 */
using System;

#region MCL固有 インターフェース・列挙型

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    /// <summary>
    /// バッファ(実装はPortingBuffer)
    /// </summary>
    public interface IBuffer
    {
        uint Length { get; }
    }

    /// <summary>
    /// 入力ストリーム
    /// </summary>
    public interface IInputStream : IDisposable
    {
    }

    /// <summary>
    /// 出力ストリーム
    /// </summary>
    public interface IOutputStream : IDisposable
    {
    }

    /// <summary>
    /// ファイル(実装はStorageFile)
    /// </summary>
    public interface IStorageFile
    {
        string Path { get; }
    }

    /// <summary>
    /// フォルダ(実装はStorageFolder)
    /// </summary>
    public interface IStorageFolder
    {
    }

    /// <summary>
    /// ThreadPoolTimerの周期処理
    /// </summary>
    public delegate void TimerElapsedHandler(ThreadPoolTimer timer);

    public enum BinaryStringEncoding
    {
        Utf8,
    }

    public enum StorageDeleteOption
    {
        PermanentDelete,
    }

    public enum FileAccessMode
    {
        Read,
    }

    /// <summary>
    /// Member order fixes the underlying values 0 to 3; anything that stores or casts these values
    /// depends on that order.
    /// </summary>
    public enum CreationCollisionOption
    {
        GenerateUniqueName,
        ReplaceExisting,
        FailIfExists,
        OpenIfExists,
    }

    public enum NameCollisionOption
    {
        GenerateUniqueName,
        ReplaceExisting,
    }

    public enum WorkItemPriority
    {
        Normal,
    }

    public enum NetworkConnectivityLevel
    {
        None,
        InternetAccess,
    }
}

#endregion
