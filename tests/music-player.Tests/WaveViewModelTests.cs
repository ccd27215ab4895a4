/*
 * Tests WaveViewModel's section editing and playback tracking on songs built by SectionFiles.
 * Positions are in seconds and beats last 500 ms, so position p lies in beat floor(p × 2) + 1.
 * Every test loads a fresh model. The lists raised by SectionDataChanged are collected to check
 * that the model announces the same list it holds.
 */
using music_player.Model;
using music_player.Utils;
using music_player.ViewModels;

namespace music_player.Tests
{
    public class WaveViewModelTests
    {
        private readonly List<List<MusicSectionBean>> _sectionData = new();

        /// <summary>
        /// The view model as SetDataSource leaves it: 16 beats of 500 ms, Empty 1-2, intro 3-6, chorus 7-12, outro 13-16.
        /// </summary>
        private WaveViewModel LoadSong(params string[] names)
        {
            var path = Path.Combine(SectionFiles.TempFolder(), "song.txt");
            if (names.Length == 0) SectionFiles.WriteSong(path); else SectionFiles.Write(path, names);
            // A TotalTime of 8 s matches the 8000 ms handed to Read, which is the end of beat 16.
            var model = new WaveViewModel { TotalTime = 8 };
            model.SectionDataChanged += (_, list) => _sectionData.Add(list);
            model.SectionList = SectionFileOperator.Read(path, 8000).Data;
            return model;
        }

        private static string Layout(WaveViewModel model) =>
            string.Join(" ", model.SectionList!.Select(item => $"{item.SectionName}:{item.StartBeatNo}-{item.EndBeatNo}"));

        private static MusicBeatBean Beat(WaveViewModel model, int beatNo) =>
            model.SectionList!.SelectMany(item => item.MusicBeatList).Single(item => item.BeatNo == beatNo);

        [Fact]
        public void Clicking_a_position_selects_its_section_and_neighbours()
        {
            var model = LoadSong();
            MusicSectionBean? changed = null;
            model.CurrentSectionChanged += section => changed = section;

            // 4.2 s is 4200 ms, inside beat 9 (4000–4500), which lies in chorus 7–12.
            model.ClickSectionWithPosition = 4.2;

            Assert.Equal("chorus", model.CurrentSection!.SectionName);
            Assert.Same(model.CurrentSection, changed);
            Assert.Equal("intro", model.PrevSection!.SectionName);
            Assert.Equal("outro", model.NextSection!.SectionName);
            Assert.Equal("副歌", changed!.SectionTitle);
        }

        [Fact]
        public void The_first_section_names_the_whole_song_and_a_later_one_four_beats()
        {
            var model = LoadSong(Enumerable.Repeat("", 16).ToArray());
            Assert.True(model.IsEmptySectionList());

            // Naming the first beat of an all-empty song turns the whole song into one section.
            model.NewSection("intro", model.SectionList![0].StartBeat);
            Assert.Equal("intro:1-16", Layout(model));
            Assert.False(model.IsEmptySectionList());

            // 2100 ms falls in beat 5. The new section takes beats 5–8, and the rest of intro
            // after it keeps its name.
            model.NewSection("chorus2", model.GetBeatByMills(2100)!);

            Assert.Equal("intro:1-4 chorus2:5-8 intro:9-16", Layout(model));
            Assert.Equal("chorus2", model.CurrentSection!.SectionName);
            Assert.Equal("副歌2", model.CurrentSection.SectionTitle);
            Assert.Same(model.SectionList, _sectionData[^1]);
        }

        [Fact]
        public void Deleting_joins_the_section_to_the_one_before()
        {
            var model = LoadSong();
            model.ClickSectionWithPosition = 4.2;

            // Chorus 7–12 joins intro 3–6, and the selection is cleared.
            model.DeleteSection();

            Assert.Equal("Empty:1-2 intro:3-12 outro:13-16", Layout(model));
            Assert.Null(model.CurrentSection);
            Assert.Same(model.SectionList, _sectionData[^1]);
        }

        [Fact]
        public void Renaming_keeps_the_beats_and_the_selection()
        {
            var model = LoadSong();
            model.ClickSectionWithPosition = 4.2;

            model.ModifySectionName("verse");

            Assert.Equal("Empty:1-2 intro:3-6 verse:7-12 outro:13-16", Layout(model));
            Assert.Equal("演唱副歌", model.CurrentSection!.SectionTitle);
        }

        [Fact]
        public void Moving_the_start_and_the_end_reshapes_the_neighbours()
        {
            var model = LoadSong();
            model.ClickSectionWithPosition = 4.2;

            // Each move shifts only the shared border: intro shrinks to 3–4, and later outro
            // shrinks to 15–16.
            model.SlideToStartBeat = Beat(model, 5);
            Assert.Equal("Empty:1-2 intro:3-4 chorus:5-12 outro:13-16", Layout(model));
            model.SlideToEndBeat = Beat(model, 14);
            Assert.Equal("Empty:1-2 intro:3-4 chorus:5-14 outro:15-16", Layout(model));
            // One beat each way: the start goes from 5 to 4 and the end from 14 to 15.
            model.PrevStartBeat();
            model.NextEndBeat();
            Assert.Equal("Empty:1-2 intro:3-3 chorus:4-15 outro:16-16", Layout(model));
            Assert.Equal("chorus:4-15", $"{model.CurrentSection!.SectionName}:{model.CurrentSection.StartBeatNo}-{model.CurrentSection.EndBeatNo}");
            // Beat numbers within the section restart at the new start, so beat 4, written with 4,
            // now counts 1.
            Assert.Equal(new[] { 1, 2, 3, 4, 1, 2, 3, 4 }, model.CurrentSection.MusicBeatList.Take(8).Select(item => item.RepeatBeatNo));

            // Beat 16 lies past chorus's end at 15, so the move is ignored.
            model.SlideToStartBeat = Beat(model, 16);
            Assert.Equal("Empty:1-2 intro:3-3 chorus:4-15 outro:16-16", Layout(model));
            Assert.Equal(4, model.CurrentSection!.StartBeatNo);

            model = LoadSong();
            // 2.2 s is beat 5, in intro; stretching its end to beat 12 swallows chorus 7–12 whole.
            model.ClickSectionWithPosition = 2.2;
            model.SlideToEndBeat = Beat(model, 12);
            Assert.Equal("Empty:1-2 intro:3-12 outro:13-16", Layout(model));
        }

        [Fact]
        public void The_position_tells_the_beat_under_it_once()
        {
            var model = LoadSong();
            var beats = new List<MusicBeatBean?>();
            model.CurrentBeatChanged += beats.Add;

            // 1.2 s and 1.4 s both lie in beat 3 (1000–1500), so only the first raises the event.
            // 9 s is past the 8 s song and raises null.
            model.CurrentPosition = 1.2;
            model.CurrentPosition = 1.4;
            model.CurrentPosition = 9;

            Assert.Equal(2, beats.Count);
            Assert.Equal(3, beats[0]!.BeatNo);
            Assert.Equal(12000, beats[0]!.Bpm);
            Assert.Null(beats[1]);
        }

        [Fact]
        public void Seeking_hands_the_position_to_the_player()
        {
            var model = LoadSong();
            double? seekTo = null;
            model.SeekTo += value => seekTo = value;

            // Setting SeekToPosition passes the value on through SeekTo unchanged.
            model.SeekToPosition = 2.5;

            Assert.Equal(2.5, seekTo);
        }

        [Fact]
        public void Deleting_the_first_section_gives_its_beats_to_the_next()
        {
            var sections = LoadSong("intro", "", "", "", "chorus", "", "", "").SectionList!;

            // There is no section before intro 1–4, so its beats go to chorus, leaving one section
            // of 8 beats.
            var result = MusicSectionUtil.DeleteSection(sections, sections[0]);

            Assert.Equal("chorus", result.Single().SectionName);
            Assert.Equal(8, result[0].MusicBeatList.Count);
        }
    }
}
