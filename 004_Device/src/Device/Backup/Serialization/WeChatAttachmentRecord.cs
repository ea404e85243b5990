/*
 * Fills an attachment record for a chat message. From copies the name, cleaned local paths,
 * extension and size from files on disk, then SetAttachmentInfo builds the paths inside the
 * backup. These take the form Documents/accdir/folder/hash/name, where the folder depends on the
 * message type and the hash is HashHelper's MD5 of the chat id, so all attachments of one chat
 * share a directory.
 */
using System;
using System.Text;
using System.Reflection;
using System.IO;

using ZALRELIN.Common;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// 微信附件记录类，继承系统附件类型记录
    /// </summary>
    [Obfuscation(Feature = "renaming")]
    internal class WeChatAttachmentRecord : MsgAttachmentRecord
    {
        [Obfuscation(Feature = "renaming")]
        public int Id;
        /// <summary>
        /// Backup path of the thumbnail, set only when SetAttachmentInfo picks a thumbnail name.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public string PreviewPath;

        /// <summary>
        /// 原始图片所在的本地路径
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public string LocalPath;
        /// <summary>
        /// 原始图片缩略图所在的本地路径
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public string LocalThumb;

        /// <summary>
        /// For example, localid 12 with MsgType.Picture gives FileName "12.pic", Path
        /// "Documents/&lt;accdir&gt;/Img/&lt;hash&gt;/12.pic" and a PreviewPath ending in
        /// "12.pic_thum". The picture, video and GIF cases replace any FileName set earlier, while
        /// other types keep it and get a thumbnail only when LocalThumb is set.
        /// </summary>
        public void SetAttachmentInfo(string accdir, string chatid, int localid, MsgType msgtype, string extension)
        {
            string thumbpath = string.Empty;
            string folder = string.Empty;
            string chatHash = HashHelper.ComputeMD5(chatid, Encoding.UTF8, false);
            switch (msgtype)
            {
                case MsgType.Picture:
                    FileName = localid.ToString() + ".pic";
                    thumbpath = localid.ToString() + ".pic_thum";
                    folder = "Img";
                    break;
                case MsgType.Video:
                    FileName = localid.ToString() + ".mp4";
                    thumbpath = localid.ToString() + ".video_thum";
                    folder = "Video";
                    break;
                case MsgType.GifPicture:
                    // Uses the extension given by the caller, which From passes without a leading
                    // dot.
                    FileName = localid + "." + extension;
                    thumbpath = localid.ToString() + ".pic_thum";
                    folder = "OpenData";
                    break;
                default:
                    if (!string.IsNullOrEmpty(this.LocalThumb))
                    {
                        thumbpath = localid.ToString() + ".pic_thum";
                        folder = "OpenData";
                    }
                    break;
            }
            // Path is left unchanged when no file name was set, either by the switch or earlier.
            if (!string.IsNullOrEmpty(FileName))
            {
                this.Path = UnixPath.Combine("Documents", accdir, folder, chatHash, FileName);
            }
            if (!string.IsNullOrEmpty(thumbpath))
            {
                this.PreviewPath = UnixPath.Combine("Documents", accdir, folder, chatHash, thumbpath);
            }
        }

        /// <summary>
        /// 生成附件
        /// </summary>
        public void From(string accdir, string chatid, int localid, MsgType msgtype, string filepath, string thumbpath)
        {
            if (!String.IsNullOrEmpty(filepath))
            {
                this.FileName = UnixPath.GetFileName(filepath);
                // Characters that are invalid in file names become spaces, and the extension and
                // size below are taken from this cleaned path.
                this.LocalPath = UnixPath.ReplaceFileNameInvalidChars(filepath, ' ');
                this.Extension = UnixPath.GetExtension(this.LocalPath).TrimStart(new char[] { '.' });

                // Size is only filled when the cleaned path exists on this machine; otherwise it
                // keeps its previous value.
                if (File.Exists(this.LocalPath))
                {
                    FileInfo fi = new FileInfo(this.LocalPath);
                    this.Size = fi.Length;
                }
            }

            if (!String.IsNullOrEmpty(thumbpath))
            {
                this.LocalThumb = UnixPath.ReplaceFileNameInvalidChars(thumbpath, ' ');
            }
            // Called last because the default branch reads LocalThumb and the GIF branch uses
            // Extension, both set above.
            this.SetAttachmentInfo(accdir, chatid, localid, msgtype, this.Extension);
        }
    }
}
