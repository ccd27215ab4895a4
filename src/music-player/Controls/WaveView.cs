/*
 * Draws an audio waveform view from a bound WaveViewModel. The view has a time ruler, the waveform
 * itself, labelled section bars, a playhead and a draggable start/end selection, and it can be
 * zoomed and scrolled. Every layer is computed from one shared view window: _currentOffsetMills is
 * the left edge in milliseconds and _currentMillsPerWidth is the milliseconds per pixel, and each
 * draw clamps that window so it never runs past the track. Model property changes and mouse input
 * update this state and then redraw the affected layers. Left clicks seek or pick a section,
 * dragging the boundary lines moves the selection and reports snapped beats back to the model,
 * right-drag pans and the wheel zooms.
 */
using music_player.ViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Linq;
using System.Collections.Generic;
using System;

namespace music_player
{
    /// <summary>
    /// Lookless control whose visuals come from the default style keyed to WaveView. That template
    /// may supply Canvas parts named PART_Timeline, PART_Wave, PART_Section, PART_Progress and
    /// PART_ChooseRegion; a missing part only leaves its own layer undrawn, because every draw
    /// method checks its canvas first.
    /// </summary>
    public class WaveView : Control
    {
        /// <summary>
        /// Set only by BindModel. Until then every draw method leaves its layer empty and the mouse
        /// handlers return early.
        /// </summary>
        private WaveViewModel _model;
        /// <summary>
        /// Found in OnApplyTemplate, and null until a template with the matching part is applied.
        /// </summary>
        private Canvas _timelineCanvas, _waveCanvas, _sectionCanvas, _progressCanvas, _chooseRegionCanvas;
        /// <summary>
        /// These lists record exactly which ruler elements were added, so a redraw can remove them
        /// without touching other children of the canvas.
        /// </summary>
        private readonly List<Line> _timelines = new List<Line>();
        private readonly List<TextBlock> _timeTextBlocks = new List<TextBlock>();
        /// <summary>
        /// The channel polylines, center line, playhead and selection shapes are created once and
        /// reused; redraws only change their coordinates or point collections.
        /// </summary>
        private readonly Polyline _leftChannelLine = new Polyline();
        private readonly Polyline _rightChannelLine = new Polyline();
        private readonly Line _centerLine = new Line();
        private readonly List<TextBlock> _sectionTextBlocks = new List<TextBlock>();
        private readonly Line _progressLine = new Line();
        private readonly Path _progressCursor = new Path();
        private readonly Rectangle _chooseRect = new Rectangle();
        private readonly Line _startLine = new Line();
        private readonly Line _endLine = new Line();
        /// <summary>
        /// Last pointer positions during a drag. Each move event works on the difference from the
        /// previous event, not from the press point.
        /// </summary>
        private Point? _lastMouseLeftPoint, _lastMouseRightPoint;
        private bool _isMouseLeftDown, _isMouseRightDown;
        private bool _isStartLineDown, _isEndLineDown;
        /// <summary>
        /// Nothing in this class assigns it, so the baseline sits at 90% of the wave height and
        /// both channels rise upward from it. The false branch would put the baseline in the middle
        /// and mirror the second channel below it.
        /// </summary>
        private bool _isOneSide = true;
        private const double MaxMillsPerWidth = 12.0;
        /// <summary>
        /// View window state. For example, an offset of 5000 at 10 ms per pixel on an 800 px canvas
        /// shows 5000–13000 ms of the track.
        /// </summary>
        private double _currentOffsetMills = 0.0, _currentMillsPerWidth = 10;
        /// <summary>
        /// Selection boundaries in milliseconds on the track timeline, with -1 meaning no
        /// selection. DrawSection tests for &gt;= 0 before using them.
        /// </summary>
        private double _currentStartCursorMills = -1, _currentEndCursorMills = -1;
        public WaveView()
        {
        }

        #region property

        /// <summary>
        /// 中心线的颜色
        /// </summary>
        public static readonly DependencyProperty CenterLineBrushProperty =
            DependencyProperty.Register(nameof(CenterLineBrush), typeof(Brush), typeof(WaveView),
                new UIPropertyMetadata(
                    new SolidColorBrush(Colors.White),
                    new PropertyChangedCallback(OnChangedCenterLineBrush),
                    new CoerceValueCallback(OnCoerceCenterLineBrush)));

        /// <summary>
        /// Stroke for the horizontal baseline of the waveform, white by default.
        /// </summary>
        public Brush CenterLineBrush
        {
            get => (Brush)GetValue(CenterLineBrushProperty);
            set => SetValue(CenterLineBrushProperty, value);
        }

        /// <summary>
        /// Pushes a new brush straight onto the existing center line. OnApplyTemplate also copies
        /// the current value, so the brush applies whether it is set before or after the template.
        /// </summary>
        private static void OnChangedCenterLineBrush(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WaveView)d)._centerLine.Stroke = (Brush)e.NewValue;
        }

        /// <summary>
        /// Coercion returns the value unchanged, so any brush, including null, reaches the center
        /// line as given.
        /// </summary>
        private static object OnCoerceCenterLineBrush(
            DependencyObject d, object baseValue)
        {
            return baseValue;
        }

        #endregion

        // 静态构造函数
        static WaveView()
        {
            // Makes WPF look up the default style keyed to WaveView; without this override the
            // control would have no template and no canvas parts.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(WaveView),
                new FrameworkPropertyMetadata(typeof(WaveView)));
        }

        #region public method

        /// <summary>
        /// Only stores the model and subscribes to its change notifications. It does not redraw, so
        /// the view shows data after the next model notification, resize or template application.
        /// </summary>
        public void BindModel(WaveViewModel model)
        {
            _model = model;
            _model.PropertyChanged += OnModelPropertyChanged;
        }

        #endregion

        #region override method

        /// <summary>
        /// Each part is optional and is set up only if present. The canvases get fully transparent
        /// backgrounds because a WPF panel with a null background is not hit-testable, so clicks on
        /// empty areas would otherwise not be routed to this control's mouse handlers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _timelineCanvas = GetTemplateChild("PART_Timeline") as Canvas;
            if (_timelineCanvas != null)
            {
                _timelineCanvas.Background = new SolidColorBrush(Color.FromArgb(0x00, 24, 24, 24));
            }

            _waveCanvas = GetTemplateChild("PART_Wave") as Canvas;
            if (_waveCanvas != null)
            {
                _waveCanvas.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                _centerLine.StrokeThickness = 1;
                _centerLine.Stroke = CenterLineBrush;
                _leftChannelLine.StrokeThickness = 1;
                _leftChannelLine.StrokeLineJoin = PenLineJoin.Round;
                _leftChannelLine.Stroke = new SolidColorBrush(Color.FromArgb(255, 0, 79, 234));
                _rightChannelLine.StrokeThickness = 1;
                _rightChannelLine.StrokeLineJoin = PenLineJoin.Round;
                _rightChannelLine.Stroke = new SolidColorBrush(Color.FromArgb(255, 255, 158, 0));
                // The center line is added after the two channels, so it is drawn on top of them.
                _waveCanvas.Children.Add(_leftChannelLine);
                _waveCanvas.Children.Add(_rightChannelLine);
                _waveCanvas.Children.Add(_centerLine);
            }

            _sectionCanvas = GetTemplateChild("PART_Section") as Canvas;
            if (_sectionCanvas != null)
            {
                _sectionCanvas.Background = new SolidColorBrush(Color.FromArgb(0x00, 24, 24, 24));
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

            _chooseRegionCanvas = GetTemplateChild("PART_ChooseRegion") as Canvas;
            if (_chooseRegionCanvas != null)
            {
                _chooseRegionCanvas.Background = new SolidColorBrush(Color.FromArgb(0x00, 24, 24, 24));
                // The selection rectangle is fully transparent: it spans the selected range
                // without visibly covering the section labels.
                _chooseRect.Fill = new SolidColorBrush(Color.FromArgb(0x00, 255, 255, 255));
                _chooseRegionCanvas.Children.Add(_chooseRect);
                // Hovering either boundary line shows the horizontal resize cursor, hinting that
                // it can be dragged.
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
            }

            // Draws once with the current model and size, since layout may already have happened
            // before the parts existed.
            DrawAll();
        }

        /// <summary>
        /// The reused shapes may still be children of the old template's canvases. A WPF element
        /// can have only one visual parent, so clearing the old canvases lets the next
        /// OnApplyTemplate add them again. The hover handlers are removed so that re-adding them
        /// there does not attach them twice.
        /// </summary>
        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            base.OnTemplateChanged(oldTemplate, newTemplate);
            if (_timelineCanvas != null) { _timelineCanvas.Children.Clear(); }
            if (_waveCanvas != null) { _waveCanvas.Children.Clear(); }
            if (_sectionCanvas != null) { _sectionCanvas.Children.Clear(); }
            if (_progressCanvas != null) { _progressCanvas.Children.Clear(); }
            if (_chooseRegionCanvas != null) { _chooseRegionCanvas.Children.Clear(); }
            _startLine.MouseEnter -= ChooseLine_MouseEnter;
            _startLine.MouseLeave -= ChooseLine_MouseLeave;
            _endLine.MouseEnter -= ChooseLine_MouseEnter;
            _endLine.MouseLeave -= ChooseLine_MouseLeave;
        }

        /// <summary>
        /// Every pixel position depends on canvas widths, so any size change redraws all layers.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            DrawAll();
        }

        /// <summary>
        /// A press is handled in priority order: start line, end line, a section label, and
        /// otherwise a seek drag. The whole handler is skipped when the model has no sections, so
        /// click-to-seek also needs a section list.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (_model == null || _model.SectionList == null || _model.SectionList.Count < 1)
            {
                return;
            }

            var point = e.GetPosition(this);
            // HitTest checks the point against the line's rendered geometry, so only a press on
            // the thin line itself starts a boundary drag.
            if (PointInStartLine(point))
            {
                // Capturing keeps move and up events arriving at this control even when the
                // pointer leaves it mid-drag.
                CaptureMouse();
                _isStartLineDown = true;
                _lastMouseLeftPoint = point;
                // OverrideCursor is application-wide, which is why every branch of the button-up
                // handler resets it to null.
                Mouse.OverrideCursor = Cursors.SizeWE;
                return;
            }
            else if (PointInEndLine(point))
            {
                CaptureMouse();
                _isEndLineDown = true;
                _lastMouseLeftPoint = point;
                Mouse.OverrideCursor = Cursors.SizeWE;
                return;
            }
            else if (PointInSection(e))
            {
                var position = e.GetPosition(this);
                // Converts the x position to track time. For example, with an offset of 2000 ms,
                // 10 ms per pixel and x = 150, the result is 3500 ms, and the model receives 3.5
                // seconds.
                var offsetMills = _currentOffsetMills + position.X * _currentMillsPerWidth;
                _model.ClickSectionWithPosition = offsetMills / 1000;
                return;
            }

            // A press on empty space starts a seek drag. OnMouseMove seeks while dragging, and the
            // release seeks once more to the final spot.
            CaptureMouse();
            _isMouseLeftDown = true;
            _lastMouseLeftPoint = e.GetPosition(this);
        }

        /// <summary>
        /// Ends whichever drag is active. For a boundary line, the final move call passes isMouseUp
        /// so the boundary snaps to a beat and the model is told the result.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_isStartLineDown)
            {
                _isStartLineDown = false;
                ReleaseMouseCapture();
                MoveStartRegion(e, true);
                Mouse.OverrideCursor = null;
            }
            else if (_isEndLineDown)
            {
                _isEndLineDown = false;
                ReleaseMouseCapture();
                MoveEndRegion(e, true);
                Mouse.OverrideCursor = null;
            }
            else if (_isMouseLeftDown)
            {
                _isMouseLeftDown = false;
                ReleaseMouseCapture();
                var pos = e.GetPosition(this);
                // Same pixel-to-time conversion as in OnMouseMove. It uses the release position
                // relative to this control, and the model takes seconds.
                var curTime = _currentOffsetMills + pos.X * _currentMillsPerWidth;
                _model.SeekToPosition = curTime / 1000;
            }
        }

        /// <summary>
        /// Starts a right-button pan. This is allowed only for a track of at least one second on a
        /// laid-out wave canvas, and the position is taken relative to the wave canvas because the
        /// pan deltas are measured there.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            if (_model == null || _model.TotalTime < 1)
            {
                return;
            }

            if (_waveCanvas == null || _waveCanvas.RenderSize.Width < 1 || _waveCanvas.RenderSize.Height < 1)
            {
                return;
            }

            CaptureMouse();
            _isMouseRightDown = true;
            _lastMouseRightPoint = e.GetPosition(_waveCanvas);
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            // Capture is released unconditionally, even if no pan was started.
            ReleaseMouseCapture();
            if (!_isMouseRightDown)
            {
                return;
            }

            _isMouseRightDown = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Without a track length or sections, nothing moves, so panning also needs a section
            // list.
            if (_model == null || _model.TotalTime < 1 || _model.SectionList == null || _model.SectionList.Count < 1)
            {
                return;
            }

            if (_isStartLineDown)
            {
                MoveStartRegion(e);
                return;
            }
            if (_isEndLineDown)
            {
                MoveEndRegion(e);
                return;
            }


            if (_isMouseRightDown)
            {
                if (_waveCanvas == null || _waveCanvas.RenderSize.Width < 1 || _waveCanvas.RenderSize.Height < 1)
                {
                    return;
                }

                var point = e.GetPosition(_waveCanvas);
                // With no recorded last point the delta is zero, so the first move of a pan does
                // not jump.
                var lastPoint = _lastMouseRightPoint?.X ?? point.X;
                // Dragging right moves the window toward earlier times. For example, 20 px at 10
                // ms per pixel shifts it 200 ms back.
                var mills = (point.X - lastPoint) * _currentMillsPerWidth;
                var nextOffsetMills = _currentOffsetMills - mills;
                var totalMills = _model.TotalTime * 1000;
                // The visible span is capped at the track length, so the largest offset keeps the
                // right edge at the track end. For a 60 000 ms track on 800 px at 10 ms per pixel,
                // the span is 8000 ms and the offset is clamped to 0–52 000.
                var nextShowWidth = Math.Min(_waveCanvas.RenderSize.Width * _currentMillsPerWidth, totalMills);
                var maxOffsetMills = totalMills - nextShowWidth;
                _currentOffsetMills = Math.Max(0, Math.Min(nextOffsetMills, maxOffsetMills));
                UpdateWithMouse();
                _lastMouseRightPoint = point;
                return;
            }

            // A left drag keeps seeking to the pointer's current time.
            if (_isMouseLeftDown)
            {
                var point = e.GetPosition(this);
                var offsetMills = _currentOffsetMills + point.X * _currentMillsPerWidth;
                _model.SeekToPosition = offsetMills / 1000;
                _lastMouseLeftPoint = point;
            }
        }

        /// <summary>
        /// Each wheel notch changes the zoom by 1 ms per pixel: a positive delta zooms in and a
        /// negative delta zooms out. The left edge of the window stays where it is rather than
        /// following the pointer.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (_waveCanvas == null || _waveCanvas.RenderSize.Width < 1 || _waveCanvas.RenderSize.Height < 1)
            {
                return;
            }

            if (_model == null || _model.TotalTime < 1)
            {
                return;
            }

            var value = e.Delta > 0 ? _currentMillsPerWidth - 1 : _currentMillsPerWidth + 1;
            // 最小能缩小1个像素
            var minMills = _model.TotalTime * 1000 / _waveCanvas.RenderSize.Width;
            // The lower limit of 1 ms per pixel is applied last, so it wins even when the track is
            // shorter than the canvas width in milliseconds.
            var nextMills = Math.Max(1, Math.Min(value, minMills));
            _currentMillsPerWidth = nextMills;
            var totalMills = _model.TotalTime * 1000;
            // The offset is clamped again because zooming out widens the visible span and could
            // otherwise push it past the track end.
            _currentOffsetMills = Math.Max(0, Math.Min(_currentOffsetMills, totalMills - Math.Min(_waveCanvas.RenderSize.Width * nextMills, totalMills)));
            UpdateWithMouse();
        }

        #endregion

        #region private method
        private bool PointInStartLine(Point point)
        {
            var hitResult = VisualTreeHelper.HitTest(_startLine, point);
            return hitResult != null && hitResult.VisualHit == _startLine;
        }

        private bool PointInEndLine(Point point)
        {
            var hitResult = VisualTreeHelper.HitTest(_endLine, point);
            return hitResult != null && hitResult.VisualHit == _endLine;
        }

        /// <summary>
        /// Maps each section label's top-left corner into this control's coordinates and tests the
        /// pointer against the label's actual size. It returns true on the first label that
        /// contains the point.
        /// </summary>
        private bool PointInSection(MouseButtonEventArgs e)
        {
            var point = e.GetPosition(this);
            var result = false;
            foreach (var item in _sectionTextBlocks)
            {
                var position = item.TransformToVisual(this).Transform(new Point(0, 0));
                var rect = new Rect(
                    position,
                    new Size(item.ActualWidth, item.ActualHeight));
                if (rect.Contains(point))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 拖动起始位置
        /// </summary>
        /// <param name="e"></param>
        private void MoveStartRegion(MouseEventArgs e, bool isMouseUp = false)
        {
            // Moves the start boundary by the pointer's movement since the last event. Moves
            // during the drag only redraw; the release also snaps to a beat and notifies the
            // model.
            if (_chooseRegionCanvas == null ||
                _chooseRegionCanvas.RenderSize.Width < 1 || _chooseRegionCanvas.RenderSize.Height < 1)
            {
                return;
            }

            if (_model == null || _model.SectionList == null || _model.SectionList.Count < 1
                || _model.TotalTime < 1 || _model.CurrentSection == null)
            {
                return;
            }
            var visibleWidth = _chooseRegionCanvas.RenderSize.Width;

            var mousePosition = e.GetPosition(this);
            // When there is no previous point, the lifted subtraction yields null and the absolute
            // X is used as the movement instead.
            var deltaX = mousePosition.X - (_lastMouseLeftPoint?.X);
            var positionX = deltaX ?? mousePosition.X;

            // 如果是word拿开头/如果是section, 拿自己的开头或者上一个section的结尾。
            var minBeat = _model.CurrentSection.StartBeat;
            // If the previous section has beats, the lower limit can reach into it. An empty
            // previous section can be taken back to its earliest beat; otherwise the limit is its
            // second beat, so the previous section keeps its first beat. With only one beat in a
            // non-empty previous section, the limit stays at the current start.
            if (_model.PrevSection?.MusicBeatList.Any() == true)
            {
                var beatList = _model.PrevSection.MusicBeatList.OrderBy(item => item.StartTime).ToList();
                if (_model.PrevSection.IsEmpty)
                {
                    minBeat = beatList.FirstOrDefault();
                }
                else if (beatList.Count >= 2)
                {
                    minBeat = beatList[1];
                }
            }

            // With no previous section the start cannot move later than the current section's
            // start; otherwise it may move up to the current section's end beat.
            var maxBeat = _model.PrevSection == null ? _model.CurrentSection.StartBeat : _model.CurrentSection.EndBeat;
            // Converts the beat limits to canvas x. For example, a beat at 12 000 ms with a 10 000
            // ms offset at 10 ms per pixel lies at x = 200.
            var startOffset = (minBeat.StartTime - _currentOffsetMills) / _currentMillsPerWidth;
            var endOffset = (maxBeat.StartTime - _currentOffsetMills) / _currentMillsPerWidth;

            var limitedStartX = Math.Max(startOffset, 0);
            var limitedEndX = Math.Min(endOffset, visibleWidth);
            // The movement is applied to where the line is currently drawn. The clamped pixel
            // change is then converted back to milliseconds and added to the cursor, so limits and
            // visible edges cap each step.
            var startX = _startLine.X1;
            var nextX = startX + positionX;
            var nextDragX = Math.Max(limitedStartX, Math.Min(nextX, limitedEndX));
            var deltaMills = (nextDragX - startX) * _currentMillsPerWidth;
            _currentStartCursorMills += deltaMills;

            if (isMouseUp)
            {
                // On release the cursor snaps to the last beat starting at or before it, or to the
                // earliest beat overall when none does. That beat is then clamped by BeatNo to the
                // limits. For example, with beats at 1000, 1500 and 2000 ms and the cursor at 1800
                // ms, the 1500 ms beat is chosen.
                var beatList = _model.SectionList.SelectMany(item => item.MusicBeatList).OrderBy(item => item.StartTime).ToList();
                var defaultValue = beatList.FirstOrDefault();
                var seekBeat = beatList.LastOrDefault(item => item.StartTime <= _currentStartCursorMills) ?? defaultValue;
                if (seekBeat.BeatNo < minBeat.BeatNo)
                {
                    seekBeat = minBeat;
                }
                else if (seekBeat.BeatNo > maxBeat.BeatNo)
                {
                    seekBeat = maxBeat;
                }

                // The view is redrawn with the snapped position before the chosen beat is handed
                // to the model.
                _currentStartCursorMills = seekBeat.StartTime;
                DrawChooseRegion();
                DrawSection();
                _model.SlideToStartBeat = seekBeat;
            }
            else
            {
                DrawChooseRegion();
                DrawSection();
            }

            // Stored for the next event, because each step applies only the difference from the
            // previous pointer position.
            _lastMouseLeftPoint = mousePosition;
        }


        /// <summary>
        /// 拖动结尾位置
        /// </summary>
        /// <param name="e"></param>
        private void MoveEndRegion(MouseEventArgs e, bool isMouseUp = false)
        {
            // Mirror of MoveStartRegion for the end boundary. The limits and the snapped result
            // use beat end times instead of start times.
            if (_chooseRegionCanvas == null ||
                _chooseRegionCanvas.RenderSize.Width < 1 || _chooseRegionCanvas.RenderSize.Height < 1)
            {
                return;
            }

            if (_model == null || _model.SectionList == null || _model.SectionList.Count < 1
                || _model.TotalTime < 1 || _model.CurrentSection == null)
            {
                return;
            }
            var visibleWidth = _chooseRegionCanvas.RenderSize.Width;

            var mousePosition = e.GetPosition(this);
            var deltaX = mousePosition.X - (_lastMouseLeftPoint?.X);
            var positionX = deltaX ?? mousePosition.X;

            // With no next section the end cannot move earlier than the current section's end;
            // otherwise it may move back as far as the current section's start beat.
            var minBeat = _model.NextSection == null ? _model.CurrentSection.EndBeat : _model.CurrentSection.StartBeat;
            var maxBeat = _model.CurrentSection.EndBeat;
            // An empty next section can be taken up to its last beat; otherwise the limit is its
            // second-to-last beat, so the next section keeps its final beat.
            if (_model.NextSection?.MusicBeatList?.Any() == true)
            {
                var beatList = _model.NextSection.MusicBeatList?.OrderBy(item => item.StartTime).ToList();
                if (_model.NextSection.IsEmpty)
                {
                    maxBeat = beatList.LastOrDefault();
                }
                else if (_model.NextSection.MusicBeatList.Count >= 2)
                {
                    maxBeat = beatList[beatList.Count - 2];
                }
            }

            var startOffset = (minBeat.EndTime - _currentOffsetMills) / _currentMillsPerWidth;
            var endOffset = (maxBeat.EndTime - _currentOffsetMills) / _currentMillsPerWidth;

            var limitedStartX = Math.Max(startOffset, 0);
            var limitedEndX = Math.Min(endOffset, visibleWidth);
            var startX = _endLine.X1;
            var nextX = startX + positionX;
            var nextDragX = Math.Max(limitedStartX, Math.Min(nextX, limitedEndX));
            var deltaMills = (nextDragX - startX) * _currentMillsPerWidth;
            _currentEndCursorMills += deltaMills;

            if (isMouseUp)
            {
                var beatList = _model.SectionList.SelectMany(item => item.MusicBeatList).OrderBy(item => item.StartTime).ToList();
                // The strict comparison skips a beat that starts exactly at the cursor. For
                // example, with beats 1000–1500 and 1500–2000 and the cursor at 1500, the first
                // beat is chosen and the end snaps to 1500. When no beat qualifies, minBeat is
                // used.
                var seekBeat = beatList.LastOrDefault(item => item.StartTime < _currentEndCursorMills) ?? minBeat;
                if (seekBeat.BeatNo < minBeat.BeatNo)
                {
                    seekBeat = minBeat;
                }
                else if (seekBeat.BeatNo > maxBeat.BeatNo)
                {
                    seekBeat = maxBeat;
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

            _lastMouseLeftPoint = mousePosition;
        }

        /// <summary>
        /// These only swap the application-wide cursor while the pointer is over a boundary line.
        /// </summary>
        private void ChooseLine_MouseLeave(object sender, MouseEventArgs e)
            => Mouse.OverrideCursor = null;

        private void ChooseLine_MouseEnter(object sender, MouseEventArgs e)
            => Mouse.OverrideCursor = Cursors.SizeWE;

        #endregion
        #region UI methods

        /// <summary>
        /// Rebuilds every layer from the shared window state. It is called after anything that can
        /// move the window, resize the canvases or replace the data.
        /// </summary>
        private void DrawAll()
        {
            DrawTimeline();
            DrawWave();
            DrawSection();
            DrawProgress();
            DrawChooseRegion();
        }

        /// <summary>
        /// Draws a ruler with a tick every 32 px; every fifth tick is half the canvas height and
        /// labelled with its time, and the others are a quarter high. For example, an 800 px width
        /// gives 25 ticks.
        /// </summary>
        private void DrawTimeline()
        {
            if (_timelineCanvas == null || _timelineCanvas.RenderSize.Width < 1 || _timelineCanvas.RenderSize.Height < 1)
            {
                return;
            }

            if (_timelines != null)
            {
                foreach (var l in _timelines)
                {
                    _timelineCanvas.Children.Remove(l);
                }
                _timelines.Clear();
            }
            if (_timeTextBlocks != null)
            {
                foreach (var t in _timeTextBlocks)
                {
                    _timelineCanvas.Children.Remove(t);
                }
                _timeTextBlocks.Clear();
            }

            // The old ticks are removed before this check, so the ruler goes blank when the track
            // is unloaded.
            if (_model == null || _model.TotalTime <= 0)
            {
                return;
            }

            var darkBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0x88, 0x88, 0x88));
            var whiteBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF));

            var width = _timelineCanvas.RenderSize.Width;
            var height = _timelineCanvas.RenderSize.Height;
            var totalMills = _model.TotalTime * 1000;
            // Every draw method repeats this clamp instead of trusting _currentOffsetMills,
            // because a resize can make the stored offset too large for the current span.
            var nextShowWidth = Math.Min(width * _currentMillsPerWidth, totalMills);
            var maxOffsetMills = totalMills - nextShowWidth;
            var startMills = Math.Max(0, Math.Min(_currentOffsetMills, maxOffsetMills));

            var scaleNum = width / 32;
            // Milliseconds between ticks. It equals 32 times the milliseconds per pixel, except
            // when the track is shorter than the window: then the labels spread the whole track
            // across the width. For example, an 8000 ms span over 25 ticks gives 320 ms per tick.
            var millsPerScale = nextShowWidth / scaleNum;

            var baseLine = new Line
            {
                X1 = 0,
                Y1 = height,
                X2 = width,
                Y2 = height,
                Stroke = darkBrush,
                StrokeThickness = 2
            };
            _timelines.Add(baseLine);
            _timelineCanvas.Children.Add(baseLine);

            for (var i = 1; i <= scaleNum; i++)
            {
                var x = i * 32;
                var bottomY = 0d;
                if (i % 5 == 0)
                {
                    bottomY = height / 2;
                }
                else
                {
                    bottomY = height / 4;
                }

                var line = new Line
                {
                    X1 = x,
                    Y1 = height - bottomY,
                    X2 = x,
                    Y2 = height,
                    StrokeThickness = 1.5,
                    Stroke = darkBrush
                };
                _timelines.Add(line);
                _timelineCanvas.Children.Add(line);

                if (i % 5 == 0)
                {
                    var span = TimeSpan.FromMilliseconds(startMills + i * millsPerScale);
                    var textBlock = new TextBlock
                    {
                        Margin = new Thickness(x - 16, 0, 0, 0),
                        FontSize = 8,
                        Foreground = whiteBrush,
                        Text = string.Format(span.TotalHours > 1 ? "{0:hh\\:mm\\:ss}" : "{0:mm\\:ss\\.fff}", span),
                    };
                    _timeTextBlocks.Add(textBlock);
                    _timelineCanvas.Children.Add(textBlock);
                }
            }
        }

        /// <summary>
        /// Plots the visible slice of the waveform as one polyline per channel. The samples are
        /// spread evenly across the canvas width, and each line starts and ends on the baseline.
        /// </summary>
        private void DrawWave()
        {
            if (_waveCanvas == null || _waveCanvas.RenderSize.Width < 1 || _waveCanvas.RenderSize.Height < 1)
            {
                return;
            }

            if (_model?.WaveData != null && _model.WaveData.Length != 0 && _model.TotalTime > 0)
            {
                var width = _waveCanvas.RenderSize.Width;
                var height = _waveCanvas.RenderSize.Height;
                var topHeight = _isOneSide ? (height * 0.9) : (height / 2);

                _centerLine.X1 = 0;
                _centerLine.Y1 = topHeight;
                _centerLine.X2 = width;
                _centerLine.Y2 = topHeight;

                var leftPoints = new PointCollection();
                var rightPoints = new PointCollection();

                // WaveData is interleaved: even indices feed the first polyline and odd indices
                // the second.
                var tempLeft = _model.WaveData.Where((_, index) => index % 2 == 0).ToList();
                var tempRight = _model.WaveData.Where((_, index) => index % 2 == 1).ToList();
                leftPoints.Add(new Point(0, topHeight));
                rightPoints.Add(new Point(0, topHeight));

                var totalMills = _model.TotalTime * 1000;
                var nextShowWidth = Math.Min(width * _currentMillsPerWidth, totalMills);
                var maxOffsetMills = totalMills - nextShowWidth;
                var startMills = Math.Max(0, Math.Min(_currentOffsetMills, maxOffsetMills));

                // Samples per millisecond, used to turn the visible time range into a sample
                // range. For example, 12 000 samples per channel over 60 000 ms is 0.2 per ms; an
                // 8000 ms span gives 1600 samples from index 2000 for a 10 000 ms offset, at 0.5
                // px each on 800 px.
                var seedMills = tempLeft.Count / totalMills;
                var sliceLength = (int)Math.Floor(nextShowWidth * seedMills);
                var offsetLength = (int)Math.Floor(startMills * seedMills);

                var singleWidth = width / sliceLength;

                double x = 0, val = 0, valLeft = 0, yLeft = 0, yRight = 0;
                for (var i = 0; i < sliceLength; i++)
                {
                    x = i * singleWidth;
                    // Amplitudes are divided by 1.2 before scaling, so a value of 1.0 reaches five
                    // sixths of the distance from the baseline to the top.
                    val = tempLeft[offsetLength + i] / 1.2 * topHeight;
                    valLeft = tempRight[offsetLength + i] / 1.2 * topHeight;
                    yLeft = topHeight - val;
                    yRight = _isOneSide ? topHeight - valLeft : topHeight + valLeft;
                    leftPoints.Add(new Point(x, yLeft));
                    rightPoints.Add(new Point(x, yRight));
                }

                // The last point returns to the baseline at the final x, closing each outline.
                leftPoints.Add(new Point(x, topHeight));
                rightPoints.Add(new Point(x, topHeight));

                _leftChannelLine.Points = leftPoints;
                _rightChannelLine.Points = rightPoints;
            }
            else
            {
                // Without data the center line collapses to a point and both channels are cleared.
                _centerLine.X1 = 0;
                _centerLine.Y1 = 0;
                _centerLine.X2 = 0;
                _centerLine.Y2 = 0;

                _leftChannelLine.Points = null;
                _rightChannelLine.Points = null;
            }
        }

        /// <summary>
        /// Rebuilds a label for each section that overlaps the visible window. The previous,
        /// current and next sections take their shared edges from the selection cursors when those
        /// are set, so dragging a boundary visibly resizes the neighbouring sections. Sections are
        /// matched by StartBeatNo and their times are in milliseconds.
        /// </summary>
        private void DrawSection()
        {
            if (_sectionCanvas == null || _sectionCanvas.RenderSize.Width < 1 || _sectionCanvas.RenderSize.Height < 1)
            {
                return;
            }

            if (_sectionTextBlocks != null)
            {
                foreach (var t in _sectionTextBlocks)
                {
                    _sectionCanvas.Children.Remove(t);
                }
                _sectionTextBlocks.Clear();
            }

            var sectionList = _model?.SectionList;
            if (sectionList == null || sectionList.Count < 1)
            {
                return;
            }

            var brushText = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF));
            var brushCurrent = new SolidColorBrush(Color.FromArgb(0xFF, 0x8A, 0x38, 0xF5));

            var width = _sectionCanvas.RenderSize.Width;

            var totalMills = _model.TotalTime * 1000;
            var nextShowWidth = Math.Min(width * _currentMillsPerWidth, totalMills);
            var maxOffsetMills = totalMills - nextShowWidth;
            var startMills = Math.Max(0, Math.Min(_currentOffsetMills, maxOffsetMills));
            var endMills = startMills + nextShowWidth;

            var rangeList = sectionList
                .Where(item => item.EndTime > startMills && item.StartTime < endMills)
                .ToList();
            var curSec = _model.CurrentSection;
            var prevSec = _model.PrevSection;
            var nextSec = _model.NextSection;
            var curStartMills = startMills;
            var curEndMills = endMills;
            foreach (var item in rangeList)
            {
                // The previous section ends at the start cursor, and the next section begins at
                // the end cursor, when those cursors are set (>= 0).
                if (item.StartBeatNo == prevSec?.StartBeatNo)
                {
                    curStartMills = Math.Max(startMills, item.StartTime);
                    curEndMills = _currentStartCursorMills >= 0 ? _currentStartCursorMills : item.EndTime;
                }
                else if (item.StartBeatNo == nextSec?.StartBeatNo)
                {
                    curStartMills = _currentEndCursorMills >= 0 ? _currentEndCursorMills : item.StartTime;
                    curEndMills = Math.Min(endMills, item.EndTime);
                }
                else if (item.StartBeatNo == curSec?.StartBeatNo)
                {
                    curStartMills = _currentStartCursorMills >= 0 ? _currentStartCursorMills : item.StartTime;
                    curEndMills = _currentEndCursorMills >= 0 ? _currentEndCursorMills : item.EndTime;
                }
                else
                {
                    curStartMills = Math.Max(startMills, item.StartTime);
                    curEndMills = Math.Min(endMills, item.EndTime);
                }
                // Clamped to the visible window, so partly visible sections are cut at the canvas
                // edges.
                curStartMills = Math.Max(startMills, curStartMills);
                curEndMills = Math.Min(endMills, curEndMills);

                var partOffsetX = (curStartMills - startMills) / _currentMillsPerWidth;
                // Pixel width, reduced by 1 to leave a gap between neighbours. For example, 50
                // gives 49, 0.6 stays 0.6, and a negative width becomes 0.
                var partWidthPercent = (curEndMills - curStartMills) / _currentMillsPerWidth;
                var textBlock = new TextBlock
                {
                    Margin = new Thickness(partOffsetX, 0, 0, 0),
                    FontSize = 9,
                    Foreground = brushText,
                    Background = item.StartBeatNo == curSec?.StartBeatNo ? brushCurrent : item.SectionColor,
                    Text = item.SectionTitle,
                    Width = (partWidthPercent - 1) <= 0 ? Math.Max(partWidthPercent, 0) : partWidthPercent - 1,
                    Padding = new Thickness(2, 3, 2, 3),
                    TextAlignment = TextAlignment.Left,
                    TextWrapping = TextWrapping.Wrap,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                };
                _sectionTextBlocks.Add(textBlock);
                _sectionCanvas.Children.Add(textBlock);

            }
        }

        /// <summary>
        /// Places the playhead at (CurrentPosition × 1000 − window start) / ms per pixel. For
        /// example, 12.5 s with a 10 000 ms start at 10 ms per pixel gives x = 250. The line runs
        /// from the timeline canvas's height, or 0 without a timeline part, down to the bottom. A
        /// 12 px wide, 6 px tall triangle sits just above the line's top, and both are hidden when
        /// the playhead is outside the view.
        /// </summary>
        private void DrawProgress()
        {
            if (_progressCanvas == null || _progressCanvas.RenderSize.Width < 1 || _progressCanvas.RenderSize.Height < 1)
            {
                return;
            }

            if (_model != null && _model.TotalTime > 0)
            {
                var width = _progressCanvas.RenderSize.Width;
                var height = _progressCanvas.RenderSize.Height;
                var timelineHeight = _timelineCanvas?.RenderSize.Height ?? 0;

                var totalMills = _model.TotalTime * 1000;
                var nextShowWidth = Math.Min(width * _currentMillsPerWidth, totalMills);
                var maxOffsetMills = totalMills - nextShowWidth;
                var startMills = Math.Max(0, Math.Min(_currentOffsetMills, maxOffsetMills));
                var progressX = (_model.CurrentPosition * 1000 - startMills) / _currentMillsPerWidth;
                if (progressX < 0 || progressX > width)
                {
                    _progressLine.X1 = 0;
                    _progressLine.Y1 = 0;
                    _progressLine.X2 = 0;
                    _progressLine.Y2 = 0;
                    _progressCursor.Data = null;
                    return;
                }

                _progressLine.X1 = progressX;
                _progressLine.Y1 = timelineHeight;
                _progressLine.X2 = progressX;
                _progressLine.Y2 = height;
                var segment = new PolyLineSegment();
                var point1 = new Point(progressX - 6, timelineHeight - 6);
                var point2 = new Point(progressX + 6, timelineHeight - 6);
                var point3 = new Point(progressX, timelineHeight);
                segment.Points.Add(point1);
                segment.Points.Add(point2);
                segment.Points.Add(point3);
                segment.Points.Add(point1);
                var figure = new PathFigure();
                figure.Segments.Add(segment);
                var geometry = new PathGeometry();
                geometry.Figures.Add(figure);
                _progressCursor.Data = geometry;
                return;
            }
            _progressLine.X1 = 0;
            _progressLine.Y1 = 0;
            _progressLine.X2 = 0;
            _progressLine.Y2 = 0;
            _progressCursor.Data = null;
        }

        /// <summary>
        /// Draws the selection from the two cursors. Lines span from the top of the section band to
        /// 4 px above the bottom, and the rectangle covers the band between them. A cursor outside
        /// the view is pinned to the nearer edge with zero height, so its line disappears but the
        /// rectangle still reaches that edge.
        /// </summary>
        private void DrawChooseRegion()
        {
            if (_chooseRegionCanvas == null || _chooseRegionCanvas.RenderSize.Width < 1 || _chooseRegionCanvas.RenderSize.Height < 1)
            {
                return;
            }

            // The pattern fails when the model or section list is null or no section has any
            // beats, and then everything collapses.
            if (_model?.SectionList?.SelectMany(item => item.MusicBeatList).ToList() is { Count: > 0 })
            {
                var sectionHeight = _sectionCanvas?.RenderSize.Height ?? 0;
                var width = _chooseRegionCanvas.RenderSize.Width;
                var height = _chooseRegionCanvas.RenderSize.Height;

                var totalMills = _model.TotalTime * 1000;
                var nextShowWidth = Math.Min(width * _currentMillsPerWidth, totalMills);
                var maxOffsetMills = totalMills - nextShowWidth;
                var startMills = Math.Max(0, Math.Min(_currentOffsetMills, maxOffsetMills));
                var endMills = startMills + nextShowWidth;

                var currentStart = _currentStartCursorMills;
                var x1 = 0.0;
                var y = 0.0;
                var y2 = 0.0;
                // With no selection both cursors are -1, so x1 and x2 both become 0 and the
                // rectangle has zero width.
                if (currentStart >= startMills && currentStart <= endMills)
                {
                    x1 = (currentStart - startMills) / _currentMillsPerWidth;
                    y = height - sectionHeight;
                    y2 = height - 4;
                }
                else if (currentStart < startMills) { x1 = 0; }
                else { x1 = width; }

                // point1
                _startLine.X1 = x1;
                _startLine.Y1 = y;
                _startLine.X2 = x1;
                _startLine.Y2 = y2;

                var currentEnd = _currentEndCursorMills;
                var x2 = 0.0;
                var y3 = 0.0;
                var y4 = 0.0;
                // Ceiling lets an end cursor a fraction of a millisecond past the window's right
                // edge still count as visible instead of being pinned.
                if (currentEnd >= startMills && currentEnd <= Math.Ceiling(endMills))
                {
                    x2 = (currentEnd - startMills) / _currentMillsPerWidth;
                    y3 = height - sectionHeight;
                    y4 = height - 4;
                }
                else if (currentEnd > endMills) { x2 = width; }
                else { x2 = 0; }

                // point2
                _endLine.X1 = x2;
                _endLine.Y1 = y3;
                _endLine.X2 = x2;
                _endLine.Y2 = y4;

                var showWidth = x2 - x1;
                // The width is clamped to 0–canvas width, so a reversed pair of cursors never
                // produces a negative size.
                _chooseRect.Width = Math.Max(0, Math.Min(showWidth, width));
                _chooseRect.Height = sectionHeight - 4;
                _chooseRect.Margin = new Thickness(x1, height - sectionHeight, 0, 0);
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

        #endregion

        #region UI Events

        private void UpdateWithMouse()
        {
            DrawAll();
        }

        #endregion

        #region Model Events

        /// <summary>
        /// Routes model notifications to the narrowest redraw; other property names are ignored.
        /// These handlers touch WPF elements directly, so the model has to raise them on the UI
        /// thread.
        /// </summary>
        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(WaveViewModel.TotalTime):
                    UpdateTimeline();
                    break;
                case nameof(WaveViewModel.CurrentPosition):
                    UpdatePosition();
                    break;
                case nameof(WaveViewModel.WaveData):
                    UpdateWaveData();
                    break;
                case nameof(WaveViewModel.SectionList):
                    UpdateSectionList();
                    break;
                case nameof(WaveViewModel.CurrentSection):
                    UpdateCurrentSection();
                    break;
            }
        }

        /// <summary>
        /// Only the ruler is redrawn when the track length changes; the other layers follow on the
        /// next full redraw.
        /// </summary>
        private void UpdateTimeline()
        {
            DrawTimeline();
        }

        /// <summary>
        /// New wave data resets the view to show the whole track from 0 and clears the selection.
        /// For example, 60 s on 800 px gives 75 ms per pixel; without a canvas wider than 1 px, the
        /// zoom falls back to 10 ms per pixel.
        /// </summary>
        private void UpdateWaveData()
        {
            var currentMillsPerWidth = _waveCanvas?.RenderSize.Width > 1 ? _model.TotalTime * 1000 / _waveCanvas?.RenderSize.Width : 10;
            _currentOffsetMills = 0;
            _currentMillsPerWidth = currentMillsPerWidth ?? 10;
            _currentStartCursorMills = -1;
            _currentEndCursorMills = -1;
            DrawAll();
        }

        private void UpdatePosition()
        {
            DrawProgress();
        }

        /// <summary>
        /// A new section list resets the zoom only when no wave data is loaded, so an already
        /// loaded waveform keeps its zoom and scroll position. The selection is always cleared.
        /// </summary>
        private void UpdateSectionList()
        {
            if (_model?.WaveData == null)
            {
                var currentMillsPerWidth = _waveCanvas?.RenderSize.Width > 1 ? _model.TotalTime * 1000 / _waveCanvas?.RenderSize.Width : 10;
                _currentOffsetMills = 0;
                _currentMillsPerWidth = currentMillsPerWidth ?? 10;
            }

            _currentStartCursorMills = -1;
            _currentEndCursorMills = -1;
            DrawAll();
        }

        /// <summary>
        /// Selects the new current section's time range. If the section lies entirely outside the
        /// view, the window first scrolls so that its start is at the left edge, limited by the
        /// track end. For example, with the view at 0–8000 ms, a section at 20 000–26 000 ms moves
        /// the offset to 20 000 if the track is long enough.
        /// </summary>
        private void UpdateCurrentSection()
        {
            if (_waveCanvas == null || _waveCanvas.RenderSize.Width < 1 || _waveCanvas.RenderSize.Height < 1)
            {
                return;
            }

            var curSec = _model?.CurrentSection;
            if (curSec != null)
            {
                var width = _waveCanvas.RenderSize.Width;
                var startMills = curSec.StartTime;
                var endMills = curSec.EndTime;
                var totalMills = _model.TotalTime * 1000;
                var nextShowWidth = Math.Min(width * _currentMillsPerWidth, totalMills);

                // This overlap test uses the stored offset directly, and a section that touches
                // the window only at one edge also counts as outside it.
                if (startMills >= _currentOffsetMills + nextShowWidth || endMills <= _currentOffsetMills)
                {
                    var maxOffsetMills = totalMills - nextShowWidth;
                    _currentOffsetMills = Math.Max(0, Math.Min(startMills, maxOffsetMills));
                }

                _currentStartCursorMills = startMills;
                _currentEndCursorMills = endMills;
            }
            else
            {
                _currentStartCursorMills = -1;
                _currentEndCursorMills = -1;
            }

            DrawAll();
        }
        #endregion
    }
}
