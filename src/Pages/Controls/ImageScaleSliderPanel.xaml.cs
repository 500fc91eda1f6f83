/*
 * A panel of image-scale controls (fit, shrink, slider, enlarge) and attachment buttons (rotate,
 * replace, delete) that hands each action to the NoteDetailsPage given to its constructor. It
 * always passes null as the sender and event args. The constructor must run first: it stores the
 * page, hooks the slider's ValueChanged, collapses the four scale controls and sets localized
 * tooltips. DisplayStatus shows or hides the whole panel and decides whether the side arcs and the
 * spacer after the rotate button appear, based on which child controls are visible at that moment.
 * Pressing Escape collapses the panel and moves focus back to the previous element.
 */
namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls
{
    using System;

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

    /// <summary>
    /// 絵コンイメージ拡縮系クラスです。
    /// </summary>
    public partial class ImageScaleSliderPanel : UserControl
    {

        #region メンバ

        /// <summary>編集ボタン</summary>
        public Button EditButton
        {
            get
            {
                return this._EditButton;
            }
            set
            {
                // Only the stored reference changes; nothing else in this class reads the field,
                // so the new button is not added to the panel's visual tree here.
                this._EditButton = value;
            }
        }

        /// <summary>「絵コン画面」オブジェクトを格納</summary>
        private NoteDetailsPage NoteDetailsPage;

        /// <summary>編集ボタン</summary>
        private Button _EditButton = new Button();

        /// <summary>[ImageScallButton]スライドバー横ボタン（表示・非表示でプロパティーにアクセスして設定する場合はVisibilityで設定してください）</summary>
        private Visibility _ImageScallButton;
        /// <summary>[ImageScallButton]スライドバー横ボタン</summary>
        public Visibility ImageScallButton
        {
            // Returns the last value assigned, not the controls' current state, so it goes stale
            // if one of the four controls' Visibility is changed directly.
            get { return this._ImageScallButton; }
            set
            {
                // Sets the fit, down, slider and up controls together; the rotate, replace and
                // delete buttons are left as they are.
                this.ImageScallFitButton.Visibility = value;
                this.ImageScallDownButton.Visibility = value;
                this.ImageScallSlider.Visibility = value;
                this.ImageScallUpButton.Visibility = value;
                this._ImageScallButton = value;
            }
        }

        /// <summary>スライダー・ボタン表示状態</summary>
        public bool DisplayStatus
        {
            get
            {
                bool lRet = false;

                // Reads only the panel's own Visibility, so Hidden counts as false just like
                // Collapsed, whatever the children show.
                if (Visibility.Visible == this.Visibility)
                {
                    lRet = true;
                }

                return lRet;
            }
            set
            {
                if (value == true)
                {
                    // The arcs are drawn only when at least one of these seven controls is
                    // visible. For example, if only the rotate button is visible, the arcs appear
                    // and the spacer stays collapsed because no button follows it.
                    if (this.ImageScallFitButton.Visibility == Visibility.Visible
                        || this.ImageScallDownButton.Visibility == Visibility.Visible
                        || this.ImageScallSlider.Visibility == Visibility.Visible
                        || this.ImageScallUpButton.Visibility == Visibility.Visible
                        || this.RotateAttachmentButton.Visibility == Visibility.Visible
                        || this.ReplaceAttachmentButton.Visibility == Visibility.Visible
                        || this.DeleteAttachmentButton.Visibility == Visibility.Visible)
                    {
                        this.LeftArc.Visibility = Visibility.Visible;
                        this.RightArc.Visibility = Visibility.Visible;
                        this.Visibility = Visibility.Visible;
                        if (this.RotateAttachmentButton.Visibility == Visibility.Visible)
                        {
                            // The spacer separates rotate from the buttons after it, so it is
                            // shown only when rotate and at least one of replace or delete are
                            // visible; rotate plus delete shows it.
                            if (this.ReplaceAttachmentButton.Visibility == Visibility.Visible
                                || this.DeleteAttachmentButton.Visibility == Visibility.Visible)
                            {
                                this.RotateAttachmentButtonMargin.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                this.RotateAttachmentButtonMargin.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            this.RotateAttachmentButtonMargin.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        // With none of the seven controls visible, the panel itself is still made
                        // visible, just without the arcs and the spacer.
                        this.LeftArc.Visibility = Visibility.Collapsed;
                        this.RightArc.Visibility = Visibility.Collapsed;
                        this.RotateAttachmentButtonMargin.Visibility = Visibility.Collapsed;
                        this.Visibility = Visibility.Visible;
                    }
                    // Forces a synchronous measure and arrange so the panel's size reflects the
                    // new child visibility before the caller positions or reads it.
                    this.UpdateLayout();

                }
                else
                {
                    // Only the panel is collapsed; the children keep their visibility, so a later
                    // true re-evaluates the same buttons.
                    this.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>スライダー位置</summary>
        public double SliderValue
        {
            get
            {
                // Can hold a fractional value, because the change handler snaps to an integer only
                // when the integer part changes (4.0 to 4.3 stays 4.3).
                return this.ImageScallSlider.Value;
            }
            set
            {
                // WPF coerces the value into the slider's Minimum and Maximum, and a change raises
                // ValueChanged, which runs the handler below and notifies the page.
                this.ImageScallSlider.Value = value;
            }
        }
        
        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pNoteDetailsPage">「絵コン」ページ</param>
        public ImageScaleSliderPanel(NoteDetailsPage pNoteDetailsPage)
        {
            this.InitializeComponent();
            // Every handler below calls into this page, so it must be set before any slider or
            // button event can fire.
            this.NoteDetailsPage = pNoteDetailsPage;

            // スライドバーの値が変更された時に実行されます。
            this.ImageScallSlider.ValueChanged += this.ImageScaleSlider_ValueChanged;

            // Must come after InitializeComponent because the setter touches the named XAML
            // controls; the scale controls start collapsed until a caller shows them.
            this.ImageScallButton = Visibility.Collapsed;

            // ローカル化メソッドを取得して、ToolTipのTextを取得し、設定する
            this.RotateAttachmentButton.ToolTip = new ToolTip { Content = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage("ToolTip_RotateAttachmentButton") };
            // Each tooltip text is fetched once here, so a later change of UI language is not
            // reflected until a new panel is built.
            this.ReplaceAttachmentButton.ToolTip = new ToolTip { Content = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage("ToolTip_ReplaceAttachmentButton") };
            this.DeleteAttachmentButton.ToolTip = new ToolTip { Content = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage("ToolTip_DeleteAttachmentButton") };
            this.ImageScallFitButton.ToolTip = new ToolTip { Content = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage("ToolTip_ImageScallFitButton") };
            this.ImageScallDownButton.ToolTip = new ToolTip { Content = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage("ToolTip_ImageScallDownButton") };

            this.ImageScallUpButton.ToolTip = new ToolTip { Content = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage("ToolTip_ImageScallUpButton") };
        }

        #endregion

        #region publicメソッド

        /// <summary>
        /// マウスカーソルが自身の領域に入っているかどうかを判定する
        /// </summary>
        /// <returns>true : 入っている , false : 入っていない</returns>
        public bool IsMouseEnter()
        {
            // IsMouseOver is also true while the pointer is over any child element of the panel.
            return this.IsMouseOver;
        }

        #endregion

        #region privateメソッド

        /// <summary>
        /// 画像縮小最適サイズボタン(ImageScallFitButton)クリックイベント
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.Windows.RoutedEventArgs</param>
        private void Click_ImageScallFitCommand(object sender, RoutedEventArgs e)
        {
            // 最適サイズで画像を表示する
            this.NoteDetailsPage.Click_ImageScallFitCommand(null, null);

            // 画像取込による縮小処理で、サイズ変更が発生しなかった場合、動作を補完するため呼出し
            this.NoteDetailsPage.ImageScaleSlider_ValueChanged(null, null);
        }

        /// <summary>
        /// 画像縮小ボタン(ImageScallDownButton)クリックイベント
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.Windows.RoutedEventArgs</param>
        private void Click_ImageScallDownCommand(object sender, RoutedEventArgs e)
        {
            // 画像を縮小する
            this.NoteDetailsPage.Click_ImageScallDownCommand(null, null);
        }

        /// <summary>
        /// 画像拡大ボタン(ImageScallUpButton)クリックイベント
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.Windows.RoutedEventArgs</param>
        private void Click_ImageScallUpCommand(object sender, RoutedEventArgs e)
        {
            // 画像を拡大する
            this.NoteDetailsPage.Click_ImageScallUpCommand(null, null);
        }

        /// <summary>
        /// 画像回転ボタン(RotateAttachmentButton)クリックイベント
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.Windows.RoutedEventArgs</param>
        private void Click_ImageRotateCommand(object sender, RoutedEventArgs e)
        {
            // 画像回転
            this.NoteDetailsPage.Click_ImageRotateCommand(null, null);
        }

        /// <summary>
        /// 添付ファイル置換ボタン(ReplaceAttachmentButton)クリックイベント
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.Windows.RoutedEventArgs</param>
        private void Click_SelectAttachmentData(object sender, RoutedEventArgs e)
        {
            // 画像ファイル選択
            this.NoteDetailsPage.Click_SelectAttachmentData(null, null);
        }

        /// <summary>
        /// 添付ファイル削除ボタン(DeleteAttachmentButton)クリックイベント
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.Windows.RoutedEventArgs</param>
        private void Click_DeleteAttachmentCommand(object sender, RoutedEventArgs e)
        {
            // Like the other button handlers, forwards with null sender and args, so the page's
            // handler must not depend on them.
            this.NoteDetailsPage.Click_DeleteAttachmentCommand(null, null);
        }

        /// <summary>
        /// 拡大バー値が変更された時
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.Windows.RoutedPropertyChangedEventArgs</param>
        private void ImageScaleSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Both values are truncated toward zero, so moves inside the same integer step are
            // ignored: 3.2 to 3.8 gives 3 and 3, with no call; 3.8 to 4.1 gives 3 and 4, which
            // triggers one.
            int oldVlaue = (int)e.OldValue;
            int newVlaue = (int)e.NewValue;
            if (oldVlaue != newVlaue)
            {
                // Snaps the slider to the integer. This raises ValueChanged again, e.g. with old
                // 4.1 and new 4; both truncate to 4, so the nested call stops without notifying
                // the page a second time.
                this.SliderValue = newVlaue;
                // The page receives no value, only null args, and must read the slider position
                // itself.
                this.NoteDetailsPage.ImageScaleSlider_ValueChanged(null, null);
            }
           

        }

        /// <summary>
        /// 拡縮部分にマウスポインタが入った場合
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.Windows.Input.MouseEventArgs</param>
        private void MouseEnter_SliderPanel(object sender, MouseEventArgs e)
        {
            // Entering the panel is handled as entering the page's LeftView, so the panel counts
            // as part of that area.
            this.NoteDetailsPage.MouseEnter_LeftView(null, null);
        }

        /// <summary>
        /// 拡縮部分からマウスポインタが出た場合
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.Windows.Input.MouseEventArgs</param>
        private void MouseLeave_SliderPanel(object sender, MouseEventArgs e)
        {
            // The leave handler runs only if the pointer did not move onto LeftView, so moving
            // from the panel into the view behind it keeps the view's hover state.
            if (!this.NoteDetailsPage.LeftView.IsMouseOver)
            {
                this.NoteDetailsPage.MouseLeave_LeftView(null, null);
            }
        }

        /// <summary>
        /// キーボードキーが押された場合
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">System.Windows.Input.KeyEventArgs</param>
        private void KeyDown_SliderPanel(object sender, KeyEventArgs e)
        {
            // Escキーの場合、
            if (Key.Escape == e.Key)
            {
                // このUI領域を非表示
                this.Visibility = Visibility.Collapsed;
                // 前のフォーカスに移動する。
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
        }

        #endregion

    }
}
