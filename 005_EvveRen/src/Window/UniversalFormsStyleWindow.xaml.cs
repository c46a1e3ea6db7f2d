/*
 * Replaces a host window's native frame with a drawn title bar, minimise, maximise and close
 * labels, and a resize border. On Loaded it finds the parent Window and strips its style and
 * background. From then on, title-bar presses, resizes and the system labels act on that window;
 * before that the parent is null and those handlers leave any window alone. Dependency properties
 * reach the markup elements through static change callbacks. Resizing runs as a small state
 * machine: the pointer position picks a handle, a left press captures the mouse, each move applies
 * the delta since the last move, and release resets it. Title-bar presses use two one-shot timers
 * to tell a double click from a drag.
 */
#nullable disable

using System;
using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EvveRen.Window
{
    /// <summary>
    /// Interaction logic for UniversalFormsStyleWindow.xaml
    /// </summary>
    public partial class UniversalFormsStyleWindow : UserControl
    {
        /// <summary>
        /// Which edge or corner of the resize border the pointer is over. ResizeBorder_MouseEnter
        /// picks it from the pointer position, and ResizeBorder_MouseMove switches on it to decide
        /// which window bounds change.
        /// </summary>
        private enum RESIZE_HANDLE
        {
            /// <summary>
            /// No handle: the pointer is in the border's inner area, and a left press there starts
            /// no resize.
            /// </summary>
            NONE,
            LEFT,
            TOP_LEFT,
            TOP,
            TOP_RIGHT,
            RIGHT,
            BOTTOM_RIGHT,
            BOTTOM,
            BOTTOM_LEFT
        }

        #region Properties

        /// <summary>
        /// Get/set CanCloseApplication
        /// </summary>
        [Category("Options")]
        public bool CanCloseApplication
        {
            get { return (bool)GetValue(CanCloseApplicationProperty); }
            set { SetValue(CanCloseApplicationProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so a click on the close label shuts down the whole application unless
        /// this is set false, in which case only the parent window is closed.
        /// </summary>
        public static readonly DependencyProperty CanCloseApplicationProperty =
                            DependencyProperty.Register("CanCloseApplication"
                                                        , typeof(bool)
                                                        , typeof(UniversalFormsStyleWindow)
                                                        , new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Get/set the brush used when isCloseDisabled is true and the close label is hovered.
        /// (set it to the same as your main colour scheme if you don't want it to be noticed)
        /// </summary>
        [Category("Brush")]
        public Brush CloseDisableHover
        {
            get { return (Brush)GetValue(CloseDisableHoverProperty); }
            set { SetValue(CloseDisableHoverProperty, value); }
        }

        /// <summary>
        /// Read only when the pointer enters the close label while DisableClose is true, so a new
        /// value shows on the next hover, not at once.
        /// </summary>
        public static readonly DependencyProperty CloseDisableHoverProperty =
                        DependencyProperty.Register("CloseDisableHover"
                                                        , typeof(Brush)
                                                        , typeof(UniversalFormsStyleWindow)
                                                        , new FrameworkPropertyMetadata(Brushes.DimGray));

        /// <summary>
        /// Get/set the brush used when the close label is hovered.
        /// </summary>
        [Category("Brush")]
        public Brush SystemCloseHover
        {
            get { return (Brush)GetValue(SystemCloseHoverProperty); }
            set { SetValue(SystemCloseHoverProperty, value); }
        }

        /// <summary>
        /// Read each time the pointer enters the close label while closing is allowed, so a changed
        /// brush appears on the next hover.
        /// </summary>
        public static readonly DependencyProperty SystemCloseHoverProperty =
                                    DependencyProperty.Register("SystemCloseHover"
                                                                , typeof(Brush)
                                                                , typeof(UniversalFormsStyleWindow)
                                                                , new FrameworkPropertyMetadata(Brushes.Red
                                                                        , FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Raised after the maximise label is pressed, including when no parent window was found to
        /// toggle.
        /// </summary>
        public event Action Maximise;
        /// <summary>
        /// Get/set ShowMaximise
        /// </summary>
        [Category("Options")]
        public bool ShowMaximise
        {
            get { return (bool)GetValue(ShowMaximiseProperty); }
            set { SetValue(ShowMaximiseProperty, value); }
        }

        /// <summary>
        /// The callback runs only on a change, so the default true leaves the maximise panel as the
        /// markup declares it. Setting false collapses the panel so it gives up its space in the
        /// title bar.
        /// </summary>
        public static readonly DependencyProperty ShowMaximiseProperty =
                                    DependencyProperty.Register("ShowMaximise"
                                                                , typeof(bool)
                                                                , typeof(UniversalFormsStyleWindow)
                                                                , new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits
                                                                        , new PropertyChangedCallback(ShowMaximisePropertyChangedCallback)));

        /// <summary>
        /// Raised after the minimise label is pressed, whether or not a parent window was found to
        /// minimise.
        /// </summary>
        public event Action Minimise;
        /// <summary>
        /// Get/set ShowMinimise
        /// </summary>
        [Category("Options")]
        public bool ShowMinimise
        {
            get { return (bool)GetValue(ShowMinimiseProperty); }
            set { SetValue(ShowMinimiseProperty, value); }
        }

        /// <summary>
        /// As with ShowMaximise, only a change reaches the callback, which shows or collapses the
        /// minimise panel.
        /// </summary>
        public static readonly DependencyProperty ShowMinimiseProperty =
                                    DependencyProperty.Register("ShowMinimise"
                                                                , typeof(bool)
                                                                , typeof(UniversalFormsStyleWindow)
                                                                , new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits
                                                                        , new PropertyChangedCallback(ShowMinimisePropertyChangedCallback)));

        /// <summary>
        /// Get/set DisableClose
        /// </summary>
        [Category("Options")]
        public bool DisableClose
        {
            get { return (bool)GetValue(DisableCloseProperty); }
            set { SetValue(DisableCloseProperty, value); }
        }

        /// <summary>
        /// True does not hide the close label. The callback dims it to 20% opacity, hovering uses
        /// CloseDisableHover, and CloseLabel_MouseDown returns without closing anything.
        /// </summary>
        public static readonly DependencyProperty DisableCloseProperty =
                    DependencyProperty.Register("DisableClose"
                                                , typeof(bool)
                                                , typeof(UniversalFormsStyleWindow)
                                                , new FrameworkPropertyMetadata(false
                                                        , FrameworkPropertyMetadataOptions.AffectsRender
                                                        , new PropertyChangedCallback(DisableClosePropertyChangedCallback)));

        /// <summary>
        /// Get/set the brush of the system icons background which is the wrapping panel
        /// that contains the system icons such as close and maximize.
        /// </summary>
        [Category("Brush")]
        public Brush SystemIconsBackground
        {
            get { return (Brush)GetValue(SystemIconsBackgroundProperty); }
            set { SetValue(SystemIconsBackgroundProperty, value); }
        }

        public static readonly DependencyProperty SystemIconsBackgroundProperty =
                                    DependencyProperty.Register("SystemIconsBackground"
                                                                , typeof(Brush)
                                                                , typeof(UniversalFormsStyleWindow)
                                                                , new FrameworkPropertyMetadata(Brushes.LightBlue));

        /// <summary>
        /// Sets or gets SystemIconsForeground
        /// </summary>
        [Category("Brush")]
        public Brush SystemIconsForeground
        {
            get { return (Brush)GetValue(SystemIconsForegroundProperty); }
            set { SetValue(SystemIconsForegroundProperty, value); }
        }

        public static readonly DependencyProperty SystemIconsForegroundProperty =
                   DependencyProperty.Register("SystemIconsForeground"
                                               , typeof(Brush)
                                               , typeof(UniversalFormsStyleWindow)
                                               , new FrameworkPropertyMetadata(Brushes.White));

        /// <summary>
        /// Get/Set the brush of the title bar background
        /// </summary>
        [Category("Brush")]
        public Brush TitleBarBackground
        {
            get { return (Brush)GetValue(TitleBarBackgroundProperty); }
            set { SetValue(TitleBarBackgroundProperty, value); }
        }

        public static readonly DependencyProperty TitleBarBackgroundProperty =
                                    DependencyProperty.Register("TitleBarBackground"
                                                                , typeof(Brush)
                                                                , typeof(UniversalFormsStyleWindow)
                                                                , new FrameworkPropertyMetadata(Brushes.LightBlue));

        /// <summary>
        /// Get/set the title bar content
        /// </summary>
        [Category("Common")]
        public object TitleBarContent
        {
            get { return (object)GetValue(TitleBarContentProperty); }
            set { SetValue(TitleBarContentProperty, value); }
        }

        public static readonly DependencyProperty TitleBarContentProperty =
                DependencyProperty.Register("TitleBarContent"
                                            , typeof(object)
                                            , typeof(UniversalFormsStyleWindow)
                                            , new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Get/set the brush of the resize border
        /// </summary>
        [Category("Brush")]
        public Brush ResizeBorder
        {
            get { return (Brush)GetValue(ResizeBorderProperty); }
            set { SetValue(ResizeBorderProperty, value); }
        }

        /// <summary>
        /// The change callback copies a new brush onto the border element. The default LawnGreen
        /// never triggers it, which is why UserControl_Loaded also assigns the brush once.
        /// </summary>
        public static readonly DependencyProperty ResizeBorderProperty =
                                    DependencyProperty.Register("ResizeBorder"
                                                                , typeof(Brush)
                                                                , typeof(UniversalFormsStyleWindow)
                                                                , new FrameworkPropertyMetadata(Brushes.LawnGreen
                                                                        , FrameworkPropertyMetadataOptions.Inherits
                                                                        , new PropertyChangedCallback(ResizeBorderPropertyChangedCallback)));


        /// <summary>
        /// Get/set IconImageSource
        /// </summary>
        [Category("Appearance")]
        public ImageSource IconImageSource
        {
            get { return (ImageSource)GetValue(IconImageSourceProperty); }
            set { SetValue(IconImageSourceProperty, value); }
        }

        public static readonly DependencyProperty IconImageSourceProperty =
                DependencyProperty.Register("IconImageSource"
                                            , typeof(ImageSource)
                                            , typeof(UniversalFormsStyleWindow)
                                            , new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Get/set IsToolBarVisible
        /// </summary>
        [Category("Appearance")]
        public bool IsToolBarVisible
        {
            get { return (bool)GetValue(IsToolBarVisibleProperty); }
            set { SetValue(IsToolBarVisibleProperty, value); }
        }

        /// <summary>
        /// When false, the callback collapses the ToolBar element, so it gives up its layout space
        /// rather than only turning invisible.
        /// </summary>
        public static readonly DependencyProperty IsToolBarVisibleProperty =
                DependencyProperty.Register("IsToolBarVisible"
                                            , typeof(bool)
                                            , typeof(UniversalFormsStyleWindow)
                                            , new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsArrange
                                                                , new PropertyChangedCallback(IsToolBarVisiblePropertyChangedCallback)));

        /// <summary>
        /// Get/set Content
        /// </summary>
        [Category("Common")]
        public object Content
        {
            get { return (object)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        /// <summary>
        /// Assigning through this property leaves the control's own visual tree in place, because
        /// the callback forwards each new value to the inner ContentControl element.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
                DependencyProperty.Register("Content"
                                            , typeof(object)
                                            , typeof(UniversalFormsStyleWindow)
                                            , new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange
                                                            , new PropertyChangedCallback(ContentPropertyChangedCallback)));

        /// <summary>
        /// Get/set ToolBar Content
        /// </summary>
        [Category("Common")]
        public object ToolBarContent
        {
            get { return (object)GetValue(ToolBarContentProperty); }
            set { SetValue(ToolBarContentProperty, value); }
        }

        public static readonly DependencyProperty ToolBarContentProperty =
                DependencyProperty.Register("ToolBarContent"
                                            , typeof(object)
                                            , typeof(UniversalFormsStyleWindow)
                                            , new FrameworkPropertyMetadata(null));

        /// <summary>
        /// windowPosition is the window's Left and Top. mousePosition is the pointer on screen,
        /// converted from device pixels by FixPosition.
        /// </summary>
        public delegate void PositionChangedEvent(Point windowPosition, Point mousePosition);

        /// <summary>
        /// This event is triggered whenever the position of the parent window has changed once the control is loaded.
        /// It passes the window position and the mouse position on screen.
        /// </summary>
        public event PositionChangedEvent PositionChanged;

        /// <summary>
        /// You can trigger this method when the window is loaded and the mouse and or window has moved
        /// </summary>
        /// <param name="windowPosition"></param>
        /// <param name="mousePosition"></param>
        protected virtual void OnPositionChanged(Point windowPosition, Point mousePosition)
        {
            // The null-conditional call skips raising the event when nobody has subscribed.
            PositionChanged?.Invoke(windowPosition, mousePosition);
        }

        #endregion

        /// <summary>
        /// The current resize handle. It stays NONE until the pointer is in an edge strip, and is
        /// reset to NONE on leave or on release.
        /// </summary>
        RESIZE_HANDLE ResizeHandle = RESIZE_HANDLE.NONE;

        /// <summary>
        /// True only from a left press on a handle until release or reset; moves change the
        /// window's bounds only while it is set.
        /// </summary>
        private bool AllowResize = false;
        /// <summary>
        /// Re-entrancy flag for ResizeBorder_MouseMove, cleared in that method's finally block.
        /// </summary>
        private bool InMouseMove = false;
        /// <summary>
        /// Last pointer position in screen coordinates. Each resize move measures its delta from
        /// this value and then replaces it, so every move applies only the movement since the
        /// previous one.
        /// </summary>
        private Point CurrentPosition;
        /// <summary>
        /// Non-null while a title-bar press is waiting 50 ms to turn into a window drag.
        /// </summary>
        private Timer MouseDragTimer;
        /// <summary>
        /// Non-null for 300 ms after a first left press on the title bar; a second press while it
        /// exists counts as a double click.
        /// </summary>
        private Timer DoubleClickTimer;
        /// <summary>
        /// Set in UserControl_Loaded and null when the control is not hosted in a Window, which is
        /// why each window action checks it first.
        /// </summary>
        private System.Windows.Window ParentWindow;
        /// <summary>
        /// Cached by FixPosition on first use, so the lookup is not repeated on every mouse move.
        /// </summary>
        private PresentationSource PresentationSource = null;
        /// <summary>
        /// One field serves both the maximise and the minimise panel: each mouse enter saves that
        /// panel's background, and the matching leave puts it back.
        /// </summary>
        private Brush SaveBrush;

        public UniversalFormsStyleWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The pattern check returns early for any other owner type or a non-bool value, so the
        /// cast below cannot fail.
        /// </summary>
        private static void ShowMinimisePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!((d is UniversalFormsStyleWindow) && (e.NewValue is bool show)))
                return;

            UniversalFormsStyleWindow ii = (UniversalFormsStyleWindow)d;

            ii.MinimisePanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        private static void ShowMaximisePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!((d is UniversalFormsStyleWindow) && (e.NewValue is bool show)))
                return;

            UniversalFormsStyleWindow ii = (UniversalFormsStyleWindow)d;

            ii.MaximisePanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        private static void DisableClosePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!((d is UniversalFormsStyleWindow) && (e.NewValue is bool disableClose)))
                return;

            UniversalFormsStyleWindow ii = (UniversalFormsStyleWindow)d;

            // At 0.2 the label looks disabled but still receives hover and click events, which its
            // handlers then treat as disabled.
            ii.CloseLabel.Opacity = disableClose ? 0.2d : 1d;
        }

        /// <summary>
        /// Only a non-null Brush reaches the border; setting null fails the pattern check and
        /// leaves the old brush in place.
        /// </summary>
        private static void ResizeBorderPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!((d is UniversalFormsStyleWindow) &&
                   (e.NewValue is Brush brush)))
                return;

            UniversalFormsStyleWindow ii = (UniversalFormsStyleWindow)d;

            ii.UiResizeBorder.BorderBrush = brush;
        }

        private static void IsToolBarVisiblePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!((d is UniversalFormsStyleWindow) && (e.NewValue is bool show)))
                return;

            UniversalFormsStyleWindow ii = (UniversalFormsStyleWindow)d;

            ii.ToolBar.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Unlike the other callbacks there is no value check here, so setting null clears the
        /// inner ContentControl.
        /// </summary>
        private static void ContentPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UniversalFormsStyleWindow))
                return;

            UniversalFormsStyleWindow ii = (UniversalFormsStyleWindow)d;

            ii.ContentControl.Content = e.NewValue;
        }

        private void CloseLabel_MouseEnter(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            // The hover colour is chosen on each entry from DisableClose, so toggling DisableClose
            // while the pointer is over the label only shows on the next entry.
            CloseLabel.Background = DisableClose ? CloseDisableHover : SystemCloseHover;
        }

        private void CloseLabel_MouseLeave(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            CloseLabel.Background = Brushes.Transparent;
        }

        /// <summary>
        /// Saves the panel's current background before swapping in a new 40%-opacity white brush,
        /// through which whatever lies behind the panel shows lightened.
        /// </summary>
        private void MaximisePanel_MouseEnter(object sender, MouseEventArgs e)
        {
            SaveBrush = MaximisePanel.Background;

            MaximisePanel.Background = new SolidColorBrush(Colors.White) { Opacity = 0.4 };
        }

        private void MaximisePanel_MouseLeave(object sender, MouseEventArgs e)
        {
            MaximisePanel.Background = SaveBrush;
        }

        private void MinimisePanel_MouseEnter(object sender, MouseEventArgs e)
        {
            SaveBrush = MinimisePanel.Background;

            MinimisePanel.Background = new SolidColorBrush(Colors.White) { Opacity = 0.4 };
        }

        private void MinimisePanel_MouseLeave(object sender, MouseEventArgs e)
        {
            MinimisePanel.Background = SaveBrush;
        }

        /// <summary>
        /// Minimises on press rather than on release, then raises Minimise.
        /// </summary>
        private void MinimiseLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ParentWindow != null)
                ParentWindow.WindowState = WindowState.Minimized;

            Minimise?.Invoke();
        }

        /// <summary>
        /// Runs once the control is in a visual tree, the earliest point at which its owning Window
        /// can be looked up; GetWindow returns null when there is none.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The change callback never fires for the default brush, so the border gets its brush
            // here.
            UiResizeBorder.BorderBrush = ResizeBorder;

            ParentWindow = System.Windows.Window.GetWindow(this);

            if (ParentWindow != null)
            {
                // Removing the native frame leaves this control's title bar and border as the only
                // chrome, and the transparent background lets the control's own shape show.
                // CanResizeWithGrip keeps window resizing enabled.
                ParentWindow.WindowStyle = WindowStyle.None;
                ParentWindow.ResizeMode = ResizeMode.CanResizeWithGrip;
                ParentWindow.Background = Brushes.Transparent;

                // On each move of the window, the pointer position relative to the window is
                // mapped to screen pixels, converted to device-independent units, and passed with
                // the window's Left and Top to PositionChanged subscribers.
                ParentWindow.LocationChanged += (_, _) =>
                {
                    Point win = Mouse.GetPosition(ParentWindow);
                    Point sceen = FixPosition(ParentWindow.PointToScreen(win));
                    OnPositionChanged(new Point(ParentWindow.Left, ParentWindow.Top), sceen);
                };
            }
        }

        /// <summary>
        /// DisableClose blocks both ways of closing. Otherwise CanCloseApplication chooses between
        /// ending the application and closing only the parent window.
        /// </summary>
        private void CloseLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DisableClose)
                return;

            if (CanCloseApplication)
                Application.Current.Shutdown();
            else
                ParentWindow?.Close();
        }

        private void MaximiseLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles between Maximized and any other state. From Minimized the window goes
            // straight to Maximized, unlike the title-bar double click, which goes to Normal.
            if (ParentWindow != null)
                ParentWindow.WindowState = ParentWindow.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

            Maximise?.Invoke();
        }

        /// <summary>
        /// Picks the handle from where the pointer sits on the border. X below 5 is the left column
        /// and X above ActualWidth - 10 is the right column; Y below 5 and above ActualHeight - 10
        /// give the top and bottom rows. Example: on a 400 by 300 border, the point (397, 2) has
        /// 397 &gt; 390 and 2 &lt; 5, so it becomes TOP_RIGHT with a NE-SW cursor. MouseMove also
        /// calls this whenever no resize is under way, so the cursor follows the pointer along the
        /// border.
        /// </summary>
        private void ResizeBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            // This position skips FixPosition, but ResizeBorder_MouseLeftButtonDown overwrites it
            // before any resize reads it.
            CurrentPosition = PointToScreen(e.GetPosition(this));
            Point p = e.GetPosition(UiResizeBorder);

            double left = p.X;
            double top = p.Y;
            double bottom = UiResizeBorder.ActualHeight - 10;
            double right = UiResizeBorder.ActualWidth - 10;

            if (left < 5)
            {
                if (top < 5)
                {
                    UiResizeBorder.Cursor = Cursors.SizeNWSE;
                    ResizeHandle = RESIZE_HANDLE.TOP_LEFT;
                }
                else if (top > bottom)
                {
                    UiResizeBorder.Cursor = Cursors.SizeNESW;
                    ResizeHandle = RESIZE_HANDLE.BOTTOM_LEFT;
                }
                else
                {
                    UiResizeBorder.Cursor = Cursors.SizeWE;
                    ResizeHandle = RESIZE_HANDLE.LEFT;
                }
            }
            else if (left > right)
            {
                if (top < 5)
                {
                    UiResizeBorder.Cursor = Cursors.SizeNESW;
                    ResizeHandle = RESIZE_HANDLE.TOP_RIGHT;
                }
                else if (top > bottom)
                {
                    UiResizeBorder.Cursor = Cursors.SizeNWSE;
                    ResizeHandle = RESIZE_HANDLE.BOTTOM_RIGHT;
                }
                else
                {
                    UiResizeBorder.Cursor = Cursors.SizeWE;
                    ResizeHandle = RESIZE_HANDLE.RIGHT;
                }
            }
            else
            {
                if (top < 5)
                {
                    UiResizeBorder.Cursor = Cursors.SizeNS;
                    ResizeHandle = RESIZE_HANDLE.TOP;
                }
                else if (top > bottom)
                {
                    UiResizeBorder.Cursor = Cursors.SizeNS;
                    ResizeHandle = RESIZE_HANDLE.BOTTOM;
                }
                else
                {
                    // In the inner area, the state is reset only when a handle was set, so
                    // repeated moves there do nothing. The reset also clears AllowResize and
                    // releases any mouse capture.
                    if (ResizeHandle != RESIZE_HANDLE.NONE)
                    {
                        UiResizeBorder.Cursor = Cursors.Arrow;
                        ResizeHandle = RESIZE_HANDLE.NONE;

                        Mouse.Capture(null);
                        AllowResize = false;
                    }
                }
            }
        }

        /// <summary>
        /// Skipped while a resize is in progress, so the pointer slipping off the thin border
        /// mid-drag does not stop it. Otherwise the handle and cursor are reset. The mouse-up
        /// handler also calls this with null args, which is harmless because e is never read.
        /// </summary>
        private void ResizeBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            if ((!AllowResize) && (ResizeHandle != RESIZE_HANDLE.NONE))
            {
                UiResizeBorder.Cursor = Cursors.Arrow;
                ResizeHandle = RESIZE_HANDLE.NONE;

                Mouse.Capture(null);
                AllowResize = false;
            }
        }

        /// <summary>
        /// Converts a point from device pixels to device-independent units. At 150% display
        /// scaling, for example, the screen point (300, 150) becomes (200, 100). Before the control
        /// has a presentation source, the point is returned unchanged.
        /// </summary>
        Point FixPosition(Point p)
        {
            if (PresentationSource == null)
                PresentationSource = PresentationSource.FromVisual(this);

            if (PresentationSource?.CompositionTarget != null)
                p = PresentationSource.CompositionTarget.TransformFromDevice.Transform(p);

            return p;
        }

        /// <summary>
        /// Applies one step of a resize: the window bounds change by the pointer's movement since
        /// the last call, and that position then becomes the new baseline.
        /// </summary>
        private void ResizeBorder_MouseMove(object sender, MouseEventArgs e)
        {
            // A MouseMove that arrives while another is still being handled returns at once.
            if (InMouseMove)
                return;

            InMouseMove = true;
            try
            {
                // When no resize is active, the move only refreshes the handle and cursor through
                // ResizeBorder_MouseEnter.
                if (AllowResize && (ResizeHandle != RESIZE_HANDLE.NONE))
                {
                    if (sender is Border border && Equals(border, UiResizeBorder))
                    {
                        // The previous position is kept so the delta can be computed after
                        // CurrentPosition is replaced.
                        Point p = CurrentPosition;

                        CurrentPosition = FixPosition(PointToScreen(e.GetPosition(ParentWindow)));

                        switch (ResizeHandle)
                        {
                            case RESIZE_HANDLE.LEFT:
                            case RESIZE_HANDLE.TOP_LEFT:
                                // Any exception from setting the window bounds, such as a negative
                                // width, is swallowed. That step is dropped, and resizing goes on
                                // with the next move.
                                try
                                {
                                    // Left edge: the window's left side jumps to the pointer, and
                                    // the width shrinks by as much as the pointer moved right.
                                    // Example: the pointer goes from x 100 to 90, so diffX is -10,
                                    // Left becomes 90 and Width grows by 10, keeping the right
                                    // side in place.
                                    double diffX = CurrentPosition.X - p.X;

                                    if (ParentWindow != null)
                                    {
                                        ParentWindow.Left = CurrentPosition.X;
                                        ParentWindow.Width -= diffX;
                                    }

                                    // TOP_LEFT then runs the TOP case for its vertical part. That
                                    // case has its own try, so a failure there does not undo the
                                    // horizontal change.
                                    if (ResizeHandle == RESIZE_HANDLE.TOP_LEFT)
                                        goto case RESIZE_HANDLE.TOP;
                                }
                                catch { }
                                break;

                            case RESIZE_HANDLE.TOP:
                                try
                                {
                                    // The top edge mirrors the left: Top follows the pointer, and
                                    // Height shrinks by the downward movement.
                                    double diffY = CurrentPosition.Y - p.Y;

                                    if (ParentWindow != null)
                                    {
                                        ParentWindow.Top = CurrentPosition.Y;
                                        ParentWindow.Height -= diffY;
                                    }
                                }
                                catch { }
                                break;

                            // Right edge: only Width changes, by the horizontal delta, because the
                            // left side stays put.
                            case RESIZE_HANDLE.TOP_RIGHT:
                            case RESIZE_HANDLE.RIGHT:
                                try
                                {
                                    if (ParentWindow != null)
                                    {
                                        // diffX can be negative
                                        double diffX = CurrentPosition.X - p.X;
                                        ParentWindow.Width += diffX;
                                    }

                                    // TOP_RIGHT adds the TOP step. BOTTOM_RIGHT also jumps into
                                    // this case, but it fails this test and breaks after the width
                                    // change.
                                    if (ResizeHandle == RESIZE_HANDLE.TOP_RIGHT)
                                        goto case RESIZE_HANDLE.TOP;
                                }
                                catch { }
                                break;

                            // Bottom edges add the vertical delta to Height, then the corners jump
                            // to the matching horizontal case. Example: BOTTOM_RIGHT with a move
                            // of (+5, +8) grows Height by 8 here, then Width by 5 in the TOP_RIGHT
                            // case.
                            case RESIZE_HANDLE.BOTTOM_RIGHT:
                            case RESIZE_HANDLE.BOTTOM:
                            case RESIZE_HANDLE.BOTTOM_LEFT:
                                try
                                {
                                    if (ParentWindow != null)
                                    {
                                        double diffY = CurrentPosition.Y - p.Y;
                                        ParentWindow.Height += diffY;
                                    }

                                    if (ResizeHandle == RESIZE_HANDLE.BOTTOM_RIGHT)
                                        goto case RESIZE_HANDLE.TOP_RIGHT;

                                    // BOTTOM_LEFT reuses the LEFT case, which moves Left to the
                                    // pointer and adjusts Width. Its TOP_LEFT test fails, so Top
                                    // is left alone.
                                    if (ResizeHandle == RESIZE_HANDLE.BOTTOM_LEFT)
                                        goto case RESIZE_HANDLE.LEFT;
                                }
                                catch { }
                                break;

                            default:
                                break;
                        }
                    }
                }
                else
                    ResizeBorder_MouseEnter(sender, e);
            }
            finally { InMouseMove = false; }
        }

        /// <summary>
        /// Starts a resize only when a handle is already chosen. The starting point is converted
        /// the same way as in MouseMove, so the first delta is measured in the same units.
        /// </summary>
        private void ResizeBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ResizeHandle != RESIZE_HANDLE.NONE)
            {
                CurrentPosition = FixPosition(PointToScreen(e.GetPosition(ParentWindow)));

                AllowResize = true;
                // Capturing the mouse keeps move events coming to the border after the pointer
                // leaves its thin edge strip.
                Mouse.Capture(UiResizeBorder);
            }
        }

        /// <summary>
        /// Ends a resize. Clearing AllowResize first lets ResizeBorder_MouseLeave pass its check
        /// and reset the handle and cursor.
        /// </summary>
        private void ResizeBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((e.LeftButton == MouseButtonState.Released) && (ResizeHandle != RESIZE_HANDLE.NONE))
            {
                AllowResize = false;
                Mouse.Capture(null);
                ResizeBorder_MouseLeave(sender, null);
            }
        }

        /// <summary>
        /// A release within 50 ms of the press stops the pending drag timer, so a quick click on
        /// the title bar does not start DragMove.
        /// </summary>
        private void TitlePanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CancelDragMove();
        }

        /// <summary>
        /// Acts on left presses only. A press with no live DoubleClickTimer starts one plus a drag
        /// timer; a press while it lives toggles the window state instead. Any exception is
        /// swallowed.
        /// </summary>
        private void TitlePanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    if (DoubleClickTimer == null)
                    {
                        // AutoReset keeps its default, so the Elapsed handler stops and disposes
                        // the timer itself to make it fire once. Elapsed runs on a thread-pool
                        // thread, because no SynchronizingObject is set.
                        DoubleClickTimer = new Timer(300);
                        DoubleClickTimer.Elapsed += (_, _) =>
                        {
                            // The field is cleared before the timer is stopped, so from here on
                            // the next press counts as a first click again.
                            Timer doubleClickTimer = DoubleClickTimer;

                            DoubleClickTimer = null;
                            doubleClickTimer.Stop();
                            doubleClickTimer.Dispose();

                        };
                        DoubleClickTimer.Start();
                    }
                    else
                    {
                        // Double click detected
                        if (ParentWindow != null)
                            ParentWindow.WindowState = ParentWindow.WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;

                        // Returning here skips creating a drag timer for the second click. The
                        // toggle goes from Normal to Maximized, and from any other state to
                        // Normal.
                        return;
                    }

                    // Mouse drag detection
                    if (MouseDragTimer == null)
                    {
                        // If the button is not released within 50 ms, the press becomes a drag.
                        MouseDragTimer = new Timer(50);
                        MouseDragTimer.Elapsed += (_, _) =>
                        {
                            // Clears the drag timer first, so this handler acts only once per
                            // press.
                            CancelDragMove();

                            try
                            {
                                // Elapsed runs off the UI thread, so DragMove is marshalled to the
                                // dispatcher. DragMove throws if the left button is no longer
                                // down, and that exception is swallowed.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    try { ParentWindow?.DragMove(); }
                                    catch { }
                                }));
                            }
                            catch { }
                        };
                        MouseDragTimer.Start();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Call this if you've used SendMouseDown
        /// </summary>
        public void CancelDragMove()
        {
            // Does nothing when no drag is pending. It is called from title-bar mouse up, from the
            // drag timer itself, and by hosts that used SendMouseDown.
            if (MouseDragTimer != null)
            {
                Timer t = MouseDragTimer;
                // The field is nulled before Stop and Dispose, so the next title-bar press creates
                // a fresh timer.
                MouseDragTimer = null;
                t.Stop();
                t.Dispose();
            }
        }

        /// <summary>
        /// Passes a mouse down from elsewhere on to the title bar, so that double-clicks
        /// maximise or restore the window and a held button drags it.
        /// </summary>
        /// <param name="e"></param>
        public void SendMouseDown(MouseEventArgs e)
        {
            // Turns a plain MouseEventArgs into a button event for TitlePanel_MouseDown, which
            // acts only on Left.
            MouseButton button;

            // Left wins when both buttons are down. With only the right button down, the event
            // carries Right and is ignored downstream; with neither down, it falls back to Left
            // and still counts as a press.
            if (e.LeftButton == MouseButtonState.Pressed)
                button = MouseButton.Left;
            else if (e.RightButton == MouseButtonState.Pressed)
                button = MouseButton.Right;
            else
                button = MouseButton.Left;

            // This control is passed as the sender, which TitlePanel_MouseDown does not read.
            TitlePanel_MouseDown(this, new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, button));
        }
    }
}
