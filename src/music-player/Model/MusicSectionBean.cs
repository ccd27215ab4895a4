/*
 * A named run of consecutive beats. Its start and end come from the first and last beats of
 * MusicBeatList. Its title and bar color come from the first SectionKinds entry whose Name occurs
 * in SectionName (case-sensitive), with gray as the default when none matches.
 */
using System.Windows.Media;

namespace music_player.Model
{
    /// <summary>
    /// 段落
    /// </summary>
    public class MusicSectionBean
    {
        /// <summary>
        /// Order matters: the lookup takes the first contained Name, so a name holding two kind
        /// names gets the earlier entry's title and color.
        /// </summary>
        private static readonly (string Name, string Title, byte R, byte G, byte B)[] SectionKinds =
        {
            ("intro", "前奏", 0x3A, 0x7B, 0xD5),
            ("up", "上扬", 0x2E, 0xA0, 0x6B),
            ("down", "下行", 0x1F, 0x8A, 0x9E),
            ("verse", "演唱副歌", 0xC7, 0x7D, 0x1A),
            ("chorus", "副歌", 0xD0, 0x4E, 0x4E),
            ("bridge", "连接段", 0x7A, 0x6A, 0x3C),
            ("outro", "尾奏", 0x4F, 0x5D, 0x9A),
            ("flash", "爆点", 0xC2, 0x3B, 0x8C),
        };

        public string SectionName { get; set; } = "";

        public List<MusicBeatBean> MusicBeatList { get; set; } = new List<MusicBeatBean>();

        /// <summary>
        /// First() and Last() throw on an empty list, so every derived start and end value needs at
        /// least one beat.
        /// </summary>
        public MusicBeatBean StartBeat => MusicBeatList.First();

        public MusicBeatBean EndBeat => MusicBeatList.Last();

        public int StartBeatNo => StartBeat.BeatNo;

        public int EndBeatNo => EndBeat.BeatNo;

        public int StartTime => StartBeat.StartTime;

        public int EndTime => EndBeat.EndTime;

        /// <summary>
        /// 未命名的开头节拍组成的占位段落
        /// </summary>
        public bool IsEmpty => SectionName.Contains("Empty", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// 段落的中文名称, 如 chorus2 => 副歌2
        /// </summary>
        public string SectionTitle => Kind is { Name: not null } kind ? SectionName.Replace(kind.Name, kind.Title) : SectionName;

        /// <summary>
        /// 段落条的颜色
        /// </summary>
        public Brush SectionColor => new SolidColorBrush(Kind is { Name: not null } kind
            ? Color.FromRgb(kind.R, kind.G, kind.B)
            : Color.FromRgb(0x55, 0x55, 0x55));

        /// <summary>
        /// 段落名称中的段落类型
        /// </summary>
        private (string Name, string Title, byte R, byte G, byte B) Kind =>
            Array.Find(SectionKinds, kind => SectionName.Contains(kind.Name));
    }
}
