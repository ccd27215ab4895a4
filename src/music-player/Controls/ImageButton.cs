using System.Windows.Controls;

namespace music_player.Controls
{
    /// <summary>
    /// 列表页的按钮
    /// </summary>
    public class ImageButton : Button
    {
    }
}
