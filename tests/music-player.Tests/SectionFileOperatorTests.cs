/*
 * Tests that section files survive a write-and-read round trip, and that bad input fails with a
 * result rather than data.
 */
using music_player.Utils;

namespace music_player.Tests
{
    public class SectionFileOperatorTests
    {
        [Fact]
        public void Write_then_read_gives_back_the_beats_and_sections()
        {
            var folder = SectionFiles.TempFolder();
            var sections = SectionFileOperator.Read(SectionFiles.WriteSong(Path.Combine(folder, "a.txt")), 7999.2).Data!;
            var copyPath = Path.Combine(folder, "b.txt");

            var written = SectionFileOperator.Write(copyPath, sections);
            var read = SectionFileOperator.Read(copyPath, 7999.2);

            Assert.True(written.IsSuccess, written.Message);
            Assert.True(read.IsSuccess, read.Message);
            var list = read.Data!;
            // The two unnamed leading beats come back as a section named Empty and marked IsEmpty.
            Assert.Equal(new[] { "Empty", "intro", "chorus", "outro" }, list.Select(item => item.SectionName));
            Assert.Equal(new[] { 1, 3, 7, 13 }, list.Select(item => item.StartBeatNo));
            Assert.True(list[0].IsEmpty);
            // The written first line keeps its fifth field, the section name, empty, so the Empty
            // name is not written back.
            Assert.Equal("", File.ReadAllLines(copyPath)[0].Split('|')[4]);
            var beats = list.SelectMany(item => item.MusicBeatList).ToList();
            Assert.Equal(Enumerable.Range(1, 16), beats.Select(item => item.BeatNo));
            // Beat 7 starts at 6 × 500 = 3000 and ends where beat 8 starts.
            Assert.Equal(3000, beats[6].StartTime);
            Assert.Equal(3500, beats[6].EndTime);
            // The read is given 7999.2 as the length, yet the last beat is expected to end at
            // 8000.
            Assert.Equal(8000, beats[^1].EndTime);
        }

        [Fact]
        public void Bad_arguments_and_bad_lines_fail()
        {
            var folder = SectionFiles.TempFolder();
            var badLine = Path.Combine(folder, "bad.txt");
            // The second field, the start time, is not a number.
            File.WriteAllText(badLine, "1|zero|1|12000|intro");

            Assert.False(SectionFileOperator.Write(Path.Combine(folder, "c.txt"), new()).IsSuccess);
            Assert.False(SectionFileOperator.Read("", 1000).IsSuccess);
            Assert.False(SectionFileOperator.Read(badLine, 1000).IsSuccess);
        }
    }
}
