/*
 * Tests the zg round trip. ZipAndEncodeFile packs an mp3 and a section file into a zg, and
 * DecodeAndUnZipFile unpacks it into working copies. Edits saved to the working section file are
 * carried by a new export. Failure cases are expected to return a result with a message, not
 * throw.
 */
using music_player.Model;
using music_player.Services;
using music_player.Utils;

namespace music_player.Tests
{
    public class ZgFileTests
    {
        [Fact]
        public void Import_opens_a_zg_made_of_an_mp3_and_a_section_file()
        {
            var folder = SectionFiles.TempFolder();
            var mp3Path = Path.Combine(folder, "import-song.mp3");
            var mp3Bytes = new byte[100_000];
            // Seed 7 makes the 100,000 random bytes the same on every run; they need not be a
            // playable mp3.
            new Random(7).NextBytes(mp3Bytes);
            File.WriteAllBytes(mp3Path, mp3Bytes);
            var txtPath = SectionFiles.WriteSong(Path.Combine(folder, "import-song.txt"));
            var zgPath = Path.Combine(folder, "我的歌.zg");

            var encoded = ZgFileEncodeProvider.ZipAndEncodeFile(mp3Path, txtPath, zgPath);
            var decoded = ZgFileDecodeProvider.DecodeAndUnZipFile(zgPath);

            Assert.True(encoded.IsSuccess, encoded.Message);
            Assert.True(decoded.IsSuccess, decoded.Message);
            var file = decoded.Data!;
            // The name comes from the zg file name without its extension, with non-ASCII
            // characters kept.
            Assert.Equal("我的歌", file.Name);
            Assert.Equal(zgPath, file.RealPath);
            Assert.Equal(mp3Bytes, File.ReadAllBytes(file.Mp3Path));
            Assert.Equal(File.ReadAllBytes(txtPath), File.ReadAllBytes(file.TxtPath));
            // The first four bytes differ from the zip local-header signature, so the zg is not a
            // plain zip.
            Assert.NotEqual(File.ReadAllBytes(zgPath)[..4], "PK\u0003\u0004"u8.ToArray());
        }

        [Fact]
        public void Files_that_are_not_zg_or_do_not_exist_fail_with_a_message()
        {
            var folder = SectionFiles.TempFolder();
            var notZg = Path.Combine(folder, "not-a-song.zg");
            File.WriteAllText(notZg, "just some text, neither zipped nor encrypted");

            var decoded = ZgFileDecodeProvider.DecodeAndUnZipFile(notZg);
            // The mp3 path does not exist, so encoding must fail.
            var encoded = ZgFileEncodeProvider.ZipAndEncodeFile(Path.Combine(folder, "missing.mp3"), notZg, Path.Combine(folder, "out.zg"));

            Assert.False(decoded.IsSuccess);
            Assert.False(string.IsNullOrEmpty(decoded.Message));
            Assert.False(encoded.IsSuccess);
            Assert.False(string.IsNullOrEmpty(encoded.Message));
        }

        [Fact]
        public void Export_carries_the_edited_sections()
        {
            var folder = SectionFiles.TempFolder();
            var mp3Path = Path.Combine(folder, "export-song.mp3");
            File.WriteAllBytes(mp3Path, new byte[] { 1, 2, 3 });
            var txtPath = SectionFiles.WriteSong(Path.Combine(folder, "export-song.txt"));
            var zgPath = Path.Combine(folder, "export-song.zg");
            ZgFileEncodeProvider.ZipAndEncodeFile(mp3Path, txtPath, zgPath);
            var file = ZgFileDecodeProvider.DecodeAndUnZipFile(zgPath).Data!;
            var sections = SectionFileOperator.Read(file.TxtPath, 8000).Data!;

            // Renames the third section, chorus. The two nulls are expected to leave its beats as
            // they are, and Save writes the change to the working section file that the export
            // then packs.
            file.MusicSections = MusicSectionUtil.ModifySection(sections, sections[2], "flash", null, null);
            var saved = file.Save();
            var exportPath = Path.Combine(folder, "exported.zg");
            var exported = ZgFileEncodeProvider.ZipAndEncodeFile(file.Mp3Path, file.TxtPath, exportPath);
            var reopened = ZgFileDecodeProvider.DecodeAndUnZipFile(exportPath).Data!;

            Assert.True(saved.IsSuccess, saved.Message);
            Assert.True(exported.IsSuccess, exported.Message);
            var names = SectionFileOperator.Read(reopened.TxtPath, 8000).Data!.Select(item => item.SectionName);
            Assert.Equal(new[] { "Empty", "intro", "flash", "outro" }, names);
        }
    }
}
