/*
 * Holds two favorite flags, each kept in a private field behind a property that reads and writes
 * it without checks.
 */
namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    public class ModifyDataEntity
    {
        /// <summary>
        /// Both flags start false, so a new instance is neither in favorite-edit state nor a
        /// favorite.
        /// </summary>
        private bool _isEditFavorite = false;
        private bool _isFavorite = false;

        /// <summary>
        /// お気に入り編集状態
        /// </summary>
        public bool isEditFavorite { get { return _isEditFavorite; } set { _isEditFavorite = value; } }

        /// <summary>
        /// お気に入り
        /// </summary>
        public bool isFavorite { get { return _isFavorite; } set { _isFavorite = value; } }

    }
}
