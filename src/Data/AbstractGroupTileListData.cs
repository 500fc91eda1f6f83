/*
 * Base for group header tiles that gives each new tile a background brush from a fixed palette and
 * exposes a child count with a localized label. Subclasses call SetRandomColor, which takes the
 * next color from a counter shared by every instance of every subclass, so tiles are colored in
 * creation order. ResetColorSequence starts that order again from the first color.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Data {
    //グループタイル用リストデータ抽象クラス
    public abstract class AbstractGroupTileListData : AbstractListData {
        private SolidColorBrush _Background;
        /// <summary>
        /// Static, so one counter serves all subclasses; it only grows, and it is reduced modulo
        /// the palette length when a color is picked.
        /// </summary>
        private static int _ColorSequence = 0;
        private static readonly Color[] _ColorList = new List<Color>() {
            Color.FromArgb(255, 0, 150, 220),
            Color.FromArgb(255, 239, 144, 58),
            Color.FromArgb(255, 68, 93, 176),
            Color.FromArgb(255, 176, 68, 154),
            Color.FromArgb(255, 0, 160, 191),
            Color.FromArgb(255, 239, 74, 73)
        }.ToArray();
        private int _ChildNum;

        /// <summary>
        /// タイルの背景色
        /// </summary>
        public SolidColorBrush Background {
            get { return this._Background; }
            set {
                base.SetProperty(ref this._Background, value, null);
            }
        }

        /// <summary>
        /// 背景色の割り当て順を先頭に戻す
        /// </summary>
        public static void ResetColorSequence() {
            _ColorSequence = 0;
        }

        /// <summary>
        /// 配下のノート数
        /// </summary>
        public int ChildNum {
            get { return this._ChildNum; }
            set {
                base.SetProperty(ref this._ChildNum, value, null);
                // ChildNumLabel is computed from ChildNum and has no setter of its own, so its
                // change is raised here by name.
                OnPropertyChanged("ChildNumLabel");
            }
        }

        /// <summary>
        /// ノート数の表示文字列
        /// </summary>
        public string ChildNumLabel {
            get {
                return ResourceManager.GetMessage("TILE_NOTE_NUM", this.ChildNum.ToString());
            }
        }

        /// <summary>
        /// 背景色を順番に割り当てる
        /// </summary>
        protected void SetRandomColor() {
            // Cycles through the six colors: a sequence value of 7 picks 7 % 6 = 1, the second
            // entry.
            Color color = _ColorList[_ColorSequence % _ColorList.Length];
            this.Background = new SolidColorBrush(color);
            _ColorSequence++;
        }
    }
}
