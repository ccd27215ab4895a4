using System.IO;

namespace music_player.Services
{
    internal class ZgFilePathProvider
    {
        /// <summary>
        /// 解压Zg文件的的临时的工作环境创建
        /// </summary>
        /// <returns></returns>
        public static string GetWorkPlacePath()
        {
            var workPalace = Path.Combine(Directory.GetCurrentDirectory(), "WorkPlace");

            if (!Directory.Exists(workPalace))
            {
                Directory.CreateDirectory(workPalace);
            }

            return workPalace;
        }

        public static string GetDecodeWorkPath(string path)
        {
            var path2 = Path.Combine(GetWorkPlacePath(), "Decode");
            if (!Directory.Exists(path2))
            {
                Directory.CreateDirectory(path2);
            }

            return Path.Combine(path2, Path.GetFileName(path));
        }

        public static string GetEncodeWorkPath()
        {
            var path2 = Path.Combine(GetWorkPlacePath(), "Encode");
            if (!Directory.Exists(path2))
            {
                Directory.CreateDirectory(path2);
            }

            return path2;
        }
    }
}
