/*
 * Shows a gray placeholder by writing WatermarkText into Text itself while the box is empty and
 * unfocused. IsNoneInput records that state, so callers can tell placeholder text from real input.
 * Gaining focus clears the placeholder, losing focus with empty text restores it, and text set
 * from code while the placeholder is shown ends placeholder mode. Internal writes go through
 * SetTextInternal so that OnTextChanged ignores them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Component
{
    /// <summary>
    /// ウォーターマーク付きテキストボックス
    /// 未入力かつフォーカスなしの間、WatermarkText を灰色で表示する
    /// </summary>
    public class TextBoxImpl : TextBox
    {
        /// ウォーターマーク表示中に内部でTextを書き換えているかどうか
        private bool _IsWatermarkUpdating = false;

        /// <summary>
        /// ウォーターマーク文字列
        /// </summary>
        public string WatermarkText { get; set; }

        /// <summary>
        /// 未入力（ウォーターマークのみ表示中）かどうか
        /// </summary>
        public bool IsNoneInput { get; private set; }

        /// <summary>
        /// 入力欄の初期化（コードでTextをセットした後にウォーターマークを再適用する）
        /// </summary>
        public void InitializeArea()
        {
            // 表示中のウォーターマークも最新の WatermarkText で表示し直す
            if ((this.IsNoneInput || string.IsNullOrEmpty(this.Text)) && !this.IsFocused)
            {
                ShowWatermark();
            }
        }

        /// <summary>
        /// ウォーターマーク表示
        /// </summary>
        private void ShowWatermark()
        {
            SetTextInternal(this.WatermarkText ?? string.Empty);
            this.Foreground = Brushes.Gray;
            this.IsNoneInput = true;
        }

        /// <summary>
        /// ウォーターマーク解除
        /// </summary>
        private void HideWatermark(bool isClearText)
        {
            this.IsNoneInput = false;
            // ClearValue drops the gray local value, so the foreground falls back to the style or
            // inherited brush instead of a fixed color.
            this.ClearValue(ForegroundProperty);
            if (isClearText)
            {
                SetTextInternal(string.Empty);
            }
        }

        private void SetTextInternal(string text)
        {
            // The flag marks this write as internal for OnTextChanged, and finally resets it even
            // if setting Text throws.
            this._IsWatermarkUpdating = true;
            try
            {
                this.Text = text;
            }
            finally
            {
                this._IsWatermarkUpdating = false;
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            if (this.IsNoneInput)
            {
                // Clearing the text keeps the placeholder from becoming the user's starting input.
                HideWatermark(true);
            }
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            if (string.IsNullOrEmpty(this.Text))
            {
                ShowWatermark();
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // コードから本文がセットされた場合はウォーターマーク状態を解除する
            if (!this._IsWatermarkUpdating && this.IsNoneInput)
            {
                // Passing false keeps the text that was just set; only placeholder mode and the
                // gray color are dropped.
                HideWatermark(false);
            }
            base.OnTextChanged(e);
        }
    }
}
