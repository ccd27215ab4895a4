/*
 * Plays one mp3 at a time through either a WaveOutEvent or an AsioOut output. SetPlaySource builds
 * the chain of reader, volume provider and output. CreateOutput rebuilds only the output, so
 * switching IsAsio keeps the reader and its position. While playing, a 50 ms DispatcherTimer
 * raises PositionChanged with the reader's time in seconds, and the event is also raised on source
 * change, seek, pause and stop.
 */
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System.ComponentModel;
using System.Windows.Threading;

namespace music_player.Services
{
    /// <summary>
    /// mp3播放器: Windows输出(WaveOutEvent)或Asio输出
    /// </summary>
    public class WavePlayer : INotifyPropertyChanged
    {
        private Mp3FileReader? _reader;
        private VolumeSampleProvider? _volumeProvider;
        private IWavePlayer? _output;
        private bool _isAsio;
        private float _currentVolume = 1f;
        /// <summary>
        /// Ticks about 20 times a second, only between Play and a pause or stop, and each tick
        /// reports the current position.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// 播放位置变化(秒)
        /// </summary>
        public event Action<double>? PositionChanged;

        public WavePlayer()
        {
            _timer.Tick += (_, _) => RaisePositionChanged();
        }

        public bool IsPlaying => _output?.PlaybackState == PlaybackState.Playing;

        public bool CanPlay => _reader != null;

        public bool IsSupportAsio => AsioOut.isSupported();

        /// <summary>
        /// 播放位置(秒), 设置即跳转
        /// </summary>
        public double CurrentPosition
        {
            get => _reader?.CurrentTime.TotalSeconds ?? 0;
            set
            {
                if (_reader == null)
                {
                    return;
                }
                // Clamped to the range 0 to TotalTime: with a 240 s song, -3 becomes 0 and 500
                // becomes 240. Listeners are told right away, also while paused.
                _reader.CurrentTime = TimeSpan.FromSeconds(Math.Max(0, Math.Min(value, TotalTime)));
                RaisePositionChanged();
            }
        }

        /// <summary>
        /// 时长(秒)
        /// </summary>
        public double TotalTime => _reader?.TotalTime.TotalSeconds ?? 0;

        /// <summary>
        /// 音量 0~1
        /// </summary>
        public float CurrentVolume
        {
            get => _currentVolume;
            set
            {
                // Kept even without a source, so the next SetPlaySource starts at this volume; no
                // range check is made here.
                _currentVolume = value;
                if (_volumeProvider != null)
                {
                    _volumeProvider.Volume = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentVolume)));
            }
        }

        /// <summary>
        /// 是否使用Asio输出, 切换时保留播放状态, 读取器和播放位置不变
        /// </summary>
        public bool IsAsio
        {
            get => _isAsio;
            set
            {
                // Read before CreateOutput, which disposes the old output; afterwards the new
                // output reports Stopped and the playing state would be lost.
                var isPlaying = IsPlaying;
                _isAsio = value;
                // With no source only the flag is stored, and the next SetPlaySource uses it.
                if (_reader == null)
                {
                    return;
                }
                CreateOutput();
                if (isPlaying)
                {
                    Play();
                }
            }
        }

        public void SetPlaySource(string path)
        {
            // The old output is released before its reader, since the output pulls samples from
            // that reader.
            DisposeOutput();
            _reader?.Dispose();
            _reader = new Mp3FileReader(path);
            _volumeProvider = new VolumeSampleProvider(_reader.ToSampleProvider()) { Volume = _currentVolume };
            CreateOutput();
            RaisePositionChanged();
        }

        public void Play()
        {
            if (_output == null)
            {
                return;
            }
            _output.Play();
            _timer.Start();
        }

        public void Pause()
        {
            _output?.Pause();
            _timer.Stop();
            // Reports the position where playback paused, since the timer no longer ticks.
            RaisePositionChanged();
        }

        private void CreateOutput()
        {
            DisposeOutput();
            _output = _isAsio ? new AsioOut() : new WaveOutEvent();
            _output.PlaybackStopped += OnPlaybackStopped;
            // Builds on the existing volume provider, so a source must be set first.
            _output.Init(_volumeProvider.ToWaveProvider());
        }

        private void DisposeOutput()
        {
            _timer.Stop();
            if (_output != null)
            {
                // Unsubscribed first so that a stop reported by the discarded output never reaches
                // OnPlaybackStopped.
                _output.PlaybackStopped -= OnPlaybackStopped;
                _output.Dispose();
                _output = null;
            }
        }

        private void OnPlaybackStopped(object? sender, StoppedEventArgs e)
        {
            // Posted to the timer's dispatcher so the timer is stopped and listeners are called on
            // the thread that owns the timer.
            _timer.Dispatcher.BeginInvoke(() =>
            {
                _timer.Stop();
                RaisePositionChanged();
            });
        }

        private void RaisePositionChanged()
        {
            PositionChanged?.Invoke(CurrentPosition);
        }
    }
}
