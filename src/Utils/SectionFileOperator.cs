/*
 * Saves and loads a song's sections as a text file with one line per beat, ordered by BeatNo,
 * holding BeatNo|StartTime|RepeatBeatNo|Bpm|SectionName. A non-empty name marks the first beat of
 * a section. Write flattens the sections into these lines, and Read rebuilds them, opening a
 * section at each named line and taking each beat's EndTime from the next line. Both report
 * problems through a Result instead of throwing, and the async forms run the same work on the
 * thread pool.
 */
using ICSharpCode.SharpZipLib.Zip;
using music_player.Model;
using System.IO;
using System.Text;

namespace music_player.Utils
{
    /// <summary>
    /// Section 段落文件操作工具
    /// </summary>
    public class SectionFileOperator
    {
        /// <summary>
        /// A txt folder under the current working directory, rebuilt on each access.
        /// </summary>
        public static string WriteDir => Path.Combine(Directory.GetCurrentDirectory(), "txt");

        /// <summary>
        /// 根据所有段落写出段落文件
        /// </summary>
        /// <param name="targetPath"></param>
        /// <param name="sectionList"></param>
        /// <returns></returns>
        public static Result Write(string targetPath, List<MusicSectionBean> sectionList)
        {
            try
            {
                // An empty path or a list without sections is refused before any existing file is
                // touched.
                if (String.IsNullOrEmpty(targetPath) || sectionList.Count < 1)
                {
                    return Result.Fail("段落文件写出失败:传入参数错误!");
                }

                if (File.Exists(targetPath))
                {
                    File.Delete(targetPath);
                }

                using var writer = new StreamWriter(targetPath);
                StringBuilder sb = new StringBuilder();

                sectionList.SelectMany(item => item.MusicBeatList).OrderBy(item => item.BeatNo).ToList().ForEach(beat =>
                {
                    sb.Append(beat.BeatNo);
                    sb.Append("|");
                    sb.Append(beat.StartTime);
                    sb.Append("|");
                    sb.Append(beat.RepeatBeatNo);
                    sb.Append("|");
                    sb.Append(beat.Bpm);
                    sb.Append("|");
                    // Any name containing "Empty", in any case, is written blank. On reading, only
                    // a blank first line becomes "Empty" again, so such a placeholder on a later
                    // beat joins the section before it.
                    sb.Append(beat.SectionName.Contains("Empty", StringComparison.OrdinalIgnoreCase) ? "" : beat.SectionName);
                    writer.WriteLine(sb.ToString());
                    sb.Clear();
                });

                return Result.Success(null);
            }
            catch (Exception ex)
            {
                return Result.Fail(ex.Message);
            }
        }

        /// <summary>
        /// 根据段落文件读取出所有段落
        /// </summary>
        /// <param name="txtPath"></param>
        /// <param name="totalMills"></param>
        /// <returns></returns>
        public static Result<List<MusicSectionBean>> Read(string txtPath, double totalMills)
        {
            try
            {
                if (String.IsNullOrEmpty(txtPath))
                {
                    return Result<List<MusicSectionBean>>.Fail("段落文件读取失败:请传入正确参数!");
                }

                using var reader = new StreamReader(txtPath);
                var musicSectionList = new List<MusicSectionBean>();
                MusicSectionBean? currentSection = null;
                var line = reader.ReadLine();

                var index = 1;
                while (line != null)
                {
                    // The next line is read ahead because its StartTime is this beat's EndTime.
                    var nextLine = reader.ReadLine();

                    var lines = line.Split('|');
                    var nextLines = nextLine?.Split('|');

                    // A line with fewer than five fields or a non-integer value throws, and the
                    // catch below turns that into a failed Result.
                    var beatNo = int.Parse(lines[0]);
                    var startTime = int.Parse(lines[1]);
                    // The last beat ends at the track length rounded up; e.g. 180000.4 ms gives
                    // 180001.
                    var endTime = nextLines == null ? (int)Math.Ceiling(totalMills) : int.Parse(nextLines[1]);
                    var repeatNo = int.Parse(lines[2]);
                    var bpm = int.Parse(lines[3]);
                    var sectionName = lines[4];

                    // A first line with no name becomes "Empty". The first beat therefore always
                    // starts a section, and no beat is left without one.
                    if (index == 1 && String.IsNullOrEmpty(sectionName))
                    {
                        sectionName = "Empty";
                    }

                    var musicBeat = new MusicBeatBean()
                    {
                        BeatNo = beatNo,
                        StartTime = startTime,
                        EndTime = endTime,
                        RepeatBeatNo = repeatNo,
                        Bpm = bpm,
                        SectionName = sectionName
                    };

                    if (!String.IsNullOrEmpty(sectionName))
                    {
                        currentSection = new MusicSectionBean()
                        {
                            SectionName = sectionName,
                            MusicBeatList = new List<MusicBeatBean>()
                        };
                        musicSectionList.Add(currentSection);
                    }
                    currentSection?.MusicBeatList?.Add(musicBeat);

                    line = nextLine;
                    index++;
                }

                // An empty file gives a successful empty list.
                return Result<List<MusicSectionBean>>.Success(musicSectionList);
            }
            catch (Exception ex)
            {
                return Result<List<MusicSectionBean>>.Fail(ex.Message);
            }
        }

        /// <summary>
        /// 根据所有段落异步写出段落文件
        /// </summary>
        /// <param name="musicPath"></param>
        /// <param name="sectionList"></param>
        /// <returns></returns>
        public static async Task<Result> WriteAsync(string musicPath, List<MusicSectionBean> sectionList)
        {
            return await Task.Run(() =>
            {
                // musicPath is passed straight through as the target file path.
                return Write(musicPath, sectionList);
            });
        }

        /// <summary>
        /// 根据段落文件异步读取出所有段落
        /// </summary>
        /// <param name="txtPath"></param>
        /// <param name="totalTime"></param>
        /// <returns></returns>
        public static async Task<Result<List<MusicSectionBean>>> ReadAsync(string txtPath, double totalTime)
        {
            return await Task.Run(() =>
            {
                return Read(txtPath, totalTime);
            });
        }
    }
}
