/*
 * Fades a Grid's opacity in or out over 800 ms for favoriting and unfavoriting, and keeps a static
 * flag that is true from the start of a fade until its storyboard reports Completed. Both public
 * methods go through one shared routine that differs only in its from and to values, so a caller
 * can poll IsRuntime to wait for the fade to end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Pelvitia.MyCloudBoard.Device.Desktop
{
    /// <summary>
    /// お気に入り登録／解除時のアニメーション
    /// </summary>
    public static class AnimationHelper
    {
        /// アニメーションの再生時間
        private static readonly TimeSpan FAVORITE_ANIMATION_TIME = TimeSpan.FromMilliseconds(800);

        /// <summary>
        /// Marked volatile so a reader polling IsRuntime sees the latest write without taking a
        /// lock.
        /// </summary>
        private static volatile bool _IsRuntime = false;

        /// <summary>
        /// アニメーション実行中かどうか
        /// </summary>
        public static bool IsRuntime
        {
            get { return _IsRuntime; }
        }

        /// <summary>
        /// お気に入り登録アニメーション（フェードイン）
        /// </summary>
        /// <param name="target">対象グリッド</param>
        public static void SetFavoriteAnimation(Grid target)
        {
            BeginFavoriteAnimation(target, 0.0, 1.0);
        }

        /// <summary>
        /// お気に入り解除アニメーション（フェードアウト）
        /// </summary>
        /// <param name="target">対象グリッド</param>
        public static void ResetFavoriteAnimation(Grid target)
        {
            BeginFavoriteAnimation(target, 1.0, 0.0);
        }

        private static void BeginFavoriteAnimation(Grid target, double from, double to)
        {
            _IsRuntime = true;

            // Set passes 0.0 to 1.0 and Reset passes 1.0 to 0.0, so the grid ends fully visible or
            // fully transparent.
            DoubleAnimation animation = new DoubleAnimation(from, to, new Duration(FAVORITE_ANIMATION_TIME));
            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            // 終了時に実行中フラグを落とす（呼び出し元はこのフラグを待つ）
            storyboard.Completed += (sender, e) => { _IsRuntime = false; };
            storyboard.Begin();
        }
    }
}
