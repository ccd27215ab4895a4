/*
 * Tests that ZgFileRepository writes each change to its JSON file, by reading the history back
 * through a second repository on the same path.
 */
using Infrastructure;
using Infrastructure.Entites;
using music_player.Model;

namespace music_player.Tests
{
    public class ZgFileRepositoryTests
    {
        /// <summary>
        /// A fresh random folder per call keeps tests from seeing each other's history.
        /// </summary>
        private static string HistoryPath() => Path.Combine(SectionFiles.TempFolder(), "history.json");

        [Fact]
        public void Records_are_read_back_by_a_new_repository()
        {
            var path = HistoryPath();
            var repository = new ZgFileRepository(path);
            repository.InsertImportFile(new ZgFileHistoryInfo { Id = 1, Name = "a", RealPath = "/songs/a.zg" });
            // This derived record carries extracted file paths but is stored with only its id,
            // name and path, as the missing Mp3Path in the JSON confirms.
            repository.InsertImportFile(new UnzipZgFileInfo("/work/b.mp3", "/work/b.txt") { Id = 2, Name = "b", RealPath = "/songs/b.zg" });
            repository.InsertExportFile(new ZgFileHistoryInfo { Id = 3, Name = "c", RealPath = "/export/c.zg" });

            var reopened = new ZgFileRepository(path);

            // Imports come back in insertion order.
            Assert.Equal(new[] { "1 a /songs/a.zg", "2 b /songs/b.zg" },
                reopened.GetImportList().Select(item => $"{item.Id} {item.Name} {item.RealPath}"));
            Assert.Equal("3 c /export/c.zg", reopened.GetExportList().Select(item => $"{item.Id} {item.Name} {item.RealPath}").Single());
            Assert.DoesNotContain("Mp3Path", File.ReadAllText(path));
        }

        [Fact]
        public void Delete_removes_one_import_and_clear_leaves_the_exports()
        {
            var path = HistoryPath();
            var repository = new ZgFileRepository(path);
            repository.InsertImportFile(new ZgFileHistoryInfo { Id = 1, Name = "a", RealPath = "a.zg" });
            repository.InsertImportFile(new ZgFileHistoryInfo { Id = 2, Name = "b", RealPath = "b.zg" });
            repository.InsertExportFile(new ZgFileHistoryInfo { Id = 3, Name = "c", RealPath = "c.zg" });

            repository.DeleteImportFile(1);
            // Reopening right after the delete shows that it was saved, not just applied in
            // memory.
            var afterDelete = new ZgFileRepository(path).GetImportList().Select(item => item.Id).ToList();
            repository.ClearImportFiles();
            var reopened = new ZgFileRepository(path);

            Assert.Equal(new long[] { 2 }, afterDelete);
            Assert.Empty(reopened.GetImportList());
            // Clearing imports leaves the single export untouched.
            Assert.Single(reopened.GetExportList());
        }
    }
}
