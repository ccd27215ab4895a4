/*
 * Holds the loaded song's length, waveform and section list for the waveform view, and turns UI
 * actions into section edits. Every edit goes through MusicSectionUtil, whose returned list
 * replaces SectionList and raises SectionDataChanged; the current section is then found again in
 * that list. Playback time comes in through CurrentPosition and goes out as CurrentBeatChanged,
 * while seeks go out through the SeekTo event.
 */
using music_player.Model;
using music_player.Utils;
using NAudio.Wave;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace music_player.ViewModels
{
    /// <summary>
    /// 波形图和段落的数据: 歌曲时长、波形、段落、当前段落和播放位置
    /// </summary>
    public class WaveViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 波形每秒的点数
        /// </summary>
        private const int WavePointsPerSecond = 100;

        private string _wavePath = "";
        private double _totalTime;
        private float[]? _waveData;
        private List<MusicSectionBean>? _sectionList;
        private MusicSectionBean? _currentSection;
        private double _currentPosition;
        /// <summary>
        /// The last beat reported by CurrentBeatChanged, compared by reference to suppress repeats.
        /// </summary>
        private MusicBeatBean? _currentBeat;

        public event PropertyChangedEventHandler? PropertyChanged;
        public event Action<double>? SeekTo;
        public event Action<MusicBeatBean?>? CurrentBeatChanged;
        public event Action<MusicSectionBean?>? CurrentSectionChanged;
        public event Action<string, List<MusicSectionBean>>? SectionDataChanged;
        public event Action<float[]>? WaveDataChanged;

        /// <summary>
        /// 歌曲时长(秒)
        /// </summary>
        public double TotalTime
        {
            get => _totalTime;
            set { _totalTime = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// 交替的左右声道峰值
        /// </summary>
        public float[]? WaveData
        {
            get => _waveData;
            set { _waveData = value; OnPropertyChanged(); }
        }

        public List<MusicSectionBean>? SectionList
        {
            get => _sectionList;
            set
            {
                _sectionList = value;
                OnPropertyChanged();
                if (value != null)
                {
                    // Not raised when the list is set to null.
                    SectionDataChanged?.Invoke(_wavePath, value);
                }
            }
        }

        public MusicSectionBean? CurrentSection
        {
            get => _currentSection;
            set
            {
                _currentSection = value;
                OnPropertyChanged();
                // Raised on every set, also when the value is unchanged.
                CurrentSectionChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Nearest sections by start beat: with starts 1, 17 and 33 and the current section at 17,
        /// Prev is 1 and Next is 33. Both are null at either end or when no section is current.
        /// </summary>
        public MusicSectionBean? PrevSection => CurrentSection == null ? null
            : SectionList?.Where(item => item.StartBeatNo < CurrentSection.StartBeatNo).MaxBy(item => item.StartBeatNo);

        public MusicSectionBean? NextSection => CurrentSection == null ? null
            : SectionList?.Where(item => item.StartBeatNo > CurrentSection.StartBeatNo).MinBy(item => item.StartBeatNo);

        /// <summary>
        /// 播放位置(秒)
        /// </summary>
        public double CurrentPosition
        {
            get => _currentPosition;
            set
            {
                _currentPosition = value;
                OnPropertyChanged();
                // Seconds become ms, so 12.5 s looks for the beat covering 12500 ms. The event
                // fires only when that beat changes, not on every position update.
                var beat = GetBeatByMills(value * 1000);
                if (beat != _currentBeat)
                {
                    _currentBeat = beat;
                    CurrentBeatChanged?.Invoke(beat);
                }
            }
        }

        /// <summary>
        /// 跳转到某位置(秒)
        /// </summary>
        public double SeekToPosition
        {
            set => SeekTo?.Invoke(value);
        }

        /// <summary>
        /// 点击某位置(秒)所在的段落
        /// </summary>
        public double ClickSectionWithPosition
        {
            // Seconds become ms, and the section SectionContainsBeat returns for the beat at that
            // time becomes current; with no list, the current section is cleared.
            set => CurrentSection = SectionList == null ? null
                : MusicSectionUtil.SectionContainsBeat(SectionList, GetBeatByMills(value * 1000)!);
        }

        /// <summary>
        /// 当前段落的开始拖动到某节拍
        /// </summary>
        public MusicBeatBean SlideToStartBeat
        {
            // After a start drag the section begins at the new beat, so that beat's number is used
            // to find the section again.
            set => ModifyCurrentSection(null, value, null, value.BeatNo);
        }

        /// <summary>
        /// 当前段落的结尾拖动到某节拍
        /// </summary>
        public MusicBeatBean SlideToEndBeat
        {
            // An end drag keeps the start, so the old start beat number finds the section again.
            set => ModifyCurrentSection(null, null, value, CurrentSection?.StartBeatNo);
        }

        /// <summary>
        /// Order matters: the current section is cleared first, and the duration is read before the
        /// section file because ReadAsync takes it in ms. The reader is closed right after.
        /// </summary>
        public async Task SetDataSource(string wavePath, string txtPath)
        {
            _wavePath = wavePath;
            CurrentSection = null;
            using (var reader = new Mp3FileReader(wavePath))
            {
                TotalTime = reader.TotalTime.TotalSeconds;
            }

            var result = await SectionFileOperator.ReadAsync(txtPath, TotalTime * 1000);
            SectionList = result.Data;

            WaveData = await WaveGenerator.GenerateAsync(wavePath, 0, 0, WavePointsPerSecond);
            WaveDataChanged?.Invoke(WaveData);
        }

        /// <summary>
        /// 还没有命名的段落
        /// </summary>
        public bool IsEmptySectionList()
        {
            // Also true for an empty list.
            return SectionList == null || SectionList.All(item => item.IsEmpty);
        }

        public MusicBeatBean? GetBeatByMills(double mills)
        {
            // Beats are searched in list order, each covering its StartTime up to but not
            // including its EndTime: a beat from 1000 to 1500 covers 1000, but 1500 belongs to the
            // next beat.
            return SectionList?.SelectMany(item => item.MusicBeatList)
                .FirstOrDefault(item => item.StartTime <= mills && item.EndTime > mills);
        }

        public void NewSection(string sectionName, MusicBeatBean beat)
        {
            if (SectionList == null)
            {
                return;
            }
            // The new section is made current by matching its start beat number.
            SectionList = MusicSectionUtil.NewSection_New(SectionList, beat, sectionName);
            CurrentSection = SectionList.FirstOrDefault(item => item.StartBeatNo == beat?.BeatNo);
        }

        public void DeleteSection()
        {
            if (SectionList == null || CurrentSection == null)
            {
                return;
            }
            SectionList = MusicSectionUtil.DeleteSection(SectionList, CurrentSection);
            // Nothing stays selected after a delete.
            CurrentSection = null;
        }

        public void ModifySectionName(string sectionName)
        {
            // A rename keeps the start beat, so the section is found again by it.
            ModifyCurrentSection(sectionName, null, null, CurrentSection?.StartBeatNo);
        }

        /// <summary>
        /// 当前段落提前一拍开始
        /// </summary>
        public void PrevStartBeat()
        {
            // Does nothing when no section is current or when the current section starts at the
            // lowest-numbered beat.
            var beat = GetNeighbourBeat(CurrentSection?.StartBeatNo, -1);
            if (beat != null)
            {
                SlideToStartBeat = beat;
            }
        }

        /// <summary>
        /// 当前段落推后一拍结束
        /// </summary>
        public void NextEndBeat()
        {
            var beat = GetNeighbourBeat(CurrentSection?.EndBeatNo, 1);
            if (beat != null)
            {
                SlideToEndBeat = beat;
            }
        }

        /// <summary>
        /// Sorts all beats by BeatNo and returns the one offset places from beatNo. With beats 1 to
        /// 100, beatNo 1 and offset -1 give index -1, so the result is null; an unknown or null
        /// beatNo also gives null.
        /// </summary>
        private MusicBeatBean? GetNeighbourBeat(int? beatNo, int offset)
        {
            var beatList = SectionList?.SelectMany(item => item.MusicBeatList).OrderBy(item => item.BeatNo).ToList();
            var index = beatList?.FindIndex(item => item.BeatNo == beatNo) ?? -1;
            return index < 0 ? null : beatList!.ElementAtOrDefault(index + offset);
        }

        private void ModifyCurrentSection(string? sectionName, MusicBeatBean? startBeat, MusicBeatBean? endBeat, int? currentStartBeatNo)
        {
            if (SectionList == null || CurrentSection == null)
            {
                return;
            }
            // Kept in a local because the same instance is passed to ModifySection and then looked
            // for in the returned list.
            var currentSection = CurrentSection;
            SectionList = MusicSectionUtil.ModifySection(SectionList, currentSection, sectionName, startBeat, endBeat);
            // 修改被拒绝时段落列表不变, 当前段落也不变
            CurrentSection = SectionList.Contains(currentSection)
                ? currentSection
                : SectionList.FirstOrDefault(item => item.StartBeatNo == currentStartBeatNo);
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
