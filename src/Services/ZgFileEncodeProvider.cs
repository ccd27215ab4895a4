/*
 * Builds a .zg file from an mp3 and its section text, in the reverse order of the decode path.
 * Both files are copied into a folder under Encode named after the mp3, and that folder is zipped
 * with the ZIP password into targetPath. FileEncrypt.EncryptFile is then run on targetPath with
 * the ZG password, and the work folder is removed whether or not these steps succeed.
 */
using music_player.Common;
using music_player.Model;
using System.IO;

namespace music_player.Services
{
    /// <summary>
    /// 从mp3文件和Txt文件生成加密的zg文件
    /// </summary>
    internal class ZgFileEncodeProvider
    {
        /// <summary>
        /// 将mp3文件和txt文件复制到工作目录 压缩并加密为zg文件 最后删除工作目录
        /// </summary>
        /// <param name="mp3Path"></param>
        /// <param name="txtPath"></param>
        /// <param name="targetPath"></param>
        /// <param name="processResult"></param>
        /// <returns></returns>
        public static Result ZipAndEncodeFile(string mp3Path, string txtPath, string targetPath, Action<int, int>? processResult = null)
        {
            if (!File.Exists(mp3Path) || !File.Exists(txtPath))
            {
                return Result.Fail("文件不存在");
            }

            var encodeWorkPath = ZgFilePathProvider.GetEncodeWorkPath();
            var workPath = Path.Combine(encodeWorkPath, Path.GetFileNameWithoutExtension(mp3Path));

            // A leftover folder from an earlier run with the same mp3 name is cleared so stale
            // files are not zipped in.
            if (Directory.Exists(workPath))
            {
                Directory.Delete(workPath, true);
            }

            Directory.CreateDirectory(workPath);

            var mp3FilePath = Path.Combine(workPath, Path.GetFileName(mp3Path));
            var txtFilePath = Path.Combine(workPath, Path.GetFileName(txtPath));

            try
            {
                File.Copy(mp3Path, mp3FilePath, true);
                File.Copy(txtPath, txtFilePath, true);

                // The order is zip first, then encrypt. The decode path decrypts before it unzips,
                // so this order must match it.
                FileHelper.ZipFiles(workPath, FileConfig.ZIPPassword, targetPath);

                FileEncrypt.EncryptFile(targetPath, FileConfig.ZGPassword,
                    (len, value) => { processResult?.Invoke(len, value); });

                return new Result
                {
                    IsSuccess = true,
                    Message = "保存成功"
                };
            }
            catch (Exception ex)
            {
                return Result.Fail(ex.Message);
            }
            finally
            {
                // Runs on success and on failure, leaving only targetPath behind.
                Directory.Delete(workPath, true);
            }
        }
    }
}
