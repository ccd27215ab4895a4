namespace music_player.Tests
{
    /// <summary>
    /// Writes section .txt files: one line a beat, "BeatNo|StartTime|RepeatBeatNo|Bpm|SectionName", 500 ms a beat.
    /// </summary>
    internal static class SectionFiles
    {
        public const int BeatMills = 500;

        public static string TempFolder()
        {
            // A random subfolder per call keeps tests that run in parallel from sharing files.
            var folder = Path.Combine(Path.GetTempPath(), "playeah-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// names[i] is the section that beat i + 1 starts, or "".
        /// </summary>
        public static string Write(string path, params string[] names)
        {
            // Beat i + 1 starts at i × 500 ms, counts 1 to 4 over and over, and always has Bpm
            // 12000; i = 6 with "chorus" gives "7|3000|3|12000|chorus".
            File.WriteAllLines(path, names.Select((name, i) => $"{i + 1}|{i * BeatMills}|{i % 4 + 1}|12000|{name}"));
            return path;
        }

        /// <summary>
        /// 16 beats: Empty 1-2, intro 3-6, chorus 7-12, outro 13-16.
        /// </summary>
        public static string WriteSong(string path)
        {
            return Write(path, "", "", "intro", "", "", "", "chorus", "", "", "", "", "", "outro", "", "", "");
        }
    }
}
