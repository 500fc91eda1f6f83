/*
 * Static helpers shared across the app: network-availability checks, thread and call-stack
 * queries, a forced full collection, a US Gregorian calendar, file-name shortening against path
 * limits, write-access probing, a bounded folder walk, launching files with their associated
 * program, WPF icon and visual-tree helpers, and user32 declarations. The class keeps no state
 * beyond its constants, and both ChopFilename entry points share one private routine.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Common
{
    /// <summary>
    /// 共通ユーティリティ
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// パスの最大長(MAX_PATH 260 から終端文字を除く)
        /// </summary>
        private const int MAX_PATH_LENGTH = 259;

        /// <summary>
        /// ファイル名の最大長
        /// </summary>
        private const int MAX_FILENAME_LENGTH = 255;

        #region 通信状態

        /// <summary>
        /// オンラインか
        /// </summary>
        public static bool IsOnline()
        {
            // True only when the current connection profile reports full internet access;
            // local-only access gives false.
            return NetworkInformation.GetInternetConnectionProfile().GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess;
        }

        /// <summary>
        /// ネットワーク接続状態を取得(Windows DLLを使わない)
        /// </summary>
        /// <param name="flags">接続種別(常に0)</param>
        /// <returns>接続していればtrue</returns>
        public static bool InternetGetConnectedState(out int flags)
        {
            // flags is always 0 and carries no information.
            flags = 0;
            // 同じマシン上のサーバーにはネットワークが無くても接続できる
            if (new Uri(DDCCode.URI_DDC_SERVER).IsLoopback)
            {
                // With the default localhost server URL the host is loopback, so the method
                // returns true even when no network is available.
                return true;
            }
            return NetworkInterface.GetIsNetworkAvailable();
        }

        #endregion

        #region スレッド・メモリ

        /// <summary>
        /// 現在のスレッドのID(マネージスレッドID)
        /// </summary>
        public static uint GetCurrentThreadId()
        {
            // This is the CLR managed thread ID, not the operating-system thread ID, cast from int
            // to uint.
            return (uint)System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// 呼び出し元メソッドを呼び出したメソッドのスタックフレームを取得
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static StackFrame GetCallerStackFrame()
        {
            // 0:このメソッド 1:呼び出し元 2:呼び出し元の呼び出し元
            return new StackFrame(2);
        }

        /// <summary>
        /// フルGCを実行
        /// </summary>
        public static void Collect_FullGC()
        {
            // The first collection queues unreachable objects that have finalizers, the wait lets
            // those finalizers run, and the second collection reclaims the memory they held.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        #endregion

        #region 日付

        /// <summary>
        /// 英語(米国)のグレゴリオ暦カレンダーを取得
        /// </summary>
        public static Calendar GetUSCalender()
        {
            // A new calendar is created on each call, fixed to en-US, Gregorian and a 24-hour
            // clock.
            return new Calendar(new string[] { "en-US" }, CalendarIdentifiers.Gregorian, ClockIdentifiers.TwentyFourHour);
        }

        #endregion

        #region ファイル・フォルダ

        /// <summary>
        /// キャッシュに置く添付ファイルの名前を、禁止文字を置き換えてパスの長さに収まるよう切り詰める
        /// </summary>
        public static string ChopFilenameForUpload(StorageFolder dir, string fileName)
        {
            // Both public overloads behave the same: each passes the folder's Path to
            // ChopFilename.
            return ChopFilename(dir.Path, fileName);
        }

        /// <summary>
        /// 出力先フォルダに置くファイルの名前を、禁止文字を置き換えてパスの長さに収まるよう切り詰める
        /// </summary>
        public static string ChopFilenameAsync(StorageFolder folder, string fileName)
        {
            return ChopFilename(folder.Path, fileName);
        }

        /// <summary>
        /// 禁止文字を"_"に置き換え、拡張子を残して名前を切り詰める
        /// </summary>
        private static string ChopFilename(string dirPath, string fileName)
        {
            // Illegal characters are replaced first so the length check measures the final name.
            string result = DDCCode.ReplaceIllegalChar(fileName);
            // The limit is 259 minus the folder path length, capped at 255; for a 200-character
            // folder path that is min(255, 59) = 59.
            int maxLength = Math.Min(MAX_FILENAME_LENGTH, MAX_PATH_LENGTH - dirPath.Length);
            if (maxLength < result.Length)
            {
                // The text from the last dot on is kept whole and only the part before it is
                // shortened: an 80-character name ending in .jpeg with a limit of 59 keeps its
                // first 54 characters plus .jpeg. A name with no dot is simply cut, and when the
                // limit is no larger than the extension, only the extension remains.
                int dot = result.LastIndexOf('.');
                string ext = (dot < 0) ? "" : result.Substring(dot);
                result = result.Substring(0, Math.Max(0, maxLength - ext.Length)) + ext;
            }
            return result;
        }

        /// <summary>
        /// フォルダに書き込めるか
        /// </summary>
        public static bool CheckWriteAccessAsync(StorageFolder folder)
        {
            try
            {
                // A random GUID name avoids touching existing files, and DeleteOnClose removes the
                // probe when it is closed; any exception, such as a missing folder or denied
                // access, gives false.
                string path = Path.Combine(folder.Path, Guid.NewGuid().ToString("N") + ".tmp");
                using (File.Create(path, 1, FileOptions.DeleteOnClose)) { }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// フォルダとその配下の全フォルダを取得
        /// </summary>
        /// <param name="path">フォルダ</param>
        /// <param name="limit">この数に達したらnullを返す</param>
        public static List<string> GetAllFolder(string path, int limit)
        {
            // The list also serves as a breadth-first queue: i walks forward while AddRange
            // appends each folder's children at the end.
            List<string> result = new List<string>();
            result.Add(path);
            for (int i = 0; i < result.Count; i++)
            {
                try
                {
                    result.AddRange(Directory.GetDirectories(result[i]));
                }
                catch (UnauthorizedAccessException) when (0 < i)
                {
                    // 読めないサブフォルダ（ジャンクション等）は対象外
                    result.RemoveAt(i--);
                    // RemoveAt(i--) lets the loop's i++ land on the entry that shifted into this
                    // slot; because of the when filter, an access error on the root itself (i = 0)
                    // propagates to the caller.
                    continue;
                }
                // The count includes the root and is checked after each expansion, so with a limit
                // of 3 a root with two subfolders already gives null, and a limit of 1 or less
                // gives null for any root.
                if (limit <= result.Count)
                {
                    return null;
                }
            }
            return result;
        }

        /// <summary>
        /// ファイルサイズの表示用文字列(SharedDataSourceと同じ書式)
        /// </summary>
        public static string ConvertFileSizeToDisplayText(long size)
        {
            // A temporary SharedDataSource is built only to reuse its FileSize text; the long is
            // cast to ulong.
            return new SharedDataSource(null, null, (ulong)size).FileSize;
        }

        /// <summary>
        /// ファイルまたはURLを関連付けられたプログラムで開く
        /// </summary>
        /// <returns>起動できればtrue</returns>
        public static bool OpenExternalProgram(string path)
        {
            try
            {
                // Any exception from Process.Start, such as a missing file or no associated
                // program, gives false.
                Process.Start(path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region WPF

        /// <summary>
        /// ファイルに関連付けられたアイコンの画像を取得
        /// </summary>
        public static System.Windows.Media.ImageSource GetApplicationIconFromPath(string path, int width, int height)
        {
            using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(path))
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(width, height));
            }
        }

        /// <summary>
        /// ビジュアルツリーを親へたどり、最初に見つかったT型の要素を取得
        /// </summary>
        public static T FindSimpleVisualParent<T>(System.Windows.DependencyObject element) where T : System.Windows.DependencyObject
        {
            // The search starts at the parent, so element itself is never returned even if it is a
            // T; reaching the root without a match gives null.
            System.Windows.DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(element);
            while (parent != null && !(parent is T))
            {
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }

        #endregion

        #region Win32 ウィンドウ操作

        /// <summary>
        /// FindWindow is the only one of these declarations that takes strings, and CharSet.Unicode
        /// marshals them as UTF-16.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool AllowSetForegroundWindow(int dwProcessId);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("user32.dll")]
        public static extern bool AttachThreadInput(int idAttach, int idAttachTo, bool fAttach);

        [DllImport("user32.dll")]
        public static extern bool BringWindowToTop(IntPtr hWnd);

        #endregion
    }
}
