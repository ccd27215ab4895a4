/*
 * Pairs the mp3 and section-text paths of an extracted zg file with the sections loaded for it;
 * Save writes those sections back to the text file.
 */
using Infrastructure.Entites;
using music_player.Utils;

namespace music_player.Model
{
    /// <summary>
    /// 解压后的Zg文件: mp3文件和段落文件
    /// </summary>
    public class UnzipZgFileInfo : ZgFileHistoryInfo
    {
        public UnzipZgFileInfo(string mp3Path, string txtPath)
        {
            Mp3Path = mp3Path;
            TxtPath = txtPath;
        }

        public string Mp3Path { get; }

        public string TxtPath { get; }

        public List<MusicSectionBean> MusicSections { get; set; } = new List<MusicSectionBean>();

        /// <summary>
        /// 将当前段落写回段落文件
        /// </summary>
        public Result Save()
        {
            // Returns SectionFileOperator's result as is.
            return SectionFileOperator.Write(TxtPath, MusicSections);
        }
    }
}
