/*
 * Wraps SharpZipLib's FastZip to pack a folder into a password-protected zip and to unpack one.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace music_player.Common
{
    public static class FileHelper
    {
        /// <summary>
        /// 将目录下的文件压缩为带密码的zip文件
        /// </summary>
        public static void ZipFiles(string folder, string password, string zipPath)
        {
            var fastZip = new FastZip { Password = password };
            // Non-recursive with no filter: only the files directly in the folder are added.
            fastZip.CreateZip(zipPath, folder, false, null);
        }

        /// <summary>
        /// 解压带密码的zip文件到目录, 返回文件所在目录
        /// </summary>
        public static string UnZips(string zipPath, string password, string folder)
        {
            var fastZip = new FastZip { Password = password };
            fastZip.ExtractZip(zipPath, folder, null);
            // Returns the target folder exactly as it was passed in.
            return folder;
        }
    }
}
