/*
 * Converts a DateTime to Unix time in seconds or milliseconds.
 */
namespace music_player.Common
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Unix时间戳, 毫秒或秒
        /// </summary>
        public static long ToTimestamp(this DateTime time, bool milliseconds)
        {
            // Local and Unspecified times use the local offset; Utc times use zero.
            var offset = new DateTimeOffset(time);
            return milliseconds ? offset.ToUnixTimeMilliseconds() : offset.ToUnixTimeSeconds();
        }
    }
}
