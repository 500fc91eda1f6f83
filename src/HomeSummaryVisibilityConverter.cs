/*
 * Turns a bound boolean into Visible only while the session setting for showing memo summaries on
 * the home screen is also on. Any other value, null included, gives Collapsed. The reverse
 * direction only reports whether the element is Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;

namespace Pelvitia.MyCloudBoard.Device.Desktop
{
    /// <summary>
    /// ホーム画面のサマリ（メモ）表示有無を Visibility に変換する
    /// </summary>
    public class HomeSummaryVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ホーム画面のコメント表示設定がオンで、ノートにサマリがある場合のみ表示
            return (SessionEntity.IsHomePageViewMemoSummary && value is bool && (bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is Visibility && (Visibility)value == Visibility.Visible);
        }
    }
}
