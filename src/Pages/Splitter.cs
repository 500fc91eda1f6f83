/*
 * A transparent Grid acting as a vertical bar. Dragging it with the left button resizes the two
 * star-sized columns on either side of it in the nearest ancestor Grid that holds it in an inner
 * column, and saves the left share in SessionEntity.DisplayRatio. Mouse capture links the three
 * handlers: the press captures, moves while captured recompute the ratio, and the release frees
 * it. SetLeftPageRatio can also be called directly, for example to restore a saved ratio without
 * saving it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// {*}
    /// 左右分割バー：ドラッグで親グリッドの左右カラムの比率を変更する
    /// {/*}
    /// </summary>
    public class Splitter : Grid
    {
        /// <summary>
        /// 分割バーの初期化
        /// </summary>
        public Splitter()
        {
            // 透明でもマウスを受け取るように背景を設定
            this.Background = Brushes.Transparent;
            this.Cursor = Cursors.SizeWE;
        }

        /// <summary>
        /// 左側ページの比率を設定する
        /// </summary>
        /// <param name="ratio">左側ページの比率（0～1）</param>
        /// <param name="isSaveRatio">比率をセッションに保存する場合は true</param>
        public void SetLeftPageRatio(double ratio, bool isSaveRatio)
        {
            // Clamping keeps both star widths non-negative; a drag past the left edge gives 0, and
            // the left column collapses.
            ratio = Math.Max(0, Math.Min(1, ratio));

            FrameworkElement item;
            Grid pageGrid = this.GetPageGrid(out item);
            if (pageGrid == null)
            {
                return;
            }
            // item is the splitter, or its ancestor, that sits directly in pageGrid, so its column
            // has a neighbour on each side.
            int column = Grid.GetColumn(item);
            // Star widths share the space in proportion: a ratio of 0.3 gives 0.3* and 0.7*, so
            // the left column gets 30% of the two columns' combined width.
            pageGrid.ColumnDefinitions[column - 1].Width = new GridLength(ratio, GridUnitType.Star);
            pageGrid.ColumnDefinitions[column + 1].Width = new GridLength(1 - ratio, GridUnitType.Star);

            if (isSaveRatio)
            {
                SessionEntity.DisplayRatio = ratio;
            }
        }

        /// <summary>
        /// 左右のカラムを持つ親グリッドを取得する
        /// </summary>
        /// <param name="item">そのグリッドの分割カラムに置かれた要素</param>
        private Grid GetPageGrid(out FrameworkElement item)
        {
            item = this;
            while (item != null)
            {
                // The search climbs one parent at a time. A Grid parent counts only if the current
                // element is in an inner column; otherwise the search keeps climbing, and it gives
                // null at the top.
                Grid grid = item.Parent as Grid;
                if (grid != null)
                {
                    int column = Grid.GetColumn(item);
                    if (0 < column && column < grid.ColumnDefinitions.Count - 1)
                    {
                        return grid;
                    }
                }
                item = item.Parent as FrameworkElement;
            }
            return null;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Capture keeps MouseMove events arriving after the pointer leaves the thin bar, and
            // OnMouseMove resizes only while capture is held.
            this.CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!this.IsMouseCaptured)
            {
                return;
            }

            FrameworkElement item;
            Grid pageGrid = this.GetPageGrid(out item);
            if (pageGrid == null)
            {
                return;
            }
            int column = Grid.GetColumn(item);

            // 左カラムの開始位置と左右カラムの合計幅からマウス位置の比率を求める
            double left = 0;
            // Summing the widths of every column before the left one gives the left column's start
            // x.
            for (int i = 0; i < column - 1; i++)
            {
                left += pageGrid.ColumnDefinitions[i].ActualWidth;
            }
            double width = pageGrid.ColumnDefinitions[column - 1].ActualWidth + pageGrid.ColumnDefinitions[column + 1].ActualWidth;
            // Skips layouts that are not measured yet or that have both columns at zero, which
            // would otherwise divide by zero.
            if (0 >= width)
            {
                return;
            }
            // Subtracting half the bar's width centres the bar under the pointer. For example,
            // with left = 100, width = 800, a bar 10 wide and the mouse at x = 505, position is
            // 400 and the ratio is 0.5.
            double position = e.GetPosition(pageGrid).X - left - item.ActualWidth / 2;
            this.SetLeftPageRatio(position / width, true);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            this.ReleaseMouseCapture();
        }
    }
}
