/*
 * Draws a zoomable, pannable stereo waveform with section labels, beat markers, a playback
 * progress line, a selectable region between two draggable edge lines, and a single pick line, all
 * over canvases taken from the control template. A WaveViewModel attached through BindModel drives
 * redraws through its PropertyChanged events. Mouse input changes view state and writes results
 * back to the model: ClickSectionWithPosition, SlideToStartBeat and SlideToEndBeat. Every layer
 * reads the same fields for scroll offset, milliseconds per pixel and region edges, so any change
 * to those must be followed by DrawAll to keep the layers in step. OnApplyTemplate must run before
 * anything is drawn, because each draw method returns early while its canvas is null or has no
 * size.
 */
using Microsoft.Extensions.DependencyInjection;
using music_player.Model;
using music_player.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace music_player
{
    /// <summary>
    /// Every layer maps time to x as (ms - offset) / ms-per-pixel. The visible span is min(width *
    /// ms-per-pixel, total ms), and when drawing, the offset is clamped to [0, total - visible].
    /// Example: 800 px at 10 ms per pixel shows 8000 ms, so with an offset of 5000 a time of 6000
    /// ms lands at x = 100.
    /// </summary>
    public class WaveSectionView : Control
    {
        /// <summary>
        /// Stays null until BindModel is called; draw methods that find it null either skip drawing
        /// or clear their shapes.
        /// </summary>
        WaveViewModel? _model = null;

        /// <summary>
        /// Each canvas stays null if the template has no part with the matching name, and the layer
        /// drawn on it is then skipped.
        /// </summary>
        Canvas? _topCanvas;
        Canvas? _waveCanvas;
        Canvas? _sectionCanvas;
        Canvas? _progressCanvas;
        Canvas? _beatCanvas;
        Canvas? _chooseRegionCanvas;

        /// <summary>
        /// The two channel polylines are filled shapes that start and end on the center line, so
        /// the fill closes against that line: left above it, right below it.
        /// </summary>
        readonly Polyline _leftChannelLine = new Polyline();
        readonly Polyline _rightChannelLine = new Polyline();
        readonly Line _centerLine = new Line();
        /// <summary>
        /// Holds only the labels this control added, so DrawSection can remove exactly those from
        /// the canvas and leave the canvas's other children alone.
        /// </summary>
        readonly List<TextBlock> _sectionTextBlocks = new List<TextBlock>();

        readonly Line _progressLine = new Line();
        readonly Path _progressCursor = new Path();

        /// <summary>
        /// One Line per visible beat is kept here for removal on the next redraw, while _beatCursor
        /// carries every beat's triangle markers in one shared geometry.
        /// </summary>
        readonly List<Line> _beatLines = new List<Line>();
        readonly Path _beatCursor = new Path();

        readonly Rectangle _chooseRect = new Rectangle();
        readonly Line _startLine = new Line();
        readonly Line _endLine = new Line();

        /// <summary>
        /// The pick line and its two triangles; X1 starts at -1 so GetChooseMills reports -1 until
        /// the line is placed.
        /// </summary>
        readonly Path _chooseCursor = new Path();
        readonly Line _chooseLine = new Line();

        /// <summary>
        /// Positions from the previous mouse event; drag handlers subtract these to get the
        /// per-move pixel delta.
        /// </summary>
        Point? _lastMouseLeftPoint = null;
        Point? _lastMouseRightPoint = null;

        bool _isMouseLeftDown = false;
        bool _isMouseRightDown = false;

        bool _isStartLineDown = false;
        bool _isEndLineDown = false;

        /// <summary>
        /// Time in milliseconds at the left edge of the view; pan, zoom, a new current section and
        /// new wave data all change it.
        /// </summary>
        double _currentOffsetMills = 0;
        /// <summary>
        /// Milliseconds shown per pixel, so larger values show more of the track; Zoom keeps it
        /// between 1 and MaxMillsPerWidth, while UpdateWaveData may set it lower for very short
        /// tracks.
        /// </summary>
        double _currentMillsPerWidth = 10;
        /// <summary>
        /// Region edges in milliseconds, with -1 meaning unset; DrawSection only uses them when
        /// they are zero or more.
        /// </summary>
        double _currentStartCursorMills = -1;
        double _currentEndCursorMills = -1;

        /// <summary>
        /// Upper limit for ms per pixel in Zoom, which caps how much of the track fits on screen at
        /// once.
        /// </summary>
        const double MaxMillsPerWidth = 36;

        /// <summary>
        /// Style 定义
        /// </summary>
        static WaveSectionView()
        {
            // Points the default style key at this type, so WPF looks up a style and template
            // keyed by WaveSectionView for the control.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WaveSectionView),
                new FrameworkPropertyMetadata(typeof(WaveSectionView)));
        }

        /// <summary>
        /// 模型绑定
        /// </summary>
        public void BindModel(WaveViewModel model)
        {
            _model = model;
            // From here on, every model property change is routed to OnModelPropertyChanged on the
            // thread that raises it.
            _model.PropertyChanged += OnModelPropertyChanged;
        }

        private void OnModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only these four properties trigger work; a change to any other model property is
            // ignored.
            switch (e.PropertyName)
            {
                case nameof(WaveViewModel.WaveData):
                    UpdateWaveData();
                    break;
                case nameof(WaveViewModel.CurrentPosition):
                    UpdatePosition();
                    break;
                case nameof(WaveViewModel.SectionList):
                    UpdateSectionList();
                    break;
                case nameof(WaveViewModel.CurrentSection):
                    UpdateCurrentSection();
                    break;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The transparent but non-null backgrounds set below let the canvases take part in
            // hit-testing, which WPF skips for a null background.
            _topCanvas = GetTemplateChild("PART_Top") as Canvas;
            if (_topCanvas != null)
            {
                _topCanvas.Background = new SolidColorBrush(Color.FromArgb(0, 24, 24, 24));
            }

            _waveCanvas = GetTemplateChild("PART_Wave") as Canvas;
            if (_waveCanvas != null)
            {
                _waveCanvas.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

                _centerLine.StrokeThickness = 1;
                _centerLine.Stroke = new SolidColorBrush(Colors.White);

                _leftChannelLine.StrokeThickness = 1;
                _leftChannelLine.StrokeLineJoin = PenLineJoin.Round;
                _leftChannelLine.Fill = new SolidColorBrush(Color.FromArgb(255, 0, 79, 234));

                _rightChannelLine.StrokeThickness = 1;
                _rightChannelLine.StrokeLineJoin = PenLineJoin.Round;
                _rightChannelLine.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 158, 0));

                // The center line is added last so it draws on top of both channel fills.
                _waveCanvas.Children.Add(_leftChannelLine);
                _waveCanvas.Children.Add(_rightChannelLine);
                _waveCanvas.Children.Add(_centerLine);
            }

            _sectionCanvas = GetTemplateChild("PART_Section") as Canvas;
            if (_sectionCanvas != null)
            {
                _sectionCanvas.Background = new SolidColorBrush(Color.FromArgb(0, 24, 24, 24));
            }

            _progressCanvas = GetTemplateChild("PART_Progress") as Canvas;
            if (_progressCanvas != null)
            {
                _progressLine.Stroke = new SolidColorBrush(Colors.DodgerBlue);
                _progressLine.StrokeThickness = 1.5;
                _progressCanvas.Children.Add(_progressLine);

                _progressCursor.Fill = new SolidColorBrush(Colors.DodgerBlue);
                _progressCanvas.Children.Add(_progressCursor);
            }

            _beatCanvas = GetTemplateChild("PART_Beat") as Canvas;
            if (_beatCanvas != null)
            {
                _beatCanvas.Background = new SolidColorBrush(Color.FromArgb(0, 24, 24, 24));
                _beatCanvas.Children.Add(_beatCursor);
            }

            _chooseRegionCanvas = GetTemplateChild("PART_ChooseRegion") as Canvas;
            if (_chooseRegionCanvas != null)
            {
                _chooseRegionCanvas.Background = new SolidColorBrush(Color.FromArgb(0, 24, 24, 24));

                _chooseRect.Fill = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
                _chooseRegionCanvas.Children.Add(_chooseRect);

                // Hovering either edge line shows the horizontal resize cursor, which tells the
                // user the line can be dragged.
                _startLine.MouseEnter += ChooseLine_MouseEnter;
                _startLine.MouseLeave += ChooseLine_MouseLeave;
                _startLine.Stroke = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                _startLine.StrokeThickness = 2.5;
                _endLine.MouseEnter += ChooseLine_MouseEnter;
                _endLine.MouseLeave += ChooseLine_MouseLeave;
                _endLine.Stroke = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                _endLine.StrokeThickness = 2.5;
                _chooseRegionCanvas.Children.Add(_startLine);
                _chooseRegionCanvas.Children.Add(_endLine);

                _chooseLine.Stroke = new SolidColorBrush(Color.FromArgb(255, 255, 85, 85));
                _chooseLine.StrokeThickness = 2;
                // Starting off-canvas means the pick line is hidden and GetChooseMills returns -1
                // until DrawChooseLine places it.
                _chooseLine.X1 = -1;
                _chooseLine.X2 = -1;
                _chooseCursor.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 85, 85));
                _chooseRegionCanvas.Children.Add(_chooseLine);
                _chooseRegionCanvas.Children.Add(_chooseCursor);
            }

            // DrawProgress is not part of DrawAll, so the progress line first appears on the next
            // CurrentPosition change.
            DrawAll();
        }

        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            base.OnTemplateChanged(oldTemplate, newTemplate);

            // A shape can have only one visual parent, so the reused shapes are detached here
            // before OnApplyTemplate adds them to the new template's canvases.
            if (_topCanvas != null)
            {
                _topCanvas.Children.Clear();
            }
            if (_waveCanvas != null)
            {
                _waveCanvas.Children.Clear();
            }
            if (_sectionCanvas != null)
            {
                _sectionCanvas.Children.Clear();
            }
            if (_progressCanvas != null)
            {
                _progressCanvas.Children.Clear();
            }
            if (_beatCanvas != null)
            {
                _beatCanvas.Children.Clear();
            }
            if (_chooseRegionCanvas != null)
            {
                _chooseRegionCanvas.Children.Clear();
            }
            // OnApplyTemplate subscribes these handlers again, so they are removed here to keep a
            // single subscription after a template change.
            _startLine.MouseEnter -= ChooseLine_MouseEnter;
            _startLine.MouseLeave -= ChooseLine_MouseLeave;
            _endLine.MouseEnter -= ChooseLine_MouseEnter;
            _endLine.MouseLeave -= ChooseLine_MouseLeave;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // The time-to-pixel mapping depends on canvas width, so every layer has to be redrawn
            // when the size changes.
            DrawAll();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // All left-button actions need sections, because both the region edges and the pick
            // snapping work from section beats.
            if (_model is null || _model.SectionList is null || _model.SectionList.Count < 1)
            {
                return;
            }

            Point point = e.GetPosition(this);
            // Priority order: grab the start edge, then the end edge, then a click on a section
            // label, and otherwise start dragging the pick line.
            if (PointInStartLine(point))
            {
                // Capturing the mouse keeps move and up events coming even if the pointer leaves
                // the control during the drag.
                this.CaptureMouse();
                _isStartLineDown = true;
                _lastMouseLeftPoint = point;
                Mouse.OverrideCursor = Cursors.SizeWE;

                return;
            }
            else if (PointInEndLine(point))
            {
                this.CaptureMouse();
                _isEndLineDown = true;
                _lastMouseLeftPoint = point;
                Mouse.OverrideCursor = Cursors.SizeWE;

                return;
            }
            else if (PointInSection(e))
            {
                var p = e.GetPosition(this);
                // Converts the click x to track time. Example: offset 5000, x = 120 at 10 ms per
                // pixel gives 6200 ms, sent to the model as 6.2 seconds.
                double mills = _currentOffsetMills + p.X * _currentMillsPerWidth;
                _model.ClickSectionWithPosition = mills / 1000;

                return;
            }

            this.CaptureMouse();
            _isMouseLeftDown = true;
            _lastMouseLeftPoint = point;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Only one drag flag is ever set per press, so exactly one branch finishes the
            // gesture; the final move call passes true so the edge snaps to a beat.
            if (_isStartLineDown)
            {
                _isStartLineDown = false;
                this.ReleaseMouseCapture();
                MoveStartRegion(e, true);
                Mouse.OverrideCursor = null;

                return;
            }
            else if (_isEndLineDown)
            {
                _isEndLineDown = false;
                this.ReleaseMouseCapture();
                MoveEndRegion(e, true);
                Mouse.OverrideCursor = null;

                return;
            }
            else if (_isMouseLeftDown)
            {
                _isMouseLeftDown = false;
                this.ReleaseMouseCapture();
                var point = e.GetPosition(this);
                // Called without the moving flag, so the released pick line snaps to the start of
                // the beat under it.
                DrawChooseLine(point);

                return;
            }
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);

            // Right-button panning needs a track of at least one second and a wave canvas with a
            // real size.
            if (_model is null || _model.TotalTime < 1)
            {
                return;
            }

            if (_waveCanvas is null || _waveCanvas.RenderSize.Width < 1 || _waveCanvas.RenderSize.Height < 1)
            {
                return;
            }

            this.CaptureMouse();
            _isMouseRightDown = true;
            // Recorded relative to the wave canvas because OnMouseMove measures pan deltas in that
            // canvas's coordinates.
            _lastMouseRightPoint = e.GetPosition(_waveCanvas);
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);

            // Capture is released whether or not a pan was active, so a stray right-button release
            // never leaves the mouse captured.
            this.ReleaseMouseCapture();
            if (!_isMouseRightDown)
            {
                return;
            }

            _isMouseRightDown = false;
            // After a pan, the pick line's pixel x now maps to a different time, so it is redrawn
            // at the same x and snapped to the beat found there.
            DrawChooseLine(new Point { X = _chooseLine.X1 });
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Every drag, panning included, is ignored while there are no sections or the track is
            // shorter than one second.
            if (_model is null || _model.TotalTime < 1 || _model.SectionList is null || _model.SectionList.Count < 1)
            {
                return;
            }
            if (_isStartLineDown)
            {
                MoveStartRegion(e);
                return;
            }
            else if (_isEndLineDown)
            {
                MoveEndRegion(e);
                return;
            }
            else if (_isMouseRightDown)
            {
                if (_waveCanvas is null || _waveCanvas.RenderSize.Width < 1 || _waveCanvas.RenderSize.Height < 1)
                {
                    return;
                }

                var p = e.GetPosition(_waveCanvas);
                double lastX = _lastMouseRightPoint?.X ?? p.X;
                // Turns the pixel movement into milliseconds and subtracts it, so dragging right
                // shows earlier audio. Example: +50 px at 10 ms per pixel moves the offset back by
                // 500 ms, clamped to [0, total - visible].
                double dx = (p.X - lastX) * _currentMillsPerWidth;

                var offsetMills = _currentOffsetMills - dx;
                double totalMills = _model.TotalTime * 1000;
                double displayMills = Math.Min(_waveCanvas.RenderSize.Width * _currentMillsPerWidth, totalMills);
                double maxOffset = totalMills - displayMills;

                _currentOffsetMills = Math.Max(0, Math.Min(offsetMills, maxOffset));
                UpdateWithMouse();

                _lastMouseRightPoint = p;
            }
            else if (_isMouseLeftDown)
            {
                var point = e.GetPosition(this);
                // The pick line follows the pointer without snapping while dragging; snapping
                // happens on button release.
                DrawChooseLine(point, true);
                _lastMouseLeftPoint = point;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Wheel up (positive delta) passes true, which lowers ms per pixel by one and shows
            // less time across the width.
            Zoom(e.Delta > 0);
        }

        void MoveStartRegion(MouseEventArgs e, bool isMouseUp = false)
        {
            if (_chooseRegionCanvas is null || _chooseRegionCanvas.RenderSize.Width < 1 || _chooseRegionCanvas.RenderSize.Height < 1)
            {
                return;
            }
            if (_model is null || _model.SectionList is null || _model.SectionList.Count < 1 || _model.TotalTime < 1 || _model.CurrentSection is null)
            {
                return;
            }

            double renderWidth = _chooseRegionCanvas.RenderSize.Width;

            Point p = e.GetPosition(this);
            // Pixel movement since the previous mouse event, added to the start line's current x
            // below.
            double dx = p.X - _lastMouseLeftPoint?.X ?? p.X;

            // The start edge's lower bound is the current section's start beat by default. If the
            // previous section is empty, the bound moves to that section's first beat. If it has
            // two or more beats, the bound is its second beat, so that section keeps at least one
            // beat.
            MusicBeatBean leftCursor = _model.CurrentSection.StartBeat;
            if (_model.PrevSection?.MusicBeatList.Any() == true)
            {
                IEnumerable<MusicBeatBean> musicBeatList = _model.PrevSection.MusicBeatList.OrderBy(item => item.StartTime);
                if (_model.PrevSection.IsEmpty)
                {
                    leftCursor = musicBeatList.FirstOrDefault();
                }
                else if (musicBeatList.Count() >= 2)
                {
                    leftCursor = musicBeatList.ElementAt(1);
                }
            }
            // With no previous section, both bounds are the current start beat, so the start edge
            // cannot move.
            MusicBeatBean rightCursor = _model.PrevSection is null ? _model.CurrentSection.StartBeat : _model.CurrentSection.EndBeat;

            // Both bounds are converted to pixels from beat start times and clipped to the visible
            // canvas, so the edge can never be dragged off screen.
            double minX = (leftCursor.StartTime - _currentOffsetMills) / _currentMillsPerWidth;
            double maxX = (rightCursor.StartTime - _currentOffsetMills) / _currentMillsPerWidth;
            minX = Math.Max(minX, 0);
            maxX = Math.Min(maxX, renderWidth);

            var prevX = _startLine.X1;
            double newX = prevX + dx;
            newX = Math.Max(minX, Math.Min(newX, maxX));
            // Only the clamped pixel movement is added to the cursor time. Example: x 200, dx +30
            // with maxX 220 gives 220, so +20 px at 10 ms per pixel adds 200 ms.
            var mills = (newX - prevX) * _currentMillsPerWidth;
            _currentStartCursorMills += mills;

            if (isMouseUp)
            {
                // On release, takes the last beat (across all sections, in time order) that starts
                // at or before the cursor, or the first beat if none does. It then limits the
                // choice by BeatNo to the left and right bounds and snaps the cursor to that
                // beat's start.
                var musicBeatList = _model.SectionList.SelectMany(item => item.MusicBeatList).OrderBy(item => item.StartTime).ToList();
                var firstBeat = musicBeatList.FirstOrDefault();
                var seekBeat = musicBeatList.LastOrDefault(item => item.StartTime <= _currentStartCursorMills) ?? firstBeat;
                if (seekBeat.BeatNo < leftCursor.BeatNo)
                {
                    seekBeat = leftCursor;
                }
                else if (seekBeat.BeatNo > rightCursor.BeatNo)
                {
                    seekBeat = rightCursor;
                }

                _currentStartCursorMills = seekBeat.StartTime;
                DrawChooseRegion();
                DrawSection();
                // The snapped beat goes to the model only after the view has redrawn with the
                // final position.
                _model.SlideToStartBeat = seekBeat;
            }
            else
            {
                // While dragging, the sections are redrawn as well as the region, so the current
                // and previous labels follow the edge live.
                DrawChooseRegion();
                DrawSection();
            }

            _lastMouseLeftPoint = p;
        }

        void MoveEndRegion(MouseEventArgs e, bool isMouseUp = false)
        {
            if (_chooseRegionCanvas is null || _chooseRegionCanvas.RenderSize.Width < 1 || _chooseRegionCanvas.RenderSize.Height < 1)
            {
                return;
            }
            if (_model is null || _model.SectionList is null || _model.SectionList.Count < 1 || _model.TotalTime < 1 || _model.CurrentSection is null)
            {
                return;
            }
            double renderWidth = _chooseRegionCanvas.RenderSize.Width;

            Point p = e.GetPosition(this);
            // Pixel movement since the previous mouse event, applied to the end line's x.
            double dx = p.X - _lastMouseLeftPoint?.X ?? p.X;

            // Mirror of the start-edge bounds. With no next section, the end edge is pinned to the
            // current end beat. Otherwise its range runs from the current start beat up to the
            // next section's last beat (if that section is empty) or its second-to-last beat (if
            // it has two or more).
            MusicBeatBean leftCursor = _model.NextSection is null ? _model.CurrentSection.EndBeat : _model.CurrentSection.StartBeat;
            MusicBeatBean rightCursor = _model.CurrentSection.EndBeat;
            if (_model.NextSection?.MusicBeatList?.Any() == true)
            {
                List<MusicBeatBean>? musicBeatList = _model.NextSection.MusicBeatList?.OrderBy(item => item.StartTime).ToList();
                if (_model.NextSection.IsEmpty)
                {
                    rightCursor = musicBeatList?.LastOrDefault();
                }
                else if (_model.NextSection.MusicBeatList.Count >= 2)
                {
                    rightCursor = musicBeatList?[^2];
                }
            }

            // End-edge bounds use beat end times because the end edge sits at the end of a beat.
            double minX = (leftCursor.EndTime - _currentOffsetMills) / _currentMillsPerWidth;
            double maxX = (rightCursor.EndTime - _currentOffsetMills) / _currentMillsPerWidth;

            minX = Math.Max(minX, 0);
            maxX = Math.Min(maxX, renderWidth);

            var prevX = _endLine.X1;
            double newX = prevX + dx;
            newX = Math.Max(minX, Math.Min(newX, maxX));
            var mills = (newX - prevX) * _currentMillsPerWidth;
            _currentEndCursorMills += mills;

            if (isMouseUp)
            {
                // On release, takes the last beat that starts strictly before the cursor, or the
                // left bound if there is none. It limits the choice by BeatNo, then snaps the
                // cursor to that beat's end time.
                MusicBeatBean seekBeat = _model.SectionList.SelectMany(item => item.MusicBeatList).OrderBy(item => item.StartTime).ToList().LastOrDefault(item => item.StartTime < _currentEndCursorMills) ?? leftCursor;
                if (seekBeat.BeatNo < leftCursor.BeatNo)
                {
                    seekBeat = leftCursor;
                }
                else if (seekBeat.BeatNo > rightCursor.BeatNo)
                {
                    seekBeat = rightCursor;
                }

                _currentEndCursorMills = seekBeat.EndTime;
                DrawChooseRegion();
                DrawSection();
                _model.SlideToEndBeat = seekBeat;
            }
            else
            {
                DrawChooseRegion();
                DrawSection();
            }

            _lastMouseLeftPoint = p;
        }

        private void ChooseLine_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void ChooseLine_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.SizeWE;
        }

        /// <summary>
        /// Redraws every time-mapped layer except the progress line and the pick line; callers must
        /// run this after changing offset, zoom or region edges.
        /// </summary>
        void DrawAll()
        {
            DrawWave();
            DrawSection();
            DrawBeat();
            DrawChooseRegion();
        }

        void UpdateWithMouse()
        {
            DrawAll();
        }

        void DrawWave()
        {
            if (_waveCanvas is null || _waveCanvas.RenderSize.Width < 1 || _waveCanvas.RenderSize.Height < 1)
            {
                return;
            }

            // Any missing input (no model, no samples, or zero total time) collapses the center
            // line and clears both channel shapes.
            float[]? data = _model?.WaveData;
            if (data is null || data.Length == 0 || _model!.TotalTime <= 0)
            {
                _centerLine.X1 = 0;
                _centerLine.Y1 = 0;
                _centerLine.X2 = 0;
                _centerLine.Y2 = 0;
                _leftChannelLine.Points = null;
                _rightChannelLine.Points = null;

                return;
            }

            double width = _waveCanvas.RenderSize.Width;
            double height = _waveCanvas.RenderSize.Height / 2;

            _centerLine.X1 = 0;
            _centerLine.Y1 = height;
            _centerLine.X2 = width;
            _centerLine.Y2 = height;

            PointCollection leftPoints = new PointCollection();
            PointCollection rightPoints = new PointCollection();
            // Samples are interleaved by channel: even indexes belong to the left channel, odd
            // indexes to the right.
            List<float> leftData = data.Where((_, index) => (index % 2 == 0)).ToList();
            List<float> rightData = data.Where((_, index) => (index % 2 == 1)).ToList();
            // Starting and ending each polyline on the center line makes its fill a closed band
            // against the center line.
            leftPoints.Add(new Point(0, height));
            rightPoints.Add(new Point(0, height));

            double totalMills = _model.TotalTime * 1000;
            double displayMills = Math.Min(width * _currentMillsPerWidth, totalMills);
            double maxOffsetMills = totalMills - displayMills;

            double offsetMills = Math.Max(0, Math.Min(_currentOffsetMills, maxOffsetMills));

            // This holds left-channel samples per millisecond. Example: 18000 samples over 180000
            // ms gives 0.1, so an 8000 ms view shows 800 samples and a 5000 ms offset starts at
            // sample 500.
            double millsPerData = leftData.Count / totalMills;

            int displayDataLength = (int)Math.Floor(displayMills * millsPerData);
            int offsetDataIndex = (int)Math.Floor(offsetMills * millsPerData);

            // Spreads the visible samples evenly across the full width, so each sample gets width
            // / count pixels.
            double unitWidth = width / displayDataLength;
            double x;
            double leftWaveValue, rightWaveValue;
            double topY, bottomY;

            for (int i = 0; i < displayDataLength; i++)
            {
                x = i * unitWidth;
                // Dividing by 1.2 leaves headroom: an amplitude of 1.2 reaches the canvas edge,
                // while 1.0 uses about 83% of the half-height.
                leftWaveValue = leftData[offsetDataIndex + i] / 1.2 * height;
                rightWaveValue = rightData[offsetDataIndex + i] / 1.2 * height;
                topY = height - leftWaveValue;
                bottomY = height + rightWaveValue;

                leftPoints.Add(new Point(x, topY));
                rightPoints.Add(new Point(x, bottomY));
            }

            leftPoints.Add(new Point(width, height));
            rightPoints.Add(new Point(width, height));

            _leftChannelLine.Points = leftPoints;
            _rightChannelLine.Points = rightPoints;
        }

        void DrawSection()
        {
            if (_sectionCanvas is null || _sectionCanvas.RenderSize.Width < 1 || _sectionCanvas.RenderSize.Height < 1)
            {
                return;
            }

            // Only labels this method created are removed, so other canvas children survive a
            // redraw.
            foreach (var textBlock in _sectionTextBlocks)
            {
                _sectionCanvas.Children.Remove(textBlock);
            }
            _sectionTextBlocks.Clear();
            var sectionList = _model?.SectionList;

            if (sectionList is null || sectionList.Count < 1)
            {
                return;
            }

            Brush sectionForeground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            Brush currentSectionBackground = new SolidColorBrush(Color.FromArgb(255, 138, 56, 245));

            double width = _sectionCanvas.RenderSize.Width;
            double totalMills = _model!.TotalTime * 1000;
            double displayMills = Math.Min(width * _currentMillsPerWidth, totalMills);
            double maxOffsetMills = totalMills - displayMills;

            double startMills = Math.Max(0, Math.Min(_currentOffsetMills, maxOffsetMills));
            double endMills = startMills + displayMills;

            // Keeps sections that overlap the visible window at all, including those cut off at
            // either edge.
            var displaySectionList = sectionList.Where(item => item.EndTime > startMills && item.StartTime < endMills).ToList();

            // 绘制这些小节
            MusicSectionBean? currentSection = _model.CurrentSection;
            MusicSectionBean? prevSection = _model.PrevSection;
            MusicSectionBean? nextSection = _model.NextSection;

            // Despite their names, startX and endX hold milliseconds until they are converted to
            // pixels below.
            double startX = startMills, endX = endMills;
            foreach (var section in displaySectionList)
            {
                // 占比计算考虑到可见区域
                if (section.StartBeatNo == prevSection?.StartBeatNo)
                {
                    startX = Math.Max(startMills, section.StartTime);
                    endX = _currentStartCursorMills >= 0 ? _currentStartCursorMills : section.EndTime;
                }
                else if (section.StartBeatNo == nextSection?.StartBeatNo)
                {
                    startX = _currentEndCursorMills >= 0 ? _currentEndCursorMills : section.StartTime;
                    endX = Math.Min(endMills, section.EndTime);
                }
                else if (section.StartBeatNo == currentSection?.StartBeatNo)
                {
                    startX = _currentStartCursorMills >= 0 ? _currentStartCursorMills : section.StartTime;
                    endX = _currentEndCursorMills >= 0 ? _currentEndCursorMills : section.EndTime;
                }
                else
                {
                    startX = Math.Max(startMills, section.StartTime);
                    endX = Math.Min(endMills, section.EndTime);
                }

                // Clips the chosen span to the visible window before converting it to pixels.
                startX = Math.Max(startMills, startX);
                endX = Math.Min(endMills, endX);

                // Example: window starting at 5000 ms, section 6000 to 9000 ms at 10 ms per pixel
                // gives x = 100 and width 300.
                double x = (startX - startMills) / _currentMillsPerWidth;
                double sectionWidth = (endX - startX) / _currentMillsPerWidth;

                TextBlock textBlock = new TextBlock
                {
                    FontSize = 9,
                    Margin = new Thickness(x, 0, 0, 0),
                    Foreground = sectionForeground,
                    Background = section.StartBeatNo == currentSection?.StartBeatNo ? currentSectionBackground : section.SectionColor,
                    Text = section.SectionTitle,
                    Width = (sectionWidth - 1) <= 0 ? Math.Max(sectionWidth, 0) : sectionWidth - 1,
                    Padding = new Thickness(2, 3, 2, 3),
                    TextAlignment = TextAlignment.Left,
                    TextWrapping = TextWrapping.NoWrap,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                // The label is also recorded in the list so the next redraw and PointInSection can
                // find it.
                _sectionTextBlocks.Add(textBlock);
                _sectionCanvas.Children.Add(textBlock);
            }
        }

        void DrawProgress()
        {
            if (_progressCanvas is null || _progressCanvas.RenderSize.Width < 1 || _progressCanvas.RenderSize.Height < 1)
            {
                return;
            }

            if (_model != null && _model.TotalTime > 0)
            {
                double width = _progressCanvas.RenderSize.Width;
                double height = _progressCanvas.RenderSize.Height;

                // The line starts below the top canvas's height, and the triangle sits in the band
                // above it.
                double topHeight = _topCanvas?.RenderSize.Height ?? 0;

                double totalMills = _model.TotalTime * 1000;
                double displayMills = Math.Min(width * _currentMillsPerWidth, totalMills);
                double maxOffsetMills = totalMills - displayMills;

                var offset = Math.Max(0, Math.Min(_currentOffsetMills, maxOffsetMills));
                // CurrentPosition is in seconds, so it is scaled to milliseconds before mapping.
                // Example: 6.5 s with a 5000 ms offset at 10 ms per pixel gives x = 150.
                double positionX = (_model.CurrentPosition * 1000 - offset) / _currentMillsPerWidth;

                // A position outside the visible window hides the line and triangle instead of
                // drawing them off canvas.
                if (positionX >= 0 && positionX <= width)
                {
                    _progressLine.X1 = positionX;
                    _progressLine.Y1 = topHeight;
                    _progressLine.X2 = positionX;
                    _progressLine.Y2 = height;

                    PolyLineSegment polyLineSegment = new PolyLineSegment();
                    // A downward-pointing 12 px wide triangle whose tip touches the top of the
                    // progress line.
                    Point point1 = new Point(positionX - 6, topHeight - 6);
                    Point point2 = new Point(positionX + 6, topHeight - 6);
                    Point point3 = new Point(positionX, topHeight);
                    polyLineSegment.Points.Add(point1);
                    polyLineSegment.Points.Add(point2);
                    polyLineSegment.Points.Add(point3);
                    polyLineSegment.Points.Add(point1);
                    PathFigure pathFigure = new PathFigure();
                    pathFigure.Segments.Add(polyLineSegment);
                    PathGeometry geometry = new PathGeometry();
                    geometry.Figures.Add(pathFigure);
                    _progressCursor.Data = geometry;
                }
                else
                {
                    _progressLine.X1 = 0;
                    _progressLine.Y1 = 0;
                    _progressLine.X2 = 0;
                    _progressLine.Y2 = 0;
                    _progressCursor.Data = null;
                }
            }
            else
            {
                _progressLine.X1 = 0;
                _progressLine.Y1 = 0;
                _progressLine.X2 = 0;
                _progressLine.Y2 = 0;
                _progressCursor.Data = null;
            }
        }

        void DrawBeat()
        {
            if (_beatCanvas is null || _beatCanvas.RenderSize.Width < 1 || _beatCanvas.RenderSize.Height < 1)
            {
                return;
            }

            foreach (var item in _beatLines)
            {
                _beatCanvas.Children.Remove(item);
            }
            _beatLines.Clear();
            _beatCursor.Data = null;
            // Beats from all sections are combined into one list; visibility below is judged only
            // by each beat's start time, inclusive at both ends.
            List<MusicBeatBean>? beatList = _model?.SectionList?.SelectMany(item => item.MusicBeatList).ToList();

            if (beatList is null || beatList.Count < 1)
            {
                return;
            }

            // One semi-transparent brush is shared by every beat line and the marker path.
            Brush brush = new SolidColorBrush(Color.FromArgb(136, 255, 255, 255));
            _beatCursor.Fill = brush;

            double width = _beatCanvas.RenderSize.Width;
            double height = _beatCanvas.RenderSize.Height;
            double topHeight = _topCanvas?.RenderSize.Height ?? 0;

            double totalMills = _model!.TotalTime * 1000;
            double displayMills = Math.Min(width * _currentMillsPerWidth, totalMills);
            double maxOffsetMills = totalMills - displayMills;

            double startMills = Math.Max(0, Math.Min(_currentOffsetMills, maxOffsetMills));
            double endMills = startMills + displayMills;

            var displayBeats = beatList.Where(item => item.StartTime >= startMills && item.StartTime <= endMills).ToList();

            double dx = 0;
            PathGeometry geometry = new PathGeometry();
            for (int i = 0; i < displayBeats.Count; i++)
            {
                dx = (displayBeats[i].StartTime - startMills) / _currentMillsPerWidth;
                Line lineItem = new Line
                {
                    X1 = dx,
                    Y1 = topHeight,
                    X2 = dx,
                    Y2 = height - 1,
                    Stroke = brush,
                    StrokeThickness = 1
                };
                _beatCanvas.Children.Add(lineItem);
                _beatLines.Add(lineItem);

                // Each beat gets a small downward triangle at the top and an upward one at the
                // bottom. Both are added to the single shared geometry, so one Path draws every
                // marker.
                PolyLineSegment polyLineSegment = new PolyLineSegment();
                Point point1 = new Point(dx - 3, topHeight - 3);
                Point point2 = new Point(dx + 3, topHeight - 3);
                Point point3 = new Point(dx, topHeight);
                polyLineSegment.Points.Add(point1);
                polyLineSegment.Points.Add(point2);
                polyLineSegment.Points.Add(point3);
                polyLineSegment.Points.Add(point1);
                PathFigure pathFigure = new PathFigure();
                pathFigure.Segments.Add(polyLineSegment);
                geometry.Figures.Add(pathFigure);

                polyLineSegment = new PolyLineSegment();
                point1 = new Point(dx - 3, height);
                point2 = new Point(dx + 3, height);
                point3 = new Point(dx, height - 4);
                polyLineSegment.Points.Add(point1);
                polyLineSegment.Points.Add(point2);
                polyLineSegment.Points.Add(point3);
                polyLineSegment.Points.Add(point1);
                pathFigure = new PathFigure();
                pathFigure.Segments.Add(polyLineSegment);
                geometry.Figures.Add(pathFigure);
            }

            _beatCursor.Data = geometry;
        }

        void DrawChooseRegion()
        {
            if (_chooseRegionCanvas is null || _chooseRegionCanvas.RenderSize.Width < 1 || _chooseRegionCanvas.RenderSize.Height < 1)
            {
                return;
            }

            List<MusicBeatBean>? beatList = _model?.SectionList?.SelectMany(item => item.MusicBeatList).ToList();
            if (beatList is not null && beatList.Count > 0)
            {
                // The edge lines and the rectangle cover only the bottom strip, as tall as the
                // section canvas, running from height - bottomHeight down to 4 px above the
                // bottom.
                double bottomHeight = _sectionCanvas?.RenderSize.Height ?? 0;
                double width = _chooseRegionCanvas.RenderSize.Width;
                double height = _chooseRegionCanvas.RenderSize.Height;

                double totalMills = _model!.TotalTime * 1000;
                double displayMills = Math.Min(width * _currentMillsPerWidth, totalMills);
                double maxOffsetMills = totalMills - displayMills;

                double startMills = Math.Max(0, Math.Min(_currentOffsetMills, maxOffsetMills));
                double endMills = startMills + displayMills;

                var startCursor = _currentStartCursorMills;
                double startX = 0, startY = 0, endY = 0;

                // An edge outside the view is pinned to x = 0 or x = width with zero height.
                // Example: an unset cursor of -1 with the view at 0 lies before the window, so it
                // sits at 0 and is invisible.
                if (startCursor >= startMills && startCursor <= endMills)
                {
                    startX = (startCursor - startMills) / _currentMillsPerWidth;
                    startY = height - bottomHeight;
                    endY = height - 4;
                }
                else if (startCursor < startMills)
                {
                    startX = 0;
                }
                else if (startCursor > endMills)
                {
                    startX = width;
                }
                _startLine.X1 = startX;
                _startLine.Y1 = startY;
                _startLine.X2 = startX;
                _startLine.Y2 = endY;

                var endCursor = _currentEndCursorMills;
                double endX = 0;
                // Rounding the window end up lets an end cursor that falls just past a fractional
                // view end still count as visible.
                if (endCursor >= startMills && endCursor <= Math.Ceiling(endMills))
                {
                    endX = (endCursor - startMills) / _currentMillsPerWidth;
                    // If the end edge is off screen, the Y values from the start edge's branch
                    // carry over to the end line.
                    startY = height - bottomHeight;
                    endY = height - 4;
                }
                else if (endCursor > endMills)
                {
                    endX = width;
                }
                else if (endCursor < startMills)
                {
                    endX = 0;
                }
                _endLine.X1 = endX;
                _endLine.Y1 = startY;
                _endLine.X2 = endX;
                _endLine.Y2 = endY;

                // The rectangle spans the two edges; its width is clamped to [0, width] in case
                // the end lies left of the start.
                double widthRectlen = endX - startX;
                _chooseRect.Width = Math.Max(0, Math.Min(widthRectlen, width));
                _chooseRect.Height = bottomHeight - 4;
                _chooseRect.Margin = new Thickness(startX, height - bottomHeight, 0, 0);
            }
            else
            {
                _startLine.X1 = 0;
                _startLine.Y1 = 0;
                _startLine.X2 = 0;
                _startLine.Y2 = 0;

                _endLine.X1 = 0;
                _endLine.Y1 = 0;
                _endLine.X2 = 0;
                _endLine.Y2 = 0;

                _chooseRect.Width = 0;
                _chooseRect.Height = 0;
            }
        }

        void DrawChooseLine(Point? point, bool isMoving = false)
        {
            // The pick line is drawn only when a point is given and sections exist; otherwise it
            // is collapsed and its triangles are cleared.
            if (point != null && _model?.SectionList?.Any() == true)
            {
                var p = point.Value;
                double width = _chooseRegionCanvas.RenderSize.Width;
                double height = _chooseRegionCanvas.RenderSize.Height;

                var x = p.X;

                if (!isMoving)
                {
                    // Only a point strictly inside the canvas is turned into a time; otherwise -1
                    // is used, for which the beat search is not expected to match, so x is kept.
                    var currentMills = x > 0 && x < width ? _currentOffsetMills + x * _currentMillsPerWidth : -1;
                    // Snaps to the start of the lowest-numbered beat that strictly contains the
                    // time. Example: offset 5000, x = 123 at 10 ms per pixel gives 6230 ms; a beat
                    // from 6100 to 6600 moves x to 110.
                    var beat = _model.SectionList?.SelectMany(item => item.MusicBeatList).OrderBy(item => item.BeatNo).FirstOrDefault(item => item.StartTime < currentMills && item.EndTime > currentMills);
                    x = beat == null ? x : (beat.StartTime - _currentOffsetMills) / _currentMillsPerWidth;
                }

                _chooseLine.X1 = x;
                // The line starts at y = 8, inside the top triangle (y 6 to 12), so the triangle
                // caps it.
                _chooseLine.Y1 = 8;
                _chooseLine.X2 = x;
                _chooseLine.Y2 = height;

                var geometry = new PathGeometry();

                #region Draw Top
                PolyLineSegment polyLineSegment = new PolyLineSegment();
                Point point1 = new Point(x - 6, 6);
                Point point2 = new Point(x + 6, 6);
                Point point3 = new Point(x, 12);
                polyLineSegment.Points.Add(point1);
                polyLineSegment.Points.Add(point2);
                polyLineSegment.Points.Add(point3);
                polyLineSegment.Points.Add(point1);
                PathFigure pathFigure = new PathFigure();
                pathFigure.Segments.Add(polyLineSegment);
                geometry.Figures.Add(pathFigure);
                #endregion

                #region Draw Bottom
                polyLineSegment = new PolyLineSegment();
                point1 = new Point(x - 6, height);
                point2 = new Point(x + 6, height);
                point3 = new Point(x, height - 4);
                polyLineSegment.Points.Add(point1);
                polyLineSegment.Points.Add(point2);
                polyLineSegment.Points.Add(point3);
                polyLineSegment.Points.Add(point1);
                pathFigure = new PathFigure();
                pathFigure.Segments.Add(polyLineSegment);
                geometry.Figures.Add(pathFigure);
                #endregion

                _chooseCursor.Data = geometry;
                _chooseCursor.Margin = new Thickness(0, 0, 0, 0);
                return;
            }

            _chooseLine.X1 = 0;
            _chooseLine.Y1 = 0;
            _chooseLine.X2 = 0;
            _chooseLine.Y2 = 0;
            _chooseCursor.Data = null;
        }


        void UpdateWaveData()
        {
            // Only reached from the model's change event, which is why the model is used without a
            // null check.
            double totalMills = _model.TotalTime * 1000;
            double width = _waveCanvas?.RenderSize.Width ?? 0;
            double mpc = totalMills / width;

            _currentOffsetMills = 0;
            // Caps the zoom at the value that fits the whole track in the width. Example: 5 s on
            // 800 px gives 6.25 ms per pixel, while 60 s gives 75 and so stays at 10. Offset and
            // region edges are reset for the new track.
            _currentMillsPerWidth = Math.Min(10, mpc);
            _currentStartCursorMills = -1;
            _currentEndCursorMills = -1;

            DrawAll();
        }

        void UpdatePosition()
        {
            DrawProgress();
        }

        void UpdateSectionList()
        {
            // A new section list clears the region edges, because the old beat times no longer
            // apply.
            _currentStartCursorMills = -1;
            _currentEndCursorMills = -1;

            DrawAll();

            // Keeps the pick line at its current x if it has one, or centers it, then snaps it to
            // the beat under that point.
            Point point = new Point
            {
                X = _chooseLine.X1 > 0 ? _chooseLine.X1 : (_chooseRegionCanvas?.RenderSize.Width ?? 0) / 2,
            };
            DrawChooseLine(point);
        }

        void UpdateCurrentSection()
        {
            if (_waveCanvas is null || _waveCanvas.RenderSize.Width < 1 || _waveCanvas.RenderSize.Height < 1)
            {
                return;
            }

            MusicSectionBean? currentSection = _model?.CurrentSection;
            if (currentSection is not null)
            {
                double width = _waveCanvas.RenderSize.Width;
                int sectionStartMills = currentSection.StartTime;
                int sectionEndMills = currentSection.EndTime;

                double totalMills = _model!.TotalTime * 1000;
                double displayMills = Math.Min(width * _currentMillsPerWidth, totalMills);

                // 小节的开始时间和结束时间，需要在此波形图的开始时间和结束时间中
                if (sectionStartMills >= (_currentOffsetMills + displayMills) || sectionEndMills <= _currentOffsetMills)
                {
                    double maxOffsetMills = totalMills - displayMills;
                    _currentOffsetMills = Math.Max(0, Math.Min(sectionStartMills, maxOffsetMills));
                }

                // The region edges are set to the section's own bounds; with no current section
                // they are cleared to -1.
                _currentStartCursorMills = sectionStartMills;
                _currentEndCursorMills = sectionEndMills;
            }
            else
            {
                _currentStartCursorMills = -1;
                _currentEndCursorMills = -1;
            }

            DrawAll();
        }

        private bool PointInStartLine(Point point)
        {
            // True only when the hit visual at the point is the start line itself, so the 2.5 px
            // stroke is the grab area.
            HitTestResult? result = VisualTreeHelper.HitTest(_startLine, point);
            return result?.VisualHit == _startLine;
        }

        private bool PointInEndLine(Point point)
        {
            HitTestResult? result = VisualTreeHelper.HitTest(_endLine, point);
            return result?.VisualHit == _endLine;
        }

        private bool PointInSection(MouseButtonEventArgs e)
        {
            // 获取鼠标点击的位置
            Point mousePosition = e.GetPosition(this);

            // 检查鼠标点击的位置是否在任何一个 TextBlock 的区域内
            bool isClickedOnTextBlock = false;
            // Each label's top-left corner is transformed into this control's coordinates, and the
            // click is tested against its laid-out size.
            foreach (TextBlock textBlock in _sectionTextBlocks)
            {
                // 获取 TextBlock 在 Canvas 中的位置和大小
                Rect textBlockBounds = new Rect(textBlock.TransformToVisual(this).Transform(new Point(0, 0)), new Size(textBlock.ActualWidth, textBlock.ActualHeight));

                // 检查鼠标点击的位置是否在 TextBlock 的区域内
                if (textBlockBounds.Contains(mousePosition))
                {
                    isClickedOnTextBlock = true;
                    break;
                }
            }

            return isClickedOnTextBlock;
        }

        void Zoom(bool isZoomOut)
        {
            if (_waveCanvas is null || _waveCanvas.RenderSize.Width < 1 || _waveCanvas.RenderSize.Height < 1)
            {
                return;
            }
            if (_model == null || _model.TotalTime < 1)
            {
                return;
            }

            // 鼠标滚轮向上放大，向下缩小
            double offset = isZoomOut ? -1 : 1;
            double totalMills = _model.TotalTime * 1000;
            double width = _waveCanvas.RenderSize.Width;
            double maxMPC = totalMills / width;
            double mpc = _currentMillsPerWidth + offset;

            // 当前每一个 width 代表的毫秒数在1~MaxMillsPerWidth之间
            double newMPC = Math.Max(1, Math.Min(mpc, Math.Min(maxMPC, MaxMillsPerWidth)));
            _currentMillsPerWidth = newMPC;
            // The left edge time stays fixed across the zoom unless it would now run past the
            // track end, in which case it is pulled back.
            _currentOffsetMills = Math.Max(0, Math.Min(_currentOffsetMills, totalMills - Math.Min(width * newMPC, totalMills)));
            UpdateWithMouse();
        }

        public void ZoomOut()
        {
            // Lowers ms per pixel by one step, the same as scrolling the wheel up.
            Zoom(true);
        }

        public void ZoomIn()
        {
            // Raises ms per pixel by one step, the same as scrolling the wheel down.
            Zoom(false);
        }

        public double GetChooseMills()
        {
            // Returns -1 when the pick line is unset, collapsed to 0, or at or past the right
            // edge; otherwise its track time in milliseconds. Example: x = 110 with a 5000 ms
            // offset at 10 ms per pixel gives 6100.
            return _chooseLine.X1 <= 0 || _chooseLine.X1 >= _chooseRegionCanvas.RenderSize.Width
                ? -1
                : _currentOffsetMills + _chooseLine.X1 * _currentMillsPerWidth;
        }
    }
}
