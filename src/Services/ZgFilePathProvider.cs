/*
 * Supplies the scratch folders used by the zg encode and decode steps. All of them sit under a
 * WorkPlace folder in the process's current working directory, and each folder is created the
 * first time it is requested.
 */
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
            var decodePath = Path.Combine(GetWorkPlacePath(), "Decode");
            if (!Directory.Exists(decodePath))
            {
                Directory.CreateDirectory(decodePath);
            }

            // The work file keeps the source's file name. Two sources with the same name therefore
            // share one work path, and the later copy overwrites the earlier.
            return Path.Combine(decodePath, Path.GetFileName(path));
        }

        public static string GetEncodeWorkPath()
        {
            var encodePath = Path.Combine(GetWorkPlacePath(), "Encode");
            if (!Directory.Exists(encodePath))
            {
                Directory.CreateDirectory(encodePath);
            }

            return encodePath;
        }
    }
}
