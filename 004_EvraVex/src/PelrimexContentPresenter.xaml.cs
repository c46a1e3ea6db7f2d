/*
 * A borderless window frame for a WPF host: on Loaded it strips the host window's chrome, creates
 * the hamburger popup, and turns the Pages and AlternatePages lists into tab menus bound to
 * MainTabControl. Show and LoadProgram put a page into PageFrame and fade it in. SwapPageSets
 * exchanges the primary and alternate menus and page lists, and the Swapping flag tells the
 * property setters to keep the swapped TabMenu objects rather than build new ones. Title-bar
 * presses use two System.Timers timers to tell a double-click, which toggles maximise, from a held
 * press, which starts DragMove. The scale slider saves to settings and rescales the layout.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Timers;
using EvraVex.Utils;
using System.ComponentModel;

namespace EvraVex
{
    /// <summary>
    /// Interaction logic for PelrimexContentPresenter.xaml
    /// </summary>
    public partial class PelrimexContentPresenter : UserControl
    {         
        /// <summary>
        /// Scale factor applied to MainLayoutPanel as a layout transform; read from settings in
        /// Loaded and replaced by each slider change.
        /// </summary>
        public double Scaling { get; private set; }

        private Window MainWindow;
        private HamburgerWindow HamburgerWindow;
        /// <summary>
        /// Fixed in the constructor; when true, Loaded skips all host-window setup and the update
        /// button stays visible.
        /// </summary>
        private readonly bool DesignMode = false;

        private TabMenu PrimaryTabMenu;
        private TabMenu AlternateTabMenu;
        /// <summary>
        /// True only for the duration of SwapPageSets; because Dispatcher.Invoke is synchronous, it
        /// covers every setter call made during the swap.
        /// </summary>
        private bool Swapping = false;

        /// <summary>
        /// Started on a left press in the title bar; if it elapses before mouse-up cancels it, the
        /// window drag begins.
        /// </summary>
        private Timer MouseDragTimer = null;
        /// <summary>
        /// Non-null for 300 ms after a left press; a second press while it still exists counts as a
        /// double-click.
        /// </summary>
        private Timer DoubleClickTimer = null;
        private bool _DisableDrag = false;

        /// <summary>
        /// Assigning either value also kills any pending drag timer, so a press already in progress
        /// cannot start a drag after dragging is disabled.
        /// </summary>
        public bool DisableDrag
        {
            get
            {
                return _DisableDrag;
            }
            set
            {
                _DisableDrag = value;
                if (MouseDragTimer != null)
                {
                    MouseDragTimer.Stop();
                    MouseDragTimer.Dispose();
                    MouseDragTimer = null;
                }
                CancelDragMover();
            }
        }
        /// <summary>
        /// The one tab currently showing the hover highlight; null means none, and
        /// Border_MouseEnter only highlights when this is null.
        /// </summary>
        private TabItem UnselectedItem = null;
        /// <summary>
        /// Runs through Dispatcher.Invoke so it can be called from a non-UI thread; it blocks the
        /// caller until the page has been placed in the frame.
        /// </summary>
        public void LoadProgram(Page program)
        {
            Dispatcher.Invoke(() =>
            {
                Page prog = program;
                this.PageFrame.Content = prog;
                prog.Visibility = System.Windows.Visibility.Visible;
                Animations.FadeIn(prog);
            });
        }
        private bool Initialised = false;

        /// <summary>
        /// Same steps as LoadProgram, but the page comes from the TabbarItem and onShown is handed
        /// on to Animations.FadeIn.
        /// </summary>
        internal void Show(TabbarItem item, Action onShown)
        {
            Dispatcher.Invoke(() =>
            {
                Page page = item.Page;
                this.PageFrame.Content = page;
                page.Visibility = Visibility.Visible;
                Animations.FadeIn(page, onShown);
            });
        }

        /// <summary>
        /// Swapping is raised before the Invoke and lowered after it, so the setter calls made
        /// inside see it as true.
        /// </summary>
        public void SwapPageSets()
        {
            Swapping = true;
            Dispatcher.Invoke(() =>
            {
                // Clears the frame first so a page from the outgoing set is not left on screen.
                PageFrame.Content = null;
                TabMenu menu = PrimaryTabMenu;
                PrimaryTabMenu = AlternateTabMenu;
                AlternateTabMenu = menu;
                // Assigning Pages runs its setter; with Swapping true it skips building a TabMenu
                // but still rebinds MainTabControl to the already swapped PrimaryTabMenu.
                List<Page> pages = Pages;
                Pages = AlternatePages;
                AlternatePages = pages;
                MainTabControl.ItemsSource = PrimaryTabMenu.Menu;
                // Index 1 is the first real tab; the selection handler never highlights index 0.
                MainTabControl.SelectedIndex = 1;
                MainTabControl.UpdateLayout();

            });
            Swapping = false;
        }

        /// <summary>
        /// The field is nulled before Stop and Dispose, so a repeat call, including the one from
        /// the timer's own Elapsed handler, finds null and does nothing.
        /// </summary>
        public void CancelDragMover()
        {
            if( MouseDragTimer != null)
            {
                Timer timer = MouseDragTimer;
                MouseDragTimer = null;
                timer.Stop();
                timer.Dispose();
            }            
        }
        /// <summary>
        /// HamburgerWindow is only created in Loaded, so calls made before that are ignored.
        /// </summary>
        internal void DoHamburger()
        {
            if( Initialised)
                HamburgerWindow?.DoHamburgerClick();
        }

        /// <summary>
        /// The sender is either a Border inside a tab, whose TabItem ancestor is looked up, or the
        /// TabItem itself. Tabs whose background already equals the selected brush, and tabs whose
        /// Tag is an int, get no hover highlight.
        /// </summary>
        internal void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            if( UnselectedItem == null)
            {
                e.Handled = true;
                TabItem item = (sender is Border border) ? TreeHelper.FindParent<TabItem>(border) : (TabItem)sender;   
                if( !Object.Equals(item.Background, TabSelectedBackground))
                { 
                    if(!( item.Tag is int))           // Ignore if already selected
                    { 
                        UnselectedItem = item;
                        // The brush is cloned so that setting Opacity to 0.2 changes only this
                        // tab; the shared brush, such as a frozen default brush, would not accept
                        // the change.
                        item.Background = TabSelectedBackground.Clone();
                        item.Background.Opacity = 0.2;
                        item.Foreground = TabForeground.Clone();
                    }
                }
            }
        }

        /// <summary>
        /// Restores the hovered tab to unselected colours; the selection handler also calls it with
        /// null arguments to drop any highlight before it repaints the tabs.
        /// </summary>
        internal void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if( UnselectedItem != null)
            {
                TabItem item = UnselectedItem;
                UnselectedItem = null;
                item.Background = TitleBarBackground;
                item.Foreground = TabForeground;
                item.Opacity = 1.0;
            }
        }
        public PelrimexContentPresenter()
        {
            InitializeComponent();
            // In the designer the update button stays visible; at run time it starts collapsed.
            DesignMode = DesignerProperties.GetIsInDesignMode(this);
            if (!DesignMode)
                UpdateAvailable.Visibility = Visibility.Collapsed;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the host window and then shuts down the whole application, not only this
            // window.
            MainWindow.Close();
            Application.Current.Shutdown();
        }

        private void MaximiseButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.WindowState = ( MainWindow.WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
        }

        private void MinimiseButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.WindowState = WindowState.Minimized;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!DesignMode)
            {
                // The control must be hosted inside a Window, since the result is used without a
                // null check.
                MainWindow = TreeHelper.FindParent<Window>(this);
                MainWindow.WindowStyle = WindowStyle.None;
                MainWindow.Background = System.Windows.Media.Brushes.Transparent;
                MainWindow.ResizeMode = ResizeMode.CanResizeWithGrip;
                // With no HamburgerContent set, the popup is given an empty item list.
                HamburgerWindow = new HamburgerWindow(MainWindow, this)     // Attaches context menu to Icon in the title bar
                {
                    Visibility= Visibility.Hidden,
                    Width = HamburgerWidth,
                    Background = HamburgerBackground,
                    Foreground = HamburgerForeground,
                    ListBox = { ItemsSource = HamburgerContent?.Items ?? new List<HamburgerItem>() }
                };
            }
            // XAML assigns dependency properties through SetValue without running the CLR setters,
            // so assigning the values to themselves here runs the setter logic that builds the
            // TabMenus and binds the tab control.
            Pages = Pages;                              // Re-apply so the tab menus get built
            AlternatePages = AlternatePages;
            MainTabControl_SelectionChanged(sender, null);
            // Initialised is still false here, so moving the slider to the saved value does not
            // cause Slider_ValueChanged to save it again.
            Scaling = Properties.Settings.Default.DisplayScaling;
            DisplayScaleSlider.Value = Scaling;
            MainLayoutPanel.LayoutTransform = new System.Windows.Media.ScaleTransform(Scaling, Scaling);
            Initialised = true;
        }

        /// <summary>
        /// A first left press starts the 300 ms timer; a second press while it runs toggles
        /// maximise and returns before any drag timer is set. Example: presses at 0 ms and 200 ms
        /// toggle the window state; presses at 0 ms and 400 ms are two separate single presses,
        /// since the timer cleared itself at 300 ms.
        /// </summary>
        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if( e.ChangedButton == MouseButton.Left)
            {
                if( DoubleClickTimer == null)
                {
                    DoubleClickTimer = new Timer(300);                  // 0.3 seconds in which to detect a double-click
                    // System.Timers raises Elapsed on a thread-pool thread; the handler only
                    // clears and disposes its own timer.
                    DoubleClickTimer.Elapsed += (_, _) =>
                    {
                        Timer timer = DoubleClickTimer;
                        DoubleClickTimer = null;
                        timer.Stop();
                        timer.Dispose();
                    };
                    DoubleClickTimer.Start();
                }
                else
                {
                    MainWindow.WindowState = ( MainWindow.WindowState == WindowState.Normal) ? WindowState.Maximized : WindowState.Normal;
                    return;
                }
                // Starts at most one drag timer at a time, and none while dragging is disabled.
                if( !DisableDrag && (MouseDragTimer == null))
                { 
                    // A mouse-up within 50 ms cancels this timer, so a quick click or the first
                    // half of a double-click never begins a drag.
                    MouseDragTimer = new Timer(50);                 // 0.05 second to detect a begnuine mouse drag so double-click don't initiate a drag
                    MouseDragTimer.Elapsed += (_, _) =>
                    {
                        // Cancelled first so the drag is started only once; DragMove must run on
                        // the UI thread, hence the Invoke.
                        CancelDragMover();
                        Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                // DragMove throws when the left button is no longer held, which
                                // can happen between the timer firing and this call; the catch
                                // absorbs that.
                                MainWindow.DragMove();              // Start Mouse drag
                            }
                            catch
                            {
                                // ignore
                            }
                        });
                    };
                    MouseDragTimer.Start();
                }
            }
        }

        private void DockPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CancelDragMover();
        }

        /// <summary>
        /// With null arguments, as from Loaded, nothing happens. Otherwise TabItems are counted in
        /// order and the one whose position equals SelectedIndex gets inverted colours, with
        /// title-bar brush as foreground and selected brush as background, while all others are
        /// reset. Example: SelectedIndex 2 marks the third TabItem. The count matches SelectedIndex
        /// when every item is a TabItem.
        /// </summary>
        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if( e != null)
            {
                e.Handled = true;
                Border_MouseLeave(sender, null);
                int index = MainTabControl.SelectedIndex;
                if( index > 0)                            // Ignore informational pseudo-tab 'Display Scaling'
                {
                    int col = 0;
                    foreach (object obj in MainTabControl.Items)
                    {
                        if (obj is TabItem tab)
                        {
                            int ex = col++;
                            if (ex != 0 && ex == index )
                            {
                                tab.Foreground = TitleBarBackground;
                                tab.Background = TabSelectedBackground;
                            }
                            else
                            {
                                tab.Background = TitleBarBackground;
                                tab.Foreground = TabForeground;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shuts down the application without any other step.
        /// </summary>
        private void UpdateAvailable_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Changes before Loaded finishes are ignored. Each later change is stored in settings and
        /// saved at once, then applied as a layout transform, so the layout is measured at the new
        /// scale.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (Initialised && sender is Slider slider)
            {
                double scale = slider.Value;
                Scaling = scale;
                var settings = Properties.Settings.Default;
                settings.DisplayScaling = scale;
                settings.Save();
                MainLayoutPanel.LayoutTransform = new System.Windows.Media.ScaleTransform(scale, scale);
            }
        }

        public static readonly DependencyProperty AlternatePagesProperty = DependencyProperty.Register("AlternatePages", typeof(List<Page>), typeof(PelrimexContentPresenter), new PropertyMetadata(new List<Page>()));

        public List<Page> AlternatePages
        {
            get { return (List<Page>)GetValue(AlternatePagesProperty); }
            set
            {
                SetValue(AlternatePagesProperty, value);
                // Unlike Pages, this setter builds the alternate menu but does not touch the tab
                // control, since the alternate set is only shown after a swap.
                if (!Swapping) AlternateTabMenu = new TabMenu(this, value);
            }
        }

        public static readonly DependencyProperty HamburgerBackgroundProperty = DependencyProperty.Register("HamburgerBackground", typeof(System.Windows.Media.Brush), typeof(PelrimexContentPresenter), new PropertyMetadata(System.Windows.Media.Brushes.DarkGray));

        public System.Windows.Media.Brush HamburgerBackground
        {
            get { return (System.Windows.Media.Brush)GetValue(HamburgerBackgroundProperty); }
            set { SetValue(HamburgerBackgroundProperty, value); }
        }


        public static readonly DependencyProperty HamburgerContentProperty = DependencyProperty.Register("HamburgerContent", typeof(HamburgerContent), typeof(PelrimexContentPresenter));

        /// <summary>
        /// Before Loaded, HamburgerWindow is null and only the stored value matters, because Loaded
        /// reads it when it creates the window. After that, a value with a non-null Items list
        /// pushes the brushes and items into the existing popup.
        /// </summary>
        public HamburgerContent HamburgerContent
        {
            get
            {
                return (HamburgerContent)GetValue(HamburgerContentProperty); 
            }
            set
            {
                SetValue(HamburgerContentProperty, value);
                List<HamburgerItem> items = value.Items;
                if (HamburgerWindow != null && items != null)
                {
                    HamburgerWindow.Background = HamburgerBackground;
                    HamburgerWindow.Foreground = HamburgerForeground;
                    HamburgerWindow.ListBox.ItemsSource = items;
                    // Clears the selection so no entry appears selected in the new list.
                    HamburgerWindow.ListBox.SelectedIndex = -1;
                }
            }
        }

        public static readonly DependencyProperty HamburgerForegroundProperty = DependencyProperty.Register("HamburgerForeground", typeof(System.Windows.Media.Brush), typeof(PelrimexContentPresenter), new PropertyMetadata(System.Windows.Media.Brushes.White));

        public System.Windows.Media.Brush HamburgerForeground
        {
            get { return (System.Windows.Media.Brush)GetValue(HamburgerForegroundProperty); }
            set { SetValue(HamburgerForegroundProperty, value); }
        }


        /// <summary>
        /// Applied only when the popup is created in Loaded.
        /// </summary>
        public static readonly DependencyProperty HamburgerWidthProperty = DependencyProperty.Register("HamburgerWidth", typeof(double), typeof(PelrimexContentPresenter), new PropertyMetadata(300.0));

        public double HamburgerWidth
        {
            get { return (double)GetValue(HamburgerWidthProperty); }
            set { SetValue(HamburgerWidthProperty, value); }
        }


        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(System.Windows.Media.ImageSource), typeof(PelrimexContentPresenter));

        public System.Windows.Media.ImageSource Icon
        {
            get { return (System.Windows.Media.ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }


        public static readonly DependencyProperty PagesProperty = DependencyProperty.Register("Pages", typeof(List<Page>), typeof(PelrimexContentPresenter), new PropertyMetadata(new List<Page>()));

        /// <summary>
        /// A non-null list rebinds the tab control to PrimaryTabMenu and selects the first real
        /// tab. A null list only clears the selection and leaves the current menu bound.
        /// </summary>
        public List<Page> Pages
        {
            get { return (List<Page>)GetValue(PagesProperty); }
            set
            {
                SetValue(PagesProperty, value);
                if (value != null)
                {
                    if (!Swapping) PrimaryTabMenu = new TabMenu(this, value);
                    MainTabControl.ItemsSource = PrimaryTabMenu.Menu;
                    MainTabControl.SelectedIndex = 1;
                }
                else MainTabControl.SelectedIndex = -1;
            }
        }

        public static readonly DependencyProperty TabForegroundProperty = DependencyProperty.Register("TabForeground", typeof(Brush), typeof(PelrimexContentPresenter), new PropertyMetadata(Brushes.AliceBlue));
        public Brush TabForeground
        {
            get { return (Brush)GetValue(TabForegroundProperty); }
            set { SetValue(TabForegroundProperty, value); }
        }

        public static readonly DependencyProperty TabSelectedBackgroundProperty = DependencyProperty.Register("TabSelectedBackground", typeof(Brush), typeof(PelrimexContentPresenter), new PropertyMetadata(Brushes.White));
        public Brush TabSelectedBackground
        {
            get { return (Brush)GetValue(TabSelectedBackgroundProperty); }
            set { SetValue(TabSelectedBackgroundProperty, value); }
        }

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(PelrimexContentPresenter), new PropertyMetadata(""));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }


        public static readonly DependencyProperty TitleBackgroundProperty = DependencyProperty.Register("TitleBackground", typeof(System.Windows.Media.Brush), typeof(PelrimexContentPresenter), new PropertyMetadata(System.Windows.Media.Brushes.Transparent));

        public System.Windows.Media.Brush TitleBackground
        {
            get { return (System.Windows.Media.Brush)GetValue(TitleBackgroundProperty); }
            set { SetValue(TitleBackgroundProperty, value); }
        }


        public static readonly DependencyProperty TitleBarBackgroundProperty = DependencyProperty.Register("TitleBarBackground", typeof(System.Windows.Media.Brush), typeof(PelrimexContentPresenter), new PropertyMetadata(System.Windows.Media.Brushes.Transparent));

        public System.Windows.Media.Brush TitleBarBackground
        {
            get { return (System.Windows.Media.Brush)GetValue(TitleBarBackgroundProperty); }
            set { SetValue(TitleBarBackgroundProperty, value); }
        }


        public static readonly DependencyProperty TitleBarContentProperty = DependencyProperty.Register("TitleBarContent", typeof(FrameworkElement), typeof(PelrimexContentPresenter));

        public FrameworkElement TitleBarContent
        {
            get { return (FrameworkElement)GetValue(TitleBarContentProperty); }
            set { SetValue(TitleBarContentProperty, value); }
        }


        public static readonly DependencyProperty TitleForegroundProperty = DependencyProperty.Register("TitleForeground", typeof(System.Windows.Media.Brush), typeof(PelrimexContentPresenter), new PropertyMetadata(System.Windows.Media.Brushes.Black));

        public System.Windows.Media.Brush TitleForeground
        {
            get { return (System.Windows.Media.Brush)GetValue(TitleForegroundProperty); }
            set { SetValue(TitleForegroundProperty, value); }
        }
    }
}
