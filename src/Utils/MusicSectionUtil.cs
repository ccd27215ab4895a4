/*
 * Edits the section layout of a song's beats. Each list-returning method flattens all sections'
 * beats into one list sorted by BeatNo. It then rewrites SectionName markers, where a non-empty
 * name marks the first beat of a section, and recounts RepeatBeatNo, a 1-to-4 count that restarts
 * at each section start. Finally it rebuilds the list by opening a section at each named beat and
 * appending the unnamed beats that follow. The beat objects are changed in place, so the caller's
 * old sections see the new names and counts too. With no beats, the input list is returned
 * unchanged.
 */
using music_player.Model;
using System.Windows;

namespace music_player.Utils
{
    public class MusicSectionUtil
    {
        /// <summary>
        /// 目标Beat是否位于某Section
        /// </summary>
        /// <param name="sectionList"></param>
        /// <param name="targetBeat"></param>
        /// <returns></returns>
        public static MusicSectionBean? SectionContainsBeat(List<MusicSectionBean> sectionList, MusicBeatBean targetBeat)
        {
            // Matches on BeatNo rather than object identity and returns the first section holding
            // that number, or null when none does. Sections with a null beat list are skipped.
            return sectionList.FirstOrDefault(item => item.MusicBeatList?.Any(beat => beat.BeatNo == targetBeat?.BeatNo) == true);
        }

        /// <summary>
        /// 删除某一个Section
        /// </summary>
        /// <param name="sectionList"></param>
        /// <param name="deleteSection"></param>
        /// <returns></returns>
        public static List<MusicSectionBean> DeleteSection(List<MusicSectionBean> sectionList, MusicSectionBean deleteSection)
        {
            var musicBeatList = sectionList.SelectMany(item => item.MusicBeatList).OrderBy(item => item.BeatNo).ToList();
            // Sections are ordered by StartBeatNo here, so the next section is found regardless of
            // list order.
            var nextSection = sectionList.OrderBy(item => item.StartBeatNo).FirstOrDefault(item => item.StartBeatNo > deleteSection.StartBeatNo);

            var number = 1;

            if (musicBeatList.Any())
            {
                foreach (var beat in musicBeatList)
                {
                    if (beat.BeatNo == deleteSection.StartBeatNo)
                    {
                        // Clearing the deleted section's start marker merges its beats into the
                        // section before it. Beat 1 has no section before it, so it takes the next
                        // section's name instead, or "Empty" when there is none, and stays a
                        // section start.
                        beat.SectionName = beat.BeatNo == 1 ? (nextSection?.SectionName ?? "Empty") : "";
                    }

                    // When the first section is deleted, its start beat already took the next
                    // section's name above. The next section's own start is therefore cleared to
                    // merge the two; e.g. A on beats 1-4 and B on 5-8 become one B on 1-8.
                    if (deleteSection.StartBeatNo == 1 && beat.BeatNo == nextSection?.StartBeatNo)
                    {
                        beat.SectionName = "";
                    }

                    // Every beat is renumbered, and the counter restarts at each named beat.
                    // Counter values 1 to 8 give RepeatBeatNo 1,2,3,4,1,2,3,4.
                    if (!String.IsNullOrEmpty(beat.SectionName))
                    {
                        number = 1;
                    }

                    beat.RepeatBeatNo = number % 4 == 0 ? 4 : number % 4;
                    number++;
                }

                var newSectionList = new List<MusicSectionBean>();
                MusicSectionBean currentSection = null;
                musicBeatList.ForEach(beat =>
                {
                    if (!String.IsNullOrEmpty(beat.SectionName))
                    {
                        currentSection = new MusicSectionBean()
                        {
                            SectionName = beat.SectionName,
                            MusicBeatList = new List<MusicBeatBean>()
                        };
                        newSectionList.Add(currentSection);
                    }
                    // Beats before the first named beat have no section yet and are left out of
                    // the result.
                    currentSection?.MusicBeatList?.Add(beat);
                });

                return newSectionList;
            }

            return sectionList;
        }

        /// <summary>
        /// 创建一个新的Section 作为Beat开始
        /// </summary>
        /// <param name="sectionList"></param>
        /// <param name="targetBeat"></param>
        /// <param name="sectionName"></param>
        public static List<MusicSectionBean> NewSection(List<MusicSectionBean> sectionList, MusicBeatBean targetBeat, string sectionName)
        {
            var musicBeatList = sectionList.SelectMany(item => item.MusicBeatList).OrderBy(item => item.BeatNo).ToList();

            if (musicBeatList.Any())
            {
                var flag = false;
                var number = 1;
                foreach (var beat in musicBeatList)
                {
                    if (beat.BeatNo == targetBeat.BeatNo)
                    {
                        flag = true;
                        number = 1;
                        beat.SectionName = sectionName;
                    }

                    // Renumbering runs from the target beat up to the next existing section start
                    // after it. Beats before the target, and from that start on, keep their
                    // RepeatBeatNo. E.g. A on 1-8 with target 5 and name B gives A on 1-4 and B on
                    // 5-8, both counting 1 to 4.
                    if (beat.BeatNo > targetBeat.BeatNo && !String.IsNullOrEmpty(beat.SectionName))
                    {
                        flag = false;
                    }

                    if (flag)
                    {
                        beat.RepeatBeatNo = number % 4 == 0 ? 4 : number % 4;
                        number++;
                    }
                }

                var newSectionList = new List<MusicSectionBean>();
                MusicSectionBean currentSection = null;
                musicBeatList.ForEach(beat =>
                {
                    if (!String.IsNullOrEmpty(beat.SectionName))
                    {
                        currentSection = new MusicSectionBean()
                        {
                            SectionName = beat.SectionName,
                            MusicBeatList = new List<MusicBeatBean>()
                        };
                        newSectionList.Add(currentSection);
                    }
                    currentSection?.MusicBeatList?.Add(beat);
                });

                return newSectionList;
            }


            return sectionList;
        }

        /// <summary>
        /// 修改某一个Section
        /// </summary>
        /// <param name="sectionList"></param>
        /// <param name="modifySection"></param>
        /// <param name="sectionName"></param>
        /// <param name="startBeat"></param>
        /// <param name="endBeat"></param>
        /// <returns></returns>
        public static List<MusicSectionBean> ModifySection(List<MusicSectionBean> sectionList, MusicSectionBean modifySection, string? sectionName, MusicBeatBean? startBeat, MusicBeatBean? endBeat)
        {
            var musicBeatList = sectionList.SelectMany(item => item.MusicBeatList).OrderBy(item => item.BeatNo).ToList();

            if (musicBeatList.Any())
            {
                // A null or empty argument keeps the section's current name, start or end.
                var newSectionName = string.IsNullOrEmpty(sectionName) ? modifySection.SectionName : sectionName;
                var newStartBeat = startBeat ?? modifySection.StartBeat;
                var newEndBeat = endBeat ?? modifySection.EndBeat;

                // If none of the section's beats fall inside the new start-end range, the edit is
                // ignored and the input list comes back unchanged.
                if (modifySection.MusicBeatList?.Any(item => item.BeatNo >= newStartBeat.BeatNo && item.BeatNo <= newEndBeat.BeatNo) != true)
                    return sectionList;

                // True when the start moves later. The old start beat then loses its marker so
                // that the skipped beats join the preceding section. Beat 1 is the exception: it
                // is renamed "Empty" so it still starts a section.
                var modifyStartBeat = modifySection.StartBeatNo < newStartBeat.BeatNo;

                MusicBeatBean? tempEndBeat = null;
                MusicSectionBean? newTempEndBeatSection = null;
                if (modifySection.EndBeatNo != newEndBeat.BeatNo)
                {
                    // When the end moves, the first beat after the new end must begin whatever
                    // follows. If the end moved earlier, that is the first listed section with a
                    // later StartBeatNo, which takes over the freed beats. If the end moved later,
                    // it is the section that holds that beat, now cut short at its front.
                    tempEndBeat = musicBeatList.FirstOrDefault(item => item.BeatNo > newEndBeat.BeatNo);
                    newTempEndBeatSection = modifySection.EndBeatNo > newEndBeat.BeatNo ? sectionList.FirstOrDefault(item => item.StartBeatNo > modifySection.StartBeatNo) : SectionContainsBeat(sectionList, tempEndBeat);
                }
                var number = 1;
                foreach (var beat in musicBeatList)
                {
                    if (modifyStartBeat && beat.BeatNo == modifySection.StartBeatNo)
                    {
                        beat.SectionName = modifySection.StartBeatNo == 1 ? "Empty" : "";
                    }

                    // E.g. A ending at beat 4 and B whose StartBeatNo is 5, with A's end moved to
                    // 2: beat 3 takes the name B and beat 5 is cleared. That gives A on 1-2 and B
                    // starting at 3. With no following section, the beat is named "Empty".
                    if (tempEndBeat != null && beat.BeatNo == tempEndBeat.BeatNo)
                    {
                        beat.SectionName = newTempEndBeatSection?.SectionName ?? "Empty";
                    }
                    else if (newTempEndBeatSection != null && beat.BeatNo == newTempEndBeatSection.StartBeatNo)
                    {
                        beat.SectionName = "";
                    }

                    // This runs last so it overrides the markers set above for any beat inside the
                    // new range. Only the new start keeps a name, which pulls every covered beat
                    // into this section.
                    if (beat.BeatNo >= newStartBeat.BeatNo && beat.BeatNo <= newEndBeat.BeatNo)
                    {
                        beat.SectionName = beat.BeatNo == newStartBeat.BeatNo ? newSectionName : "";
                    }

                    if (!String.IsNullOrEmpty(beat.SectionName))
                    {
                        number = 1;
                    }

                    beat.RepeatBeatNo = number % 4 == 0 ? 4 : number % 4;
                    number++;
                }

                var newSectionList = new List<MusicSectionBean>();
                MusicSectionBean currentSection = null;
                musicBeatList.ForEach(beat =>
                {
                    if (!String.IsNullOrEmpty(beat.SectionName))
                    {
                        currentSection = new MusicSectionBean()
                        {
                            SectionName = beat.SectionName,
                            MusicBeatList = new List<MusicBeatBean>()
                        };
                        newSectionList.Add(currentSection);
                    }
                    currentSection?.MusicBeatList?.Add(beat);
                });

                return newSectionList;
            }

            return sectionList;
        }

        /// <summary>
        /// 添加Section
        /// </summary>
        /// <param name="sectionList"></param>
        /// <param name="targetBeat"></param>
        /// <param name="sectionName"></param>
        public static List<MusicSectionBean> NewSection_New(List<MusicSectionBean> sectionList, MusicBeatBean targetBeat, string sectionName)
        {
            var musicBeatList = sectionList.SelectMany(item => item.MusicBeatList).OrderBy(item => item.BeatNo).ToList();

            if (musicBeatList.Any())
            {
                // A song with a single section whose name contains "Empty" is treated as
                // unsectioned. The new section then starts at the first beat and covers every beat
                // instead of four.
                var isOnlyEmptySection = sectionList.Count == 1 && sectionList[0].SectionName.Contains("Empty", StringComparison.OrdinalIgnoreCase);
                var startBeatNo = isOnlyEmptySection ? musicBeatList[0].BeatNo : targetBeat.BeatNo;
                var number = 1;
                var newSectionBeat = 0;
                var newSectionLength = isOnlyEmptySection ? musicBeatList.Count : 4;
                var tempSectionName = "";
                foreach (var beat in musicBeatList)
                {
                    // Records the most recent section start before this beat's name can be
                    // overwritten below. It therefore names the section that the inserted one
                    // interrupts, including one that started inside the covered beats.
                    if (!String.IsNullOrEmpty(beat.SectionName))
                    {
                        tempSectionName = beat.SectionName;
                    }

                    if (beat.BeatNo == startBeatNo)
                    {
                        newSectionBeat = 1;
                    }

                    // Checked before the range test so that the beat right after the covered ones
                    // resumes the interrupted section, unless it has a name of its own. E.g. A on
                    // 1-12 with target 5 and name B gives A on 1-4, B on 5-8, and a second A on
                    // 9-12.
                    if (newSectionBeat == newSectionLength + 1)
                    {
                        beat.SectionName = string.IsNullOrEmpty(beat.SectionName) ? tempSectionName : beat.SectionName;
                        newSectionBeat = 0;
                    }

                    if (newSectionBeat >= 1 && newSectionBeat <= newSectionLength)
                    {
                        // Only the first covered beat carries the new name. Any section start on
                        // the other covered beats is cleared, and that section resumes at the beat
                        // after.
                        beat.SectionName = newSectionBeat == 1 ? sectionName : "";
                        newSectionBeat++;
                    }

                    if (!String.IsNullOrEmpty(beat.SectionName))
                    {
                        number = 1;
                    }

                    beat.RepeatBeatNo = number % 4 == 0 ? 4 : number % 4;
                    number++;
                }

                var newSectionList = new List<MusicSectionBean>();
                MusicSectionBean currentSection = null;
                musicBeatList.ForEach(beat =>
                {
                    if (!String.IsNullOrEmpty(beat.SectionName))
                    {
                        currentSection = new MusicSectionBean()
                        {
                            SectionName = beat.SectionName,
                            MusicBeatList = new List<MusicBeatBean>()
                        };
                        newSectionList.Add(currentSection);
                    }
                    currentSection?.MusicBeatList?.Add(beat);
                });

                return newSectionList;
            }


            return sectionList;
        }
    }
}
