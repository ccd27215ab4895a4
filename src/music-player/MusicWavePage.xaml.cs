/*
 * Hosts a song's waveform editor: playback, volume, zoom and editing of named song sections. The
 * page owns one WavePlayer and one WaveViewModel and links them both ways. Player position updates
 * go to the view model and the time labels, and seek requests from the view model go to the
 * player. Both wave views are bound to the same view model, so the section list and current
 * section are shared state. The host window must call SetDataSource before playback or editing,
 * and forwards key presses through OnKeyDown.
 */
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using music_player.Model;
using music_player.Services;
using music_player.ViewModels;
using NAudio.Wave;
using NAudio.Wave.Asio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace music_player
{
    /// <summary>
    /// MusicWavePage.xaml 的交互逻辑
    /// </summary>
    public partial class MusicWavePage : UserControl
    {
        /// <summary>
        /// Raised with the audio path and the full section list whenever the view model reports
        /// edited sections, so the host can store them.
        /// </summary>
        public event Action<string, List<MusicSectionBean>> SectionDataChanged;

        private readonly WavePlayer _wavePlayer = new WavePlayer();
        private readonly WaveViewModel _waveViewModel = new WaveViewModel();

        public MusicWavePage()
        {
            // Handlers are attached before the views are bound, so updates raised during binding
            // reach this page. The volume slider is bound two-way to the player's CurrentVolume.
            InitializeComponent();
            _wavePlayer.PositionChanged += OnPositionChanged;
            _waveViewModel.SeekTo += OnSeekTo;
            _waveViewModel.CurrentBeatChanged += OnCurrentBeatChanged;
            _waveViewModel.CurrentSectionChanged += OnCurrentSectionChanged;
            _waveViewModel.SectionDataChanged += OnSectionDataChanged;
            _waveViewModel.WaveDataChanged += OnWaveDataChanged;
            waveView.BindModel(_waveViewModel);
            waveSectionView.BindModel(_waveViewModel);
            sliderVolume.SetBinding(Slider.ValueProperty, new Binding(nameof(WavePlayer.CurrentVolume))
            {
                Source = _wavePlayer,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            });
        }

        /// <summary>
        /// Seek requests raised by the view model move the player, whose PositionChanged then feeds
        /// the new position back into the view model.
        /// </summary>
        private void OnSeekTo(double value)
        {
            _wavePlayer.CurrentPosition = value;
        }

        /// <summary>
        /// Shows the beat's Bpm divided by 100 to two decimals, e.g. 12850 shows "128.50". A null
        /// beat shows "0.00".
        /// </summary>
        private void OnCurrentBeatChanged(MusicBeatBean beat)
        {
            double result = (beat?.Bpm ?? 0) / 100d;
            bpm.Text = $"{Math.Round(result, 2):0.00}";
        }

        private void OnCurrentSectionChanged(MusicSectionBean section)
        {
            comboBoxSectionName.Text = section?.SectionTitle ?? "";
        }

        private void OnSectionDataChanged(string wavePath, List<MusicSectionBean> sectionList)
        {
            SectionDataChanged?.Invoke(wavePath, sectionList);
        }

        private void OnWaveDataChanged(float[] obj)
        {
        }

        /// <summary>
        /// Uses hh:mm:ss beyond one hour and mm:ss.fff otherwise. For example, position 75.5 with
        /// TotalTime 200 shows "01:15.500" and a remaining time of "-02:04.500".
        /// </summary>
        private void OnPositionChanged(double position)
        {
            _waveViewModel.CurrentPosition = position;
            TimeSpan time = TimeSpan.FromSeconds(position);
            currentPosition.Text = string.Format(time.TotalHours > 1 ? @"{0:hh\:mm\:ss}" : @"{0:mm\:ss\.fff}", time);

            TimeSpan remaining = TimeSpan.FromSeconds(_wavePlayer.TotalTime - position);
            remainingTime.Text = "-" + string.Format(remaining.TotalHours > 1 ? @"{0:hh\:mm\:ss}" : @"{0:mm\:ss\.fff}", remaining);
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            _wavePlayer.Play();
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            _wavePlayer.Pause();
        }

        private void btnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            ZoomOut();
        }

        private void btnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            ZoomIn();
        }

        private void btnAddSection_Click(object sender, RoutedEventArgs e)
        {
            NewSection();
        }

        private void btnDeleteSection_Click(object sender, RoutedEventArgs e)
        {
            DeleteSection();
        }

        /// <summary>
        /// Renames the current section. The typed text must contain a known section keyword, and
        /// its translated form must differ from the current SectionName. The confirmation shows the
        /// typed text, but the translated name is what gets stored.
        /// </summary>
        private void btnModify_Click(object sender, RoutedEventArgs e)
        {
            if (_waveViewModel.IsEmptySectionList())
            {
                MessageBox.Show("当前没有段落可修改了,请新增一个段落!", "修改段落");
                return;
            }
            MusicSectionBean chooseSection = _waveViewModel.CurrentSection;
            if (chooseSection == null)
            {
                MessageBox.Show("请选择待修改段落!", "修改段落");
                return;
            }
            string sectionName = comboBoxSectionName.Text;
            string newSectionName = ReplaceSectionName(sectionName);
            if (string.IsNullOrEmpty(newSectionName) || newSectionName.Equals(chooseSection.SectionName))
            {
                MessageBox.Show("选择正确名称!", "修改段落");
                return;
            }
            if (MessageBox.Show($"修改详情\n新的段落名称:{sectionName}\n", "修改段落", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                _waveViewModel.ModifySectionName(newSectionName);
            }
        }

        /// <summary>
        /// Both this handler and btnNext_Click need a current section and leave the beat change to
        /// the view model.
        /// </summary>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (_waveViewModel.CurrentSection == null)
            {
                MessageBox.Show("请选择段落!", "修改段落");
                return;
            }
            _waveViewModel.PrevStartBeat();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (_waveViewModel.CurrentSection == null)
            {
                MessageBox.Show("请选择段落!", "修改段落");
                return;
            }
            _waveViewModel.NextEndBeat();
        }

        private void btnVolume_Click(object sender, RoutedEventArgs e)
        {
            // Sets the volume to 0; the two-way binding moves the slider to match.
            _wavePlayer.CurrentVolume = 0;
        }

        private void btnMore_Click(object sender, RoutedEventArgs e)
        {
            menuMore.PlacementTarget = btnMore;
            menuMore.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            menuMore.IsOpen = true;
        }

        /// <summary>
        /// Sets the volume from where the mouse is pressed on the slider, without waiting for the
        /// thumb to move. For example, a click at x=50 on a 200-wide slider ranging 0–1 gives 0.25.
        /// </summary>
        private void SliderVolume_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Slider slider = (Slider)sender;
            var currentPoint = e.GetPosition(slider);
            double currentXPoint = currentPoint.X;
            double sliderWidth = slider.ActualWidth;
            double percent = currentXPoint / sliderWidth;
            double ret = slider.Minimum + (slider.Maximum - slider.Minimum) * percent;
            _wavePlayer.CurrentVolume = (float)ret;
        }

        /// <summary>
        /// Switches to ASIO output only when the player reports support for it. Win_Click switches
        /// back.
        /// </summary>
        private void Asio_Click(object sender, RoutedEventArgs e)
        {
            if (!_wavePlayer.IsSupportAsio)
            {
                MessageBox.Show("当前设备不支持Asio!", "温馨提示");
                return;
            }
            if (!_wavePlayer.IsAsio)
            {
                _wavePlayer.IsAsio = true;
            }
        }

        private void Win_Click(object sender, RoutedEventArgs e)
        {
            if (_wavePlayer.IsAsio)
            {
                _wavePlayer.IsAsio = false;
            }
        }

        /// <summary>
        /// Leaves the button without a context menu of its own; menuMore opens only through
        /// btnMore_Click, placed above the button.
        /// </summary>
        private void btnMore_Initialized(object sender, EventArgs e)
        {
            btnMore.ContextMenu = null;
        }

        /// <summary>
        /// The mouse-over flag set here and in MouseEnter stops Space from toggling playback while
        /// the pointer is over the section name box.
        /// </summary>
        private void comboBoxSectionName_MouseLeave(object sender, MouseEventArgs e)
        {
            _isSectionNameEdit = false;
        }

        private void comboBoxSectionName_MouseEnter(object sender, MouseEventArgs e)
        {
            _isSectionNameEdit = true;
        }

        private void ZoomIn()
        {
            waveSectionView.ZoomIn();
        }

        private void ZoomOut()
        {
            waveSectionView.ZoomOut();
        }

        /// <summary>
        /// Starts from the StartBeat of the section with the lowest StartBeatNo, or null if there
        /// is none. When sections exist, that beat is replaced by the beat at the position chosen
        /// in the section view, and the add is aborted if no beat matches.
        /// </summary>
        private void NewSection()
        {
            MusicBeatBean beat = _waveViewModel.SectionList?.OrderBy(item => item.StartBeatNo)?.FirstOrDefault()?.StartBeat;
            if (!_waveViewModel.IsEmptySectionList())
            {
                double mills = waveSectionView.GetChooseMills();
                beat = _waveViewModel.GetBeatByMills(mills);
                if (beat == null)
                {
                    MessageBox.Show("请正确选择新段落的位置!", "新增段落");
                    return;
                }
            }
            string sectionName = comboBoxSectionName.Text;
            string newSectionName = ReplaceSectionName(sectionName);
            if (string.IsNullOrEmpty(newSectionName))
            {
                MessageBox.Show("请输入正确段落名称!", "新增段落");
                return;
            }
            if (MessageBox.Show($"新增段落信息:\n新的段落名称:{sectionName};", "新增段落", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                _waveViewModel.NewSection(newSectionName, beat);
            }
        }

        private void DeleteSection()
        {
            if (_waveViewModel.IsEmptySectionList())
            {
                MessageBox.Show("当前没有段落可删除了,请新增一个段落!", "删除段落");
                return;
            }
            MusicSectionBean chooseSection = _waveViewModel.CurrentSection;
            if (chooseSection == null)
            {
                MessageBox.Show("请选择待删除段落!", "删除段落");
                return;
            }
            if (MessageBox.Show("即将删除的段落:" + chooseSection.SectionTitle, "删除段落", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                _waveViewModel.DeleteSection();
            }
        }

        /// <summary>
        /// Translates the first matching Chinese section label into its English keyword, keeping
        /// the rest of the text. "演唱副歌" is tested before "副歌" because the shorter label would
        /// otherwise match first. Null or unmatched text returns "", which callers treat as
        /// invalid.
        /// </summary>
        private string ReplaceSectionName(string sectionName)
        {
            switch (sectionName)
            {
                case null:
                    break;

                case var _ when sectionName.Contains("前奏"):
                    return sectionName.Replace("前奏", "intro");

                case var _ when sectionName.Contains("上扬"):
                    return sectionName.Replace("上扬", "up");

                case var _ when sectionName.Contains("下行"):
                    return sectionName.Replace("下行", "down");

                case var _ when sectionName.Contains("演唱副歌"):
                    return sectionName.Replace("演唱副歌", "verse");

                case var _ when sectionName.Contains("副歌"):
                    return sectionName.Replace("副歌", "chorus");

                case var _ when sectionName.Contains("连接段"):
                    return sectionName.Replace("连接段", "bridge");

                case var _ when sectionName.Contains("尾奏"):
                    return sectionName.Replace("尾奏", "outro");

                case var _ when sectionName.Contains("爆点"):
                    return sectionName.Replace("爆点", "flash");

                default:
                    break;
            }
            return "";
        }

        private void Loading(bool isLoading)
        {
            this.LoaderGrid.Visibility = isLoading ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SetMusicName(string wavePath)
        {
            musicName.Text = System.IO.Path.GetFileName(wavePath);
        }

        #region IPage

        /// <summary>
        /// The view model is loaded first, then the player opens the same audio file, then the file
        /// name is shown.
        /// </summary>
        public void SetDataSource(string wavePath, string txtPath)
        {
            _waveViewModel.SetDataSource(wavePath, txtPath);

            _wavePlayer.SetPlaySource(wavePath);
            SetMusicName(wavePath);
        }

        private bool _isSectionNameEdit;

        /// <summary>
        /// Returns true when the key was handled, so the host can mark the event handled. Space
        /// toggles play/pause unless the mouse is over the section name box. It returns false if
        /// the player can neither pause nor play.
        /// </summary>
        public bool OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Space:
                    if (!_isSectionNameEdit)
                    {
                        if (_wavePlayer.IsPlaying)
                        {
                            _wavePlayer.Pause();
                            return true;
                        }
                        if (_wavePlayer.CanPlay)
                        {
                            _wavePlayer.Play();
                            return true;
                        }
                    }
                    break;

                // Letter and Delete shortcuts are skipped while the section name box has keyboard
                // focus, so those keys go into the text instead.
                case Key.E when !comboBoxSectionName.IsKeyboardFocusWithin:
                    ZoomOut();
                    return true;

                case Key.R when !comboBoxSectionName.IsKeyboardFocusWithin:
                    ZoomIn();
                    return true;

                case Key.I when !comboBoxSectionName.IsKeyboardFocusWithin:
                    NewSection();
                    return true;

                case Key.Delete when !comboBoxSectionName.IsKeyboardFocusWithin:
                    DeleteSection();
                    return true;

                default:
                    break;
            }
            return false;
        }

        #endregion IPage
    }
}
