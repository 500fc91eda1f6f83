using System.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;



using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;

using Pelvitia.MyCloudBoard.Device.Desktop.Component;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// 手書きノート編集：画面処理
    /// </summary>
    public partial class NoteDetailsPage : UserControl, IDisposable
    {
        // ******************************************************************************
        // 外部公開：定数/enum
        // ******************************************************************************

        /// <summary>
        /// 処理クラス
        /// </summary>
        public enum ProcClass : int
        {
            /// <summary>
            /// Zero, so a default-initialised ProcClass means View.
            /// </summary>
            View = 0,
            /// <summary> ノートブック新規作成 </summary>
            Create,
            /// <summary> ノートブック更新 </summary>
            Update,
            /// <summary> 更新を受信した共有ノートブック </summary>
            Receive,
            /// <summary> 処理なし </summary>
            Nothing,
        }

        /// <summary>
        /// ノートブックに対して手書きノートの新規登録処理を行った場合の、ノートブックの状態
        /// </summary>
        public enum CheckModifiedNotebookResultCode : int
        {
            /// <summary>
            /// 保存対象の手書きノートがない状態
            /// </summary>
            None = 0,

            /// <summary>
            /// 既存ノートブックへの手書きノートの更新保存
            /// </summary>
            Save,

            /// <summary>
            /// 新規ノートブック登録
            /// </summary>
            Regist,
        }


        // ******************************************************************************
        // 変数
        // ******************************************************************************

        /// <summary>
        /// 左領域画像表示制御用の情報
        /// </summary>
        private struct ImageSliderPanelBinding
        {
            /// <summary>
            /// Holds only a reference, so copies of this struct still drive the same panel.
            /// </summary>
            public ImageSliderPanelBinding(ImageScaleSliderPanel panel) { sliderPanel = panel; }
            public ImageScaleSliderPanel sliderPanel;
            /// <summary>
            /// Visibility maps to the panel's ImageScallButton, not to the panel itself.
            /// </summary>
            public Visibility Visibility { get { return sliderPanel.ImageScallButton; } set { sliderPanel.ImageScallButton = value; } }
        }
        /// <summary>
        /// 左領域画像表示制御用の情報
        /// </summary>
        private struct ImageSliderButtonBinding
        {
            public ImageSliderButtonBinding(Button button) { ImageSliderButton = button; }

            /// <summary>
            /// 左領域画像表示制御用ボタン
            /// </summary>
            public Button ImageSliderButton;
            public Visibility Visibility { get { return ImageSliderButton.Visibility; } set { ImageSliderButton.Visibility = value; } }
        }
        /// <summary>
        /// 左領域画像表示制御用の情報
        /// </summary>
        private struct ImageSliderBinding
        {
            /// <summary>
            /// Value reads and writes the panel's SliderValue directly; nothing is cached here.
            /// </summary>
            public ImageSliderBinding(ImageScaleSliderPanel panel) { sliderPanel = panel; }
            public ImageScaleSliderPanel sliderPanel;
            public double Value { get { return sliderPanel.SliderValue; } set { sliderPanel.SliderValue = value; } }
        }


        /// <summary>
        /// 手書きノートの属性編集処理終了を返す列挙型
        /// 手書きノート編集：画面処理
        /// </summary>
        enum InternalResultCode : int
        {
            /// <summary> 正常終了 </summary>
            Normal,
            /// <summary> エラー </summary>
            Error,

            /// <summary> 保留を選択 </summary>
            Wait,

            /// <summary> 処理キャンセル</summary>
            Cancel,
        }

        #region XAML_Event
        /// <summary>
        /// Starts the timer only when a user setting exists, auto-save is on and the note is open
        /// for editing; otherwise _AutoSaveTimer is left as it is.
        /// </summary>
        private void StartAutoSave()
        {
            // ユーザー設定
            UserSettingEntity cUserSettingInfo = UserSettingManager.GetCurrentUser();

            if (cUserSettingInfo != null
                && (cUserSettingInfo.IsAutoSave == true)
                && (_Mode == MainPageModeType.EditMode))            //編集モードの場合自動保存
            {
                // DispatcherTimer raises Tick on the UI thread, so Tick_AutoSave may touch
                // controls directly.
                _AutoSaveTimer = new DispatcherTimer();
                // AutoSaveInterval is taken as minutes, e.g. 5 gives a tick every five minutes.
                _AutoSaveTimer.Interval = TimeSpan.FromMinutes(cUserSettingInfo.AutoSaveInterval);
                _AutoSaveTimer.Tick += new EventHandler(Tick_AutoSave);
                _AutoSaveTimer.Start();
            }
        }
        /// <summary>
        /// Can be called whether or not auto-save was started; repeat calls do nothing.
        /// </summary>
        private void StopAutoSave()
        {
            if (_AutoSaveTimer != null)
            {
                _AutoSaveTimer.Stop();
                // Clearing the field makes later calls skip the null check's body and lets
                // StartAutoSave build a fresh timer.
                _AutoSaveTimer = null;
            }
        }
        #endregion

    }
}
