/*
 * Computes a waveform outline of an mp3. The requested time window is cut into a fixed number of
 * slices per second, and each slice yields the peak left and right sample values, stored as pairs.
 * Decoding goes through NAudio's WaveChannel32, whose Sample event adds each stereo sample to a
 * buffer that each slice read fills and then clears.
 */
using NAudio.Wave;

namespace music_player.Utils
{
    public class WaveGenerator
    {
        /// <summary>
        /// 生成音乐振幅Points
        /// </summary>
        /// <param name="musicPath"></param>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="points">解析密度(每秒点数),0的话默认10个点/s</param>
        /// <returns>关节交替的左右声道, 得到[左声道最大值,右声道最大值,左声道最大值,右声道最大值...]</returns>
        public static async Task<float[]> GenerateAsync(string musicPath, double startTime = 0, double endTime = 0, int points = 0)
        {
            return await Task.Run(() =>
            {
                return Generate(musicPath, startTime, endTime, points);
            });
        }

        public static float[] Generate(string musicPath, double startTime, double endTime, int points)
        {
            try
            {
                using var audioStream = new Mp3FileReader(musicPath);
                using var sampleChannel = new WaveChannel32(audioStream);
                var totalTimeMills = sampleChannel.TotalTime.TotalMilliseconds;
                var validStartTime = startTime < 0 ? 0 : startTime;
                // An end of 0 or below, or past the track length, means the track end. A window
                // under 1 ms yields an empty array.
                var validDuringTime = (endTime <= 0 || endTime > totalTimeMills ? totalTimeMills : endTime) - validStartTime;
                if (validDuringTime < 1)
                    return Array.Empty<float>();
                // Seeks the compressed stream to the same fraction of its byte length as the start
                // time is of its duration.
                audioStream.Position = (long)((validStartTime / audioStream.TotalTime.TotalMilliseconds) * audioStream.Length);

                var singleSampeSize = sampleChannel.WaveFormat.BitsPerSample / 8;
                var sourceLength = sampleChannel.Length / singleSampeSize / sampleChannel.WaveFormat.Channels;
                var perSecondSampleCount = points <= 0 ? 10 : points;//每秒采集

                // One slice per 1/points of a second of the window; e.g. 2500 ms at 10 per second
                // gives 25 slices and 50 floats.
                var totalStepCount = (int)Math.Ceiling(validDuringTime / 1000 * perSecondSampleCount);
                var peakValues = new float[totalStepCount * 2];

                // Slice size comes from the whole track, at sourceLength/step frames per read.
                // E.g. a 180 s track at 44100 Hz with 10 per second has 7,938,000 frames and step
                // 1800. Each read then covers 4410 frames (0.1 s), or 35280 bytes.
                var step = (int)Math.Ceiling(sampleChannel.TotalTime.TotalSeconds * perSecondSampleCount);
                //得到采样间隔数

                var readBytes = new byte[sourceLength / step * singleSampeSize * 2];

                var tempWaveSample = new List<float>();

                sampleChannel.Sample += (_, e) =>
                {
                    tempWaveSample.Add(e.Left);
                    tempWaveSample.Add(e.Right);
                };

                var i = 0;
                var left = 0f;
                var right = 0f;

                var index = 0;
                for (; i < totalStepCount; i++)
                {
                    sampleChannel.Read(readBytes, 0, readBytes.Length);

                    // Even entries are left and odd entries are right, in the order the Sample
                    // handler adds them. A read that produces no samples gives 0.
                    left = tempWaveSample.Count == 0 ? 0 : tempWaveSample.Where((value, index) => (index % 2) == 0).Max();
                    right = tempWaveSample.Count == 0 ? 0 : tempWaveSample.Where((value, index) => (index % 2) == 1).Max();

                    index = i * 2;
                    peakValues[index] = left;
                    peakValues[index + 1] = right;

                    tempWaveSample.Clear();
                }

                return peakValues;
            }
            catch (Exception)
            {
                // Any error also yields an empty array, the same as a window that is too short.
                return Array.Empty<float>();
            }
        }
    }
}
