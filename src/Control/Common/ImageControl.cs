/*
 * Static helpers that check, rotate, shrink and thumbnail image attachments held as StorageFile
 * objects, using the WPF bitmap decoders and encoders. The public methods find the format from the
 * file name through DDCCode.FileName2MimeType and pass the work to one Transform method per
 * format. Each Transform method reads only the first frame, may rotate and downscale it, and
 * encodes to memory before it overwrites the destination, so the source and destination can be the
 * same file. A JPEG is rotated by rewriting its EXIF Orientation tag, while BMP, PNG and GIF
 * pixels are turned. Auto-resize depends on the current user's settings and reports new sizes
 * through ListControl.UpdateAttachFileSize, and thumbnails are always JPEG with the orientation
 * applied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Common
{
    /// <summary>
    /// Holds no state of its own, so every method works only from its arguments, the current user's
    /// settings and the file system.
    /// </summary>
    public static class ImageControl
    {
        /// <summary>
        /// Mirrors the values of the EXIF Orientation tag (tag 274), whose defined values run from
        /// 1 to 8. Here 0 stands for a tag that is missing or could not be read, and every method
        /// treats it the same as Normal.
        /// </summary>
        public enum PhotoOrientation : ushort
        {
            /// <summary>
            /// Normal.
            /// </summary>
            Unspecified = 0,
            /// <summary>
            /// Normal (synonym for 0)
            /// </summary>
            Normal = 1,
            /// <summary>
            /// Mirror horizontal
            /// </summary>
            FlipHorizontal = 2,
            /// <summary>
            /// Rotate 180
            /// </summary>
            Rotate180 = 3,
            /// <summary>
            /// Mirror vertical
            /// </summary>
            FlipVertical = 4,
            /// <summary>
            /// Mirror horizontal and rotate 270 (90 CW)
            /// </summary>
            Transpose = 5,
            /// <summary>
            /// Rotate 90 (270 CCW)
            /// </summary>
            Rotate270 = 6,
            /// <summary>
            /// Mirror horizontal and rotate 90 (270 CW)
            /// </summary>
            Transverse = 7,
            /// <summary>
            /// Rotate 270 (90 CCW)
            /// </summary>
            Rotate90 = 8
        }
        /// <summary>
        /// Angles in whole degrees. For BMP, PNG and GIF the int value goes straight into a WPF
        /// RotateTransform, where a positive angle turns clockwise. For JPEG it picks a row of the
        /// EXIF mapping table in TransformJpeg. Rotate0 means no turn, and the Transform methods
        /// then take their copy-or-skip path.
        /// </summary>
        public enum RotateAngle : int
        {
            Rotate0 = 0,
            Rotate90 = 90,
            Rotate180 = 180,
            Rotate270 = 270
        }

        /// <summary>
        /// Returns true only for formats that this class can both rotate and resize: JPEG, BMP, PNG
        /// and single-frame GIF. The type is judged by the file name alone, so a misnamed file is
        /// judged by its extension. TIFF is recognized but refused, and a null target gives false.
        /// </summary>
        public static bool IsEditSupportFile(StorageFile target)
        {
            if (target == null)
            {
                return false;
            }
            DDCCode.MimeType mimeType = DDCCode.FileName2MimeType(target.Name);

            switch (mimeType)
            {
                case DDCCode.MimeType.JPEG: return true;
                case DDCCode.MimeType.BMP: return true;
                case DDCCode.MimeType.GIF:
                    try
                    {
                        using (Stream stream = System.IO.File.Open(target.Path, FileMode.Open, FileAccess.Read))
                        {
                            var decoder = new System.Windows.Media.Imaging.GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                            // More than one frame means an animated GIF. It is refused because the
                            // Transform methods encode only Frames[0], which would drop the rest
                            // of the animation.
                            if (1 < decoder.Frames.Count)
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure to open or decode the GIF counts as unsupported and is not
                        // passed to the caller.
                        return false;
                    }
                case DDCCode.MimeType.PNG:  return true;
                case DDCCode.MimeType.TIFF: return false;
                default: return false;
            }
        }
        /// <summary>
        /// Reads the EXIF orientation from the first frame of a JPEG. Any other type, a null
        /// target, or a JPEG without readable metadata gives Unspecified. Unlike IsEditSupportFile,
        /// errors from opening or decoding the file are not caught and reach the caller.
        /// </summary>
        public static PhotoOrientation GetExifOrientation(StorageFile target)
        {
            PhotoOrientation result = PhotoOrientation.Unspecified;
            if (target == null)
            {
                return result;
            }
            DDCCode.MimeType mimeType = DDCCode.FileName2MimeType(target.Name);

            if (mimeType == DDCCode.MimeType.JPEG)
            {
                using (Stream stream = System.IO.File.Open(target.Path, FileMode.Open, FileAccess.Read))
                {
                    JpegBitmapDecoder decoder = new JpegBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                    BitmapMetadata metadata = decoder.Frames[0].Metadata as BitmapMetadata;
                    if (metadata != null)
                    {
                        result = GetExifOrientation(metadata);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Shows an image upright in a WPF Image control for a given EXIF orientation and leaves
        /// the file untouched. Quarter turns go into targetData.Rotation, so the decoded bitmap
        /// itself is turned. Mirroring goes into a ScaleTransform that becomes the control's
        /// RenderTransform. BitmapImage ignores property changes made after initialization, so
        /// callers should run this between BeginInit and EndInit.
        /// </summary>
        public static void Rotate(Image targetControl, BitmapImage targetData, PhotoOrientation orientation )
        {
            var group = new TransformGroup();
            // An orientation outside the listed cases adds nothing, so the control gets an empty
            // group and shows the bitmap as decoded.
            switch (orientation)
            {
                case PhotoOrientation.Unspecified: // 0: Normal
                case PhotoOrientation.Normal: // 1: Normal (synonym for 0)
                    group.Children.Add(new ScaleTransform(1, 1));
                    break;
                case PhotoOrientation.FlipHorizontal: // 2: Mirror horizontal
                    group.Children.Add(new ScaleTransform(-1, 1));
                    break;
                case PhotoOrientation.Rotate270: // 6: 90 degrees
                    targetData.Rotation = Rotation.Rotate90;
                    group.Children.Add(new ScaleTransform(1, 1));
                    break;
                case PhotoOrientation.Transverse: // 7: Mirror horizontal and rotate 90
                    targetData.Rotation = Rotation.Rotate90;
                    // The bitmap is turned 90 degrees first, and then the render transform mirrors
                    // it top to bottom around the control's center.
                    group.Children.Add(new ScaleTransform(1, -1));
                    break;
                case PhotoOrientation.Rotate180: // 3: 180 degrees
                    targetData.Rotation = Rotation.Rotate180;
                    group.Children.Add(new ScaleTransform(1, 1));
                    break;
                case PhotoOrientation.FlipVertical: // 4: Mirror vertical
                    group.Children.Add(new ScaleTransform(1, -1));
                    break;
                case PhotoOrientation.Rotate90: // 8: 270 degrees
                    targetData.Rotation = Rotation.Rotate270;
                    group.Children.Add(new ScaleTransform(1, 1));
                    break;
                case PhotoOrientation.Transpose: // 5: Mirror horizontal and rotate 270
                    targetData.Rotation = Rotation.Rotate270;
                    // Same pattern with a 270-degree bitmap turn and a vertical mirror.
                    group.Children.Add(new ScaleTransform(1, -1));
                    break;
            }

            // With the origin at the center, a -1 scale mirrors the image in place. With the
            // default origin (0,0), the mirrored image would land outside the control's bounds.
            targetControl.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
            // A new group is assigned on every call, so any mirroring left over from an earlier
            // orientation is replaced, even by an identity scale.
            targetControl.RenderTransform = group;
        }

        /// <summary>
        /// jpg/jpeg、bmp、png、gifファイルを指定角度分回転させる。
        /// </summary>
        /// <param name="target">ファイル</param>
        /// <param name="angle">角度</param>
        /// <returns>回転結果の正誤</returns>
        public static bool Rotate(StorageFile target, RotateAngle angle)
        {
            // Rotate0 returns false at once, so callers can tell that nothing was written. This
            // check must stay before the dispatch, because with equal paths the Transform methods
            // treat Rotate0 as "leave the file alone".
            if (angle == RotateAngle.Rotate0)
            {
                return false;
            }
            // The target is passed as both source and destination, so each Transform method
            // rewrites the file in place. Unsupported types, TIFF included, return false and leave
            // the file untouched.
            DDCCode.MimeType mimeType = DDCCode.FileName2MimeType(target.Name);
            try
            {
                switch (mimeType)
                {
                    case DDCCode.MimeType.JPEG: TransformJpeg(target, target, angle); break;
                    case DDCCode.MimeType.BMP: TransformBitmap(target, target, angle); break;
                    case DDCCode.MimeType.GIF: TransformGif(target, target, angle); break;
                    case DDCCode.MimeType.PNG: TransformPng(target, target, angle); break;
                    default: return false;
                }
            }
            catch (Exception)
            {
                // Errors from decoding or writing are rethrown unchanged. A false result therefore
                // covers only Rotate0 and unsupported types, and the caller must handle
                // exceptions.
                throw;
            }
            return true;
        }

        /// <summary>
        /// 指定したファイルのリサイズを行い、リサイズ後のファイルを返す。
        /// </summary>
        /// <param name="target">対象のファイル</param>
        /// <param name="listData">通知先のNotebookリスト情報構造体</param>
        /// <returns>リサイズ後のファイル(対象外の場合はnull)</returns>
        public static StorageFile Resize(StorageFile target, NotebookListData listData)
        {
            // Only files that IsEditSupportFile accepts go further, so animated GIFs and TIFFs are
            // never resized.
            if (!IsEditSupportFile(target))
            {
                return null;
            }

            // Null is the "nothing done" result for every early exit: no current user, auto-resize
            // turned off, a size that cannot be read, a size below the threshold, or a failure
            // during the resize.
            UserSettingEntity userEntity = UserSettingManager.GetCurrentUser();
            if (userEntity == null)
            {
                return null;
            }
            if (!userEntity.IsAutoResize)
            {
                return null;
            }

            UInt64 fileSize = 0;
            try
            {
                // The size is in whole megabytes, truncated by integer division. For example,
                // 5,500,000 bytes / 1024 = 5371, and 5371 / 1024 = 5. A threshold of 5 then
                // resizes the file and a threshold of 6 does not.
                fileSize = (UInt64)(new FileInfo(target.Path).Length / 1024 / 1024);
            }
            catch
            {
                return null;
            }
            // A threshold of 0 makes every supported file eligible, because the truncated size can
            // never be below 0.
            if (fileSize < (UInt64)userEntity.ResizeThreshold)
            {
                // ファイルサイズ(MB)がユーザー設定の閾値未満なのでリサイズしない。
                return null;
            }

            StorageFile resizedFile = null;
            // The original file is left untouched. The resized copy goes into the resize work
            // directory under the same name and replaces any earlier copy there. If the long side
            // is already no more than ResizePixelSize, the Transform method only copies the
            // original across, so the returned file can be an unchanged copy. The notebook list is
            // told about the new size before returning, and a failure there also discards the work
            // file.
            try
            {
                // リサイズ先ディレクトリ
                StorageFolder resizedDir = CacheDirectoryAccesor.GetResizeWorkDirAsync();
                // リサイズ先ファイル
                resizedFile = resizedDir.CreateFileAsync(target.Name, CreationCollisionOption.ReplaceExisting);

                // リサイズ処理
                Resize(target, resizedFile, (uint)userEntity.ResizePixelSize);

                // ノート一覧への通知
                ListControl.UpdateAttachFileSize(listData, resizedFile);
            }
            catch (Exception)
            {
                // On any failure the partly made work file is deleted, errors from that deletion
                // are ignored, and null is returned so the caller keeps using the original.
                if (resizedFile != null)
                {
                    try
                    {
                        resizedFile.DeleteAsync();
                    }
                    catch { }
                    resizedFile = null;
                }
            }
            return resizedFile;
        }
        /// <summary>
        /// Resizes in place the attachments of the page that DDC_note_get_all_pageNo lists first,
        /// overwriting each cached attachment file whose size reaches the user's threshold. No
        /// other page is visited. An attachment that cannot be found, measured or transformed is
        /// skipped, and the loop carries on.
        /// </summary>
        public static void Resize(NoteData noteData, NotebookListData listData)
        {
            // 対象アタッチメント検索
            List<string> pages = noteData.DDC_note_get_all_pageNo();
            if (pages.Count == 0)
            {
                return;
            }
            NotePageData pageData = noteData.DDC_note_get_page(pages[0]);
            if (pageData == null)
            {
                return;
            }
            if (pageData.DDC_page_attachmentCount == 0)
            {
                return;
            }
            UserSettingEntity userEntity = UserSettingManager.GetCurrentUser();
            if (userEntity == null)
            {
                return;
            }
            if (!userEntity.IsAutoResize)
            {
                return;
            }

            // ノートディレクトリ
            StorageFolder noteDir = null;
            try
            {
                // The note's cache directory is found from the user id, the drawer id and the
                // notebook id. If it cannot be found, nothing is resized.
                StorageFolder drawerDir = CacheDirectoryAccesor.GetDrawersDirAsync(userEntity.UserId, noteData.DDC_note_drawerId);
                noteDir = CacheDirectoryAccesor.GetNoteDirAsync(drawerDir, noteData.DDC_note_notebookId, false);
            }
            catch (Exception)
            {
                // 無視
                return;
            }

            foreach (AttachmentPropertyData attachPropData in pageData.DDC_page_get_all_attachs())
            {
                // アタッチメントファイル取得
                StorageFile attachFile = null;
                try
                {
                    // A lookup that throws skips only this attachment. A null result also ends up
                    // skipped, because IsEditSupportFile returns false for null.
                    attachFile = CacheDirectoryAccesor.GetAttachmentFileAsync(noteDir, attachPropData, false);
                }
                catch (Exception)
                {
                    continue;
                }

                // リサイズ符号化
                if (IsEditSupportFile(attachFile))
                {
                    // リサイズ対象なので実行
                    UInt64 fileSize = 0;
                    try
                    {
                        fileSize = (UInt64)(new FileInfo(attachFile.Path).Length / 1024 / 1024);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    // Uses the same whole-megabyte size as the single-file Resize. Here the resize
                    // runs on >= instead of returning on <, so the rule is the same.
                    if (fileSize >= (UInt64)userEntity.ResizeThreshold)
                    {
                        // ファイルサイズ(MB)がユーザー設定の閾値以上なのでリサイズ実行
                        try
                        {
                            // Source and destination are the same file, so the attachment is
                            // replaced. An image whose long side is already within ResizePixelSize
                            // is left as it is.
                            Resize(attachFile, attachFile, (uint)userEntity.ResizePixelSize);
                        }
                        catch (Exception)
                        {
                            // A failed resize skips the size notification for that attachment
                            // only.
                            continue;
                        }

                        // ノート一覧への通知
                        ListControl.UpdateAttachFileSize(listData, attachFile);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a JPEG thumbnail of srcFile in noteDir under a newly generated name. When
        /// listData names a different earlier thumbnail, that old file is deleted. The new file is
        /// returned even when listData is null. A null result means CreateThumbnail failed, and
        /// then nothing is deleted.
        /// </summary>
        public static StorageFile CreateThumbnailFile(StorageFolder noteDir, StorageFile srcFile, NotebookListData listData)
        {
            // サムネイルファイル名を作成
            string fileName = CacheDirectoryAccesor.CreateThumbnailFileName();

            StorageFile file = CreateThumbnail(srcFile, noteDir, fileName);
            
            // エラーならそのままReturn
            if (listData == null || file == null)
            {
                return file;
            }
            // 旧ファイルがいるなら消す
            if (0 < listData.DDC_nlist_thumbnailName.Length && file.Name != listData.DDC_nlist_thumbnailName)
            {
                // An empty stored name means there is no earlier thumbnail. A stored name equal to
                // the new file's name is skipped, so the new thumbnail is never deleted. Deletion
                // errors are ignored, so a missing old file does not fail the call.
                try
                {
                    StorageFile old = noteDir.GetFileAsync(listData.DDC_nlist_thumbnailName);
                    old.DeleteAsync(StorageDeleteOption.PermanentDelete);  // 前のを削除
                }
                catch { }
            }
            return file;
        }

        /// <summary>
        /// Shrinks source into dest so that the long side is at most longSideSize, with no
        /// rotation. It never enlarges. Types other than JPEG, BMP, GIF and PNG return quietly and
        /// leave dest untouched.
        /// </summary>
        private static void Resize(StorageFile source, StorageFile dest, uint longSideSize)
        {
            DDCCode.MimeType mimeType = DDCCode.FileName2MimeType(source.Name);
            switch (mimeType)
            {
                case DDCCode.MimeType.JPEG:
                    TransformJpeg(source, dest, RotateAngle.Rotate0, longSideSize);
                    break;
                case DDCCode.MimeType.BMP:
                    TransformBitmap(source, dest, RotateAngle.Rotate0, longSideSize);
                    break;
                case DDCCode.MimeType.GIF:
                    TransformGif(source, dest, RotateAngle.Rotate0, longSideSize);
                    break;
                case DDCCode.MimeType.PNG:
                    TransformPng(source, dest, RotateAngle.Rotate0, longSideSize);
                    break;
                default: return;
            }

        }

        /// <summary>
        /// source jpeg画像を、dest へ指定角度だけ回転させたjpeg画像を作成する。
        /// source と dest は、同じパスを指定してもよい。
        /// longSideSize にゼロ以上の数値を設定すると、表示サイズを変更する(0は変更なし)。
        /// </summary>
        /// <param name="source">変更元のjpegファイル</param>
        /// <param name="dest">変更先のjpegファイル</param>
        /// <param name="angle">回転角度</param>
        /// <param name="longSideSize">表示サイズの長辺を指定する(整数)</param>
        private static void TransformJpeg(StorageFile source, StorageFile dest, RotateAngle angle, uint longSideSize = 0)
        {
            // The stream stays open while the frame is encoded. With BitmapCacheOption.None the
            // decoder reads pixels from the stream when they are needed, so the stream is closed
            // only after encoding has finished.
            using (Stream sourceStream = System.IO.File.Open(source.Path, FileMode.Open, FileAccess.Read))
            {
                var sourceDecoder = new System.Windows.Media.Imaging.JpegBitmapDecoder(sourceStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                BitmapFrame sourceFrame = sourceDecoder.Frames[0];
                // Metadata that comes from a decoder is frozen. A clone is needed so that
                // UpdateExifOrientation can write the new orientation.
                BitmapMetadata metadata = (BitmapMetadata)sourceFrame.Metadata.Clone();
                var destEncoder = new JpegBitmapEncoder();

                // 表示用リサイズ処理
                BitmapSource resizedFrame = sourceFrame;
                // Only shrinking is applied. A scale of 1 or more, including the 1.0 returned for
                // longSideSize 0, keeps the original pixels. For example, 4000x3000 with
                // longSideSize 1600 gives a scale of 0.4 and a 1600x1200 frame.
                double scale = CalcOutputScaleRatio(sourceFrame, longSideSize);
                if (1 > scale)
                {
                    resizedFrame = new TransformedBitmap(sourceFrame, new ScaleTransform(scale, scale));
                }
                else if (RotateAngle.Rotate0 == angle)
                {
                    // With no turn and no shrink there is nothing to re-encode. A different dest
                    // gets a byte-for-byte copy. The same path is left as it is, which avoids a
                    // lossy JPEG re-encode.
                    if (source.Path != dest.Path)
                    {
                        // 回転なしの場合は、別ディレクトリへのコピー要求のみ
                        sourceStream.Close(); // Copy前にハンドルを閉じる
                        System.IO.File.Copy(source.Path, dest.Path, true);
                    }
                    return;
                }
                // The frame is rebuilt from the possibly scaled pixels, the source's embedded
                // thumbnail, the cloned metadata and the source color contexts.
                destEncoder.Frames.Add(BitmapFrame.Create(resizedFrame, sourceFrame.Thumbnail, metadata, sourceFrame.ColorContexts));

                // JPEG pixels are never turned here. The rotation is recorded only by changing the
                // EXIF Orientation tag, and the encoder then writes that tag.
                if (RotateAngle.Rotate0 != angle)
                {
                    // Exif 向き情報を更新して、画像を保存
                    PhotoOrientation origine = GetExifOrientation(metadata);
                    PhotoOrientation rotated = PhotoOrientation.Normal;
                    // Combines the current orientation with the requested turn. Examples: Normal
                    // (1) turned 90 becomes Rotate270 (6), and Rotate270 (6) turned 270 goes back
                    // to Normal (1). Mirrored values stay mirrored, so FlipHorizontal (2) turned
                    // 180 becomes FlipVertical (4). A value outside 0 to 8 matches no case and
                    // becomes Normal.
                    switch (origine)
                    {

                        case PhotoOrientation.Unspecified: // 0: Normal
                        case PhotoOrientation.Normal: // 1: Normal (synonym for 0)
                            switch ( angle )
                            {
                                case RotateAngle.Rotate90: rotated = PhotoOrientation.Rotate270; break;
                                case RotateAngle.Rotate180: rotated = PhotoOrientation.Rotate180; break;
                                case RotateAngle.Rotate270: rotated = PhotoOrientation.Rotate90; break;
                                default: break;
                            }
                            break;
                        case PhotoOrientation.FlipHorizontal: // 2: Mirror horizontal
                            switch (angle)
                            {
                                case RotateAngle.Rotate90: rotated = PhotoOrientation.Transverse; break;
                                case RotateAngle.Rotate180: rotated = PhotoOrientation.FlipVertical; break;
                                case RotateAngle.Rotate270: rotated = PhotoOrientation.Transpose; break;
                                default: break;
                            }
                            break;
                        case PhotoOrientation.Rotate270: // 6: 90 degrees
                            switch (angle)
                            {
                                case RotateAngle.Rotate90: rotated = PhotoOrientation.Rotate180; break;
                                case RotateAngle.Rotate180: rotated = PhotoOrientation.Rotate90; break;
                                case RotateAngle.Rotate270: rotated = PhotoOrientation.Normal; break;
                                default: break;
                            }
                            break;
                        case PhotoOrientation.Transverse: // 7: Mirror horizontal and rotate 90
                            switch (angle)
                            {
                                case RotateAngle.Rotate90: rotated = PhotoOrientation.FlipVertical; break;
                                case RotateAngle.Rotate180: rotated = PhotoOrientation.Transpose; break;
                                case RotateAngle.Rotate270: rotated = PhotoOrientation.FlipHorizontal; break;
                                default: break;
                            }
                            break;
                        case PhotoOrientation.Rotate180: // 3: 180 degrees
                            switch (angle)
                            {
                                case RotateAngle.Rotate90: rotated = PhotoOrientation.Rotate90; break;
                                case RotateAngle.Rotate180: rotated = PhotoOrientation.Normal; break;
                                case RotateAngle.Rotate270: rotated = PhotoOrientation.Rotate270; break;
                                default: break;
                            }
                            break;
                        case PhotoOrientation.FlipVertical: // 4: Mirror vertical
                            switch (angle)
                            {
                                case RotateAngle.Rotate90: rotated = PhotoOrientation.Transpose; break;
                                case RotateAngle.Rotate180: rotated = PhotoOrientation.FlipHorizontal; break;
                                case RotateAngle.Rotate270: rotated = PhotoOrientation.Transverse; break;
                                default: break;
                            }
                            break;
                        case PhotoOrientation.Rotate90: // 8: 270 degrees
                            switch (angle)
                            {
                                case RotateAngle.Rotate90: rotated = PhotoOrientation.Normal; break;
                                case RotateAngle.Rotate180: rotated = PhotoOrientation.Rotate270; break;
                                case RotateAngle.Rotate270: rotated = PhotoOrientation.Rotate180; break;
                                default: break;
                            }
                            break;
                        case PhotoOrientation.Transpose: // 5: Mirror horizontal and rotate 270
                            switch (angle)
                            {
                                case RotateAngle.Rotate90: rotated = PhotoOrientation.FlipHorizontal; break;
                                case RotateAngle.Rotate180: rotated = PhotoOrientation.Transverse; break;
                                case RotateAngle.Rotate270: rotated = PhotoOrientation.FlipVertical; break;
                                default: break;
                            }
                            break;
                    }
                    // Stores the value chosen by the table above in the cloned metadata, under the
                    // same query path that GetExifOrientation reads.
                    UpdateExifOrientation(metadata, rotated);
                }

                // dest への反映
                using (System.IO.MemoryStream tempStream = new System.IO.MemoryStream())
                {
                    // Encoding into memory first is what allows source and dest to be the same
                    // file. The read handle closes only after all pixels are encoded, and then
                    // FileMode.Create truncates and rewrites dest.
                    destEncoder.Save(tempStream);
                    tempStream.Seek(0, SeekOrigin.Begin);
                    sourceStream.Close(); // 読込ハンドルを閉じる
                    using (System.IO.FileStream stream = new System.IO.FileStream(dest.Path, FileMode.Create, FileAccess.Write))
                    {
                        byte[] buffer = new byte[tempStream.Length];
                        // After the seek back to 0, a MemoryStream read returns all the requested
                        // bytes, so one Read fills the buffer.
                        tempStream.Read(buffer, 0, (int)tempStream.Length);
                        stream.Write(buffer, 0, buffer.Length); // 存在しないディレクトリを指定すると例外発生
                        stream.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// source Bitmap画像を、dest へ指定角度だけ回転させたBitmap画像を作成する。
        /// source と dest は、同じパスを指定してもよい。
        /// longSideSize にゼロ以上の数値を設定すると、表示サイズを変更する(0は変更なし)。
        /// </summary>
        /// <param name="source">変更元のBitmapファイル</param>
        /// <param name="dest">変更先のBitmapファイル</param>
        /// <param name="angle">回転角度</param>
        /// <param name="longSideSize">表示サイズの長辺を指定する(整数)</param>
        private static void TransformBitmap(StorageFile source, StorageFile dest, RotateAngle angle, uint longSideSize = 0)
        {
            using (Stream sourceStream = System.IO.File.Open(source.Path, FileMode.Open, FileAccess.Read))
            {
                var sourceDecoder = new System.Windows.Media.Imaging.BmpBitmapDecoder(sourceStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                BitmapFrame sourceFrame = sourceDecoder.Frames[0];
                var destEncoder = new BmpBitmapEncoder();
                TransformGroup transformGroup = new TransformGroup();
                if (RotateAngle.Rotate0 != angle)
                {
                    // The pixels themselves are turned by the given number of degrees. A 90- or
                    // 270-degree turn therefore swaps the width and height of the output.
                    transformGroup.Children.Add(new RotateTransform((int)angle));
                }
                // The scale is measured on the frame before the turn. A quarter turn keeps the
                // same long side, so the result still fits longSideSize whatever the order of the
                // two transforms.
                double scale = CalcOutputScaleRatio(sourceFrame, longSideSize);
                if (1 > scale)
                {
                    transformGroup.Children.Add(new ScaleTransform(scale, scale));
                }
                // An empty group means no turn and no shrink. The file is then copied, or left
                // alone when the paths are equal, and not re-encoded.
                if (0 == transformGroup.Children.Count)
                {
                    if (source.Path != dest.Path)
                    {
                        // 変換指示がない＆コピー元とコピー先が異なる場合のみ、コピー処理を実行
                        sourceStream.Close(); // Copy前にハンドルを閉じる
                        System.IO.File.Copy(source.Path, dest.Path, true);
                    }
                    return;
                }
                using (MemoryStream outStream = new MemoryStream())
                {
                    var transformedBitmap = new TransformedBitmap(sourceFrame, transformGroup);
                    // The source frame's metadata, embedded thumbnail and color contexts are
                    // reused as they are, and no orientation tag is changed.
                    destEncoder.Frames.Add(BitmapFrame.Create(transformedBitmap, sourceFrame.Thumbnail, (BitmapMetadata)sourceFrame.Metadata, sourceFrame.ColorContexts));
                    destEncoder.Save(outStream);
                    outStream.Seek(0, SeekOrigin.Begin);
                    // The read handle is closed only after Save, for the same reason as in
                    // TransformJpeg: dest may be the source file itself.
                    sourceStream.Close(); // 読込ハンドルを閉じる
                    using (System.IO.FileStream stream = new System.IO.FileStream(dest.Path, FileMode.Create, FileAccess.Write))
                    {
                        byte[] buffer = new byte[outStream.Length];
                        outStream.Read(buffer, 0, (int)outStream.Length);
                        stream.Write(buffer, 0, buffer.Length); // 存在しないディレクトリを指定すると例外発生
                        stream.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// source PNG画像を、dest へ指定角度だけ回転させたPNG画像を作成する。
        /// source と dest は、同じパスを指定してもよい。
        /// longSideSize にゼロ以上の数値を設定すると、表示サイズを変更する(0は変更なし)。
        /// </summary>
        /// <param name="source">変更元のPNGファイル</param>
        /// <param name="dest">変更先のPNGファイル</param>
        /// <param name="angle">回転角度</param>
        /// <param name="longSideSize">表示サイズの長辺を指定する(整数)</param>
        private static void TransformPng(StorageFile source, StorageFile dest, RotateAngle angle, uint longSideSize = 0)
        {
            using (Stream sourceStream = System.IO.File.Open(source.Path, FileMode.Open, FileAccess.Read))
            {
                var sourceDecoder = new System.Windows.Media.Imaging.PngBitmapDecoder(sourceStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                BitmapFrame sourceFrame = sourceDecoder.Frames[0];
                var destEncoder = new PngBitmapEncoder();
                TransformGroup transformGroup = new TransformGroup();
                if (RotateAngle.Rotate0 != angle)
                {
                    // Same transform building as TransformBitmap: turn the pixels first, then
                    // shrink if the scale is below 1.
                    transformGroup.Children.Add(new RotateTransform((int)angle));
                }
                double scale = CalcOutputScaleRatio(sourceFrame, longSideSize);
                if (1 > scale)
                {
                    transformGroup.Children.Add(new ScaleTransform(scale, scale));
                }
                if (0 == transformGroup.Children.Count)
                {
                    if (source.Path != dest.Path)
                    {
                        // 変換指示がない＆コピー元とコピー先が異なる場合のみ、コピー処理を実行
                        sourceStream.Close(); // Copy前にハンドルを閉じる
                        System.IO.File.Copy(source.Path, dest.Path, true);
                    }
                    return;
                }
                using (MemoryStream outStream = new MemoryStream())
                {
                    var transformedBitmap = new TransformedBitmap(sourceFrame, transformGroup);
                    destEncoder.Frames.Add(BitmapFrame.Create(transformedBitmap, sourceFrame.Thumbnail, (BitmapMetadata)sourceFrame.Metadata, sourceFrame.ColorContexts));
                    // Interlacing is switched off, so the output is a non-interlaced PNG whatever
                    // the source used.
                    destEncoder.Interlace = PngInterlaceOption.Off;
                    destEncoder.Save(outStream);
                    outStream.Seek(0, SeekOrigin.Begin);
                    // Closed after encoding and before FileMode.Create truncates dest, which may
                    // be the source file.
                    sourceStream.Close(); // 読込ハンドルを閉じる
                    using (System.IO.FileStream stream = new System.IO.FileStream(dest.Path, FileMode.Create, FileAccess.Write))
                    {
                        byte[] buffer = new byte[outStream.Length];
                        outStream.Read(buffer, 0, (int)outStream.Length);
                        stream.Write(buffer, 0, buffer.Length); // 存在しないディレクトリを指定すると例外発生
                        stream.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// source GIF画像を、dest へ指定角度だけ回転させたGIF画像を作成する。
        /// source と dest は、同じパスを指定してもよい。
        /// longSideSize にゼロ以上の数値を設定すると、表示サイズを変更する(0は変更なし)。
        /// </summary>
        /// <param name="source">変更元のGIFファイル</param>
        /// <param name="dest">変更先のGIFファイル</param>
        /// <param name="angle">回転角度</param>
        /// <param name="longSideSize">表示サイズの長辺を指定する(整数)</param>
        private static void TransformGif(StorageFile source, StorageFile dest, RotateAngle angle, uint longSideSize = 0)
        {
            using (Stream sourceStream = System.IO.File.Open(source.Path, FileMode.Open, FileAccess.Read))
            {
                // Only the first frame is decoded and written, so a multi-frame GIF would lose its
                // other frames. IsEditSupportFile refuses such files on the resize paths.
                var sourceDecoder = new System.Windows.Media.Imaging.GifBitmapDecoder(sourceStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                BitmapFrame sourceFrame = sourceDecoder.Frames[0];
                var destEncoder = new GifBitmapEncoder();
                TransformGroup transformGroup = new TransformGroup();
                if (RotateAngle.Rotate0 != angle)
                {
                    transformGroup.Children.Add(new RotateTransform((int)angle));
                }
                double scale = CalcOutputScaleRatio(sourceFrame, longSideSize);
                if (1 > scale)
                {
                    transformGroup.Children.Add(new ScaleTransform(scale, scale));
                }
                if (0 == transformGroup.Children.Count)
                {
                    if (source.Path != dest.Path)
                    {
                        // 変換指示がない＆コピー元とコピー先が異なる場合のみ、コピー処理を実行
                        sourceStream.Close(); // Copy前にハンドルを閉じる
                        System.IO.File.Copy(source.Path, dest.Path, true);
                    }
                    return;
                }
                using (MemoryStream outStream = new MemoryStream())
                {
                    var transformedBitmap = new TransformedBitmap(sourceFrame, transformGroup);
                    destEncoder.Frames.Add(BitmapFrame.Create(transformedBitmap, sourceFrame.Thumbnail, (BitmapMetadata)sourceFrame.Metadata, sourceFrame.ColorContexts));
                    destEncoder.Save(outStream);
                    outStream.Seek(0, SeekOrigin.Begin);
                    // Closed after encoding and before dest is truncated, so that an in-place
                    // rewrite works.
                    sourceStream.Close(); // 読込ハンドルを閉じる
                    using (System.IO.FileStream stream = new System.IO.FileStream(dest.Path, FileMode.Create, FileAccess.Write))
                    {
                        byte[] buffer = new byte[outStream.Length];
                        outStream.Read(buffer, 0, (int)outStream.Length);
                        stream.Write(buffer, 0, buffer.Length); // 存在しないディレクトリを指定すると例外発生
                        stream.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Reads EXIF tag 274 (Orientation) from the JPEG APP1 block. The raw value, for example a
        /// ushort 6, is turned into text and parsed back as the enum, which gives Rotate270. A
        /// missing tag gives Unspecified. A FileFormatException from the query is treated the same
        /// way, and other exceptions reach the caller.
        /// </summary>
        private static PhotoOrientation GetExifOrientation(BitmapMetadata metadata)
        {
            PhotoOrientation result = PhotoOrientation.Unspecified;
            try
            {
                object tagValue = metadata.GetQuery("/app1/ifd/exif:{ushort=274}");
                if (tagValue != null)
                {
                    result = (PhotoOrientation)Enum.Parse(typeof(PhotoOrientation), tagValue.ToString());
                }
            }
            catch (FileFormatException)
            {
            }
            return result;
        }
        private static void UpdateExifOrientation(BitmapMetadata metadata, PhotoOrientation orientation)
        {
            // Writes the orientation as a ushort to the path that GetExifOrientation reads. The
            // metadata must be writable, such as the clone made in TransformJpeg.
            metadata.SetQuery("/app1/ifd/exif:{ushort=274}", (ushort)orientation);
        }

        /// <summary>
        /// Returns the factor that makes the longer pixel side equal to longSideSize, and 0 means
        /// no resize, giving 1.0. For example, 3000x4000 with 1600 gives 1600/4000 = 0.4. 800x600
        /// with 1600 gives 2.0, which callers ignore because they only apply factors below 1.
        /// Square images use the height.
        /// </summary>
        private static double CalcOutputScaleRatio(BitmapFrame frame, uint longSideSize)
        {
            if (0 == longSideSize)
            {
                return 1.0;
            }

            double scale;
            if (frame.PixelHeight >= frame.PixelWidth)
            {
                scale = (double)longSideSize / (double)frame.PixelHeight;
            }
            else
            {
                scale = (double)longSideSize / (double)frame.PixelWidth;
            }
            return scale;
        }

        /// <summary>
        /// Decodes the first frame of sourceFile and scales it down. For a JPEG it also applies the
        /// EXIF orientation through the encoder. The result is written as a JPEG named destName in
        /// destFolder, replacing any file with that name. Unlike the Transform methods, it also
        /// reads TIFF. It returns null for unsupported types and on any failure.
        /// </summary>
        private static StorageFile CreateThumbnail(StorageFile sourceFile, StorageFolder destFolder, string destName)
        {
            StorageFile result = null;
            DDCCode.MimeType mimeType = DDCCode.FileName2MimeType(sourceFile.Name);

            try
            {
                using (Stream sourceStream = System.IO.File.Open(sourceFile.Path, FileMode.Open, FileAccess.Read))
                {
                    BitmapDecoder decoder = null;
                    PhotoOrientation orientation = PhotoOrientation.Unspecified;
                    switch (mimeType)
                    {
                        case DDCCode.MimeType.JPEG:
                            decoder = new JpegBitmapDecoder(sourceStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                            // Orientation is read only for JPEG. Other formats keep Unspecified
                            // and are written as decoded.
                            BitmapMetadata metadata = decoder.Frames[0].Metadata.Clone() as BitmapMetadata;
                            if (metadata != null)
                            {
                                orientation = GetExifOrientation(metadata);
                            }
                            break;
                        case DDCCode.MimeType.BMP:
                            decoder = new BmpBitmapDecoder(sourceStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                            break;
                        case DDCCode.MimeType.GIF:
                            decoder = new GifBitmapDecoder(sourceStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                            break;
                        case DDCCode.MimeType.PNG:
                            decoder = new PngBitmapDecoder(sourceStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                            break;
                        case DDCCode.MimeType.TIFF:
                            decoder = new TiffBitmapDecoder(sourceStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                            break;
                        default: return null;
                    }

                    // サムネイルのサイズを短辺450以下・長辺1024以下に調節
                    int height = decoder.Frames[0].PixelHeight;
                    int width = decoder.Frames[0].PixelWidth;
                    int longSide;  //元画像のピクセル数の長い方
                    int shortSide; //元画像のピクセル数の短い方

                    // For equal sides the width counts as the long side, which makes no difference
                    // to the result.
                    if (width < height)
                    {
                        longSide = height;
                        shortSide = width;
                    }
                    else
                    {
                        longSide = width;
                        shortSide = height;
                    }
                    double scale;
                    // The short side is fitted to 450 first. A 4000x3000 photo gets 450/3000 =
                    // 0.15, giving 600x450, which is also under the long-side cap.
                    if (450 >= shortSide)
                    {
                        scale = 1;
                    }
                    else
                    {
                        scale = 450 / (double)shortSide;
                    }

                    // 1024を超えたら、1024に合わせる
                    if (1024D < scale * longSide)
                    {
                        // Long-side cap: 5000x500 first gets 450/500 = 0.9, but 0.9 * 5000 = 4500
                        // is above 1024. The scale then becomes 1024/5000 = 0.2048, giving about
                        // 1024x102.
                        scale = 1024D / longSide;
                    }

                    // サムネイル生成の用意
                    result = destFolder.CreateFileAsync(destName, CreationCollisionOption.ReplaceExisting);
                    // The destination file exists from this point on. Any later failure reaches
                    // the catch with result set, and the file is then removed. The output is
                    // always JPEG whatever the source format.
                    var destEncoder = new JpegBitmapEncoder();

                    TransformGroup transformGroup = new TransformGroup();
                    // Images with a short side of 450 or less and a long side of 1024 or less get
                    // a scale of 1 and are never enlarged.
                    if (1 > scale)
                    {
                        transformGroup.Children.Add(new ScaleTransform(scale, scale));
                    }

                    // サムネイル画像化
                    BitmapSource transformedFrame;
                    if (0 == transformGroup.Children.Count)
                    {
                        transformedFrame = decoder.Frames[0];
                    }
                    else
                    {
                        transformedFrame = new TransformedBitmap(decoder.Frames[0], transformGroup);
                    }
                    // The thumbnail is written with no metadata, embedded thumbnail or color
                    // profile, so no EXIF orientation survives. The orientation is applied to the
                    // pixels below instead.
                    destEncoder.Frames.Add(BitmapFrame.Create(transformedFrame, null, null, null));

                    // カメラからの写真だとEXIFでの画像の向きの情報があることが多いので、画像を回転
                    switch (orientation)
                    {
                        // The encoder's Rotation and flip settings change the encoded pixels, so
                        // the thumbnail is stored upright. For example, tag 6 (Rotate270) is
                        // written turned 90 degrees.
                        case PhotoOrientation.FlipHorizontal: // 2: Mirror horizontal
                            destEncoder.FlipHorizontal = true; // 水平反転
                            break;
                        case PhotoOrientation.Rotate270: // 6: 90 degrees
                            destEncoder.Rotation = Rotation.Rotate90; // 90°
                            break;
                        case PhotoOrientation.Transverse: // 7: Mirror horizontal and rotate 90
                            destEncoder.Rotation = Rotation.Rotate90; // 90°
                            destEncoder.FlipHorizontal = true; // 水平反転
                            break;
                        case PhotoOrientation.Rotate180: // 3: 180 degrees
                            destEncoder.Rotation = Rotation.Rotate180; // 180°
                            break;
                        case PhotoOrientation.FlipVertical: // 4: Mirror vertical
                            destEncoder.FlipVertical = true; // 垂直反転
                            break;
                        case PhotoOrientation.Rotate90: // 8: 270 degrees
                            destEncoder.Rotation = Rotation.Rotate270; // 270°
                            break;
                        case PhotoOrientation.Transpose: // 5: Mirror horizontal and rotate 270
                            destEncoder.Rotation = Rotation.Rotate270; // 270°
                            destEncoder.FlipHorizontal = true;  // 水平反転
                            break;
                        case PhotoOrientation.Unspecified: // 0: Normal
                        case PhotoOrientation.Normal: // 1: Normal (synonym for 0)
                        default:
                            break;
                    }

                    using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                    {
                        destEncoder.Save(stream);
                        stream.Seek(0, SeekOrigin.Begin);
                        // sourceFile stays open until the outer using block ends, and its pixels
                        // may still be read on demand. destFolder and destName must therefore not
                        // point at sourceFile.
                        using (FileStream destStream = new System.IO.FileStream(result.Path, FileMode.Create, FileAccess.Write))
                        {
                            byte[] buffer = new byte[stream.Length];
                            stream.Read(buffer, 0, (int)stream.Length);
                            destStream.Write(buffer, 0, buffer.Length);
                            destStream.Flush();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Errors from deleting the file are swallowed and null is returned, so callers see
                // every failure only as a null result.
                if (result != null)
                {
                    // ファイルの作り直しに失敗したらファイルを削除する
                    try
                    {
                        result.DeleteAsync(StorageDeleteOption.PermanentDelete);
                    }
                    catch { }
                    result = null;
                }
            }
            return result;
        }

    }
}
