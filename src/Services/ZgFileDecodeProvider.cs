/*
 * Turns a .zg file back into its mp3 and section text. The source is copied into the Decode work
 * folder, the copy is decrypted with the ZG password, and the result is unzipped with the ZIP
 * password into a new randomly named folder under WorkPlace. The returned info holds the full
 * paths of the extracted mp3 and txt, so those files stay on disk for the caller.
 */
using music_player.Common;
using music_player.Model;
using System.IO;

namespace music_player.Services
{
    /// <summary>
    /// 解密Zg文件并解压
    /// </summary>
    public class ZgFileDecodeProvider
    {
        /// <summary>
        /// 解密并解压文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="processResult"></param>
        /// <returns></returns>
        public static Result<UnzipZgFileInfo> DecodeAndUnZipFile(string path, Action<int, int>? processResult = null)
        {
            var decodeWorkFile = ZgFilePathProvider.GetDecodeWorkPath(path);
            // Only the copy is handed to the decryptor, so the source .zg is never passed to it.
            // This copy sits outside the try, so a failure here throws instead of returning a
            // failed Result.
            File.Copy(path, decodeWorkFile, true);
            try
            {
                var result = FileEncrypt.DecryptFile(decodeWorkFile, FileConfig.ZGPassword,
                (len, value) => { processResult?.Invoke(len, value); });

                if (!result)
                {
                    return Result<UnzipZgFileInfo>.Fail("解密失败");
                }

                // A random folder name keeps separate decodes from extracting into the same place.
                var unzipDirectory = Path.Combine(ZgFilePathProvider.GetWorkPlacePath(), Path.GetRandomFileName());
                if (Directory.Exists(unzipDirectory))
                {
                    Directory.Delete(unzipDirectory, true);
                }
                Directory.CreateDirectory(unzipDirectory);

                var unzipFilePath = FileHelper.UnZips(decodeWorkFile, FileConfig.ZIPPassword, unzipDirectory);

                var fileinfoarr = new DirectoryInfo(unzipFilePath).GetFiles();

                // Only the top level of the extracted folder is searched, and the first file of
                // each extension wins, matched case-insensitively.
                var mp3File = fileinfoarr.FirstOrDefault(item => ".mp3".Equals(Path.GetExtension(item.Name), StringComparison.OrdinalIgnoreCase));
                var txtFile = fileinfoarr.FirstOrDefault(item => ".txt".Equals(Path.GetExtension(item.Name), StringComparison.OrdinalIgnoreCase));

                // Both files are required; an archive lacking either is reported as a failure.
                if (mp3File == null || txtFile == null)
                {
                    return Result<UnzipZgFileInfo>.Fail("解压失败");
                }

                return new Result<UnzipZgFileInfo>
                {
                    IsSuccess = true,
                    Message = "Success",
                    Data = new UnzipZgFileInfo(mp3File.FullName, txtFile.FullName)
                    {
                        Name = Path.GetFileNameWithoutExtension(path),
                        RealPath = path
                    }
                };
            }
            catch (Exception ex)
            {
                return Result<UnzipZgFileInfo>.Fail(ex.Message);
            }
        }
    }
}
