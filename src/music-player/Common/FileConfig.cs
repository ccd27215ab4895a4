namespace music_player.Common
{
    /// <summary>
    /// Zg文件格式的密码
    /// </summary>
    public static class FileConfig
    {
        /// <summary>
        /// 加密zip得到zg文件的密码
        /// </summary>
        public const string ZGPassword = "Playeah.zg";

        /// <summary>
        /// 压缩mp3和段落文件的zip密码
        /// </summary>
        public const string ZIPPassword = "Playeah.zip";
    }
}
