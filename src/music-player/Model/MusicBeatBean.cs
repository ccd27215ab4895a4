namespace music_player.Model
{
    /// <summary>
    /// 节拍
    /// </summary>
    public class MusicBeatBean
    {
        public int BeatNo { get; set; }

        /// <summary>
        /// 开始时间(毫秒)
        /// </summary>
        public int StartTime { get; set; }

        /// <summary>
        /// 结束时间(毫秒)
        /// </summary>
        public int EndTime { get; set; }

        /// <summary>
        /// 段落内的拍号(1~4)
        /// </summary>
        public int RepeatBeatNo { get; set; }

        /// <summary>
        /// 每分钟节拍数 x 100
        /// </summary>
        public int Bpm { get; set; }

        /// <summary>
        /// 段落名称, 不是段落开始的节拍为空
        /// </summary>
        public string SectionName { get; set; } = "";
    }
}
