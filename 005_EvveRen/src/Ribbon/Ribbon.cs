/*
 * Ribbon is a DockPanel that shows either a full toolbar, which hosts a ToolBarTray, or a thin
 * menu strip in its place, and the user double-clicks one to switch to the other. The toolbars'
 * band positions and the menu visibility are serialized to JSON, passed through Encryption, and
 * written to a per-profile file under the local application data folder. The file is written after
 * a toolbar drag ends and again on the first Unloaded, and it is read back once at the end of the
 * first Loaded. That first Loaded also rebuilds captioned toolbars, fills the menu, and hooks F1
 * on the enclosing Page to open HelpUri.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EvveRen.Utils;
using Newtonsoft.Json;
using Utils;

namespace EvveRen.Ribbon
{
    public class Ribbon : DockPanel
    {
        #region Static Members
        private const string TOOLBARS = "ToolBars";
        private const string SETTINGS_FILE_EXTENSION = "Settings";

        /// <summary>
        /// Cached product name of the entry assembly; the lookup is retried on every access while
        /// the cached value is null or blank.
        /// </summary>
        private static string _ProductName;
        private static string ProductName
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_ProductName))
                {
                    _ProductName = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute)).SingleOrDefault() is AssemblyProductAttribute productAttribute ?
                        productAttribute.Product :
                        null;
                }
                return _ProductName;
            }
        }

        /// <summary>
        /// Builds the settings path and creates its folder as a side effect; e.g. product "Foo" and
        /// profile "Main" give &lt;LocalAppData&gt;\Foo\ToolBars\Main.Settings, and a missing
        /// product name leaves an empty segment between two separators.
        /// </summary>
        protected string MakeFileName()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            var path = $"{folder}\\{ProductName}\\{TOOLBARS}".TrimEnd('\\');
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return $"{path}\\{LayoutSaveProfile}.{SETTINGS_FILE_EXTENSION}";
        }
        #endregion
        /// <summary>
        /// Toolbars declared for the ribbon live in the tray, and SaveSettings and LoadSettings
        /// match them to saved entries purely by their position in this collection.
        /// </summary>
        public Collection<ToolBar> ToolBars => ToolBarTray.ToolBars;
        private readonly ToolBar BaseToolBar;

        private readonly ToolBarTray ToolBarTray;

        /// <summary>
        /// These items are copied into the menu only during the first Loaded, so items added to
        /// this list afterwards do not appear.
        /// </summary>
        public List<MenuItem> CollapsedMenuItems { get; set; } = new List<MenuItem>();
        private readonly bool IsInDesignMode;
        /// <summary>
        /// One entry per tray toolbar, recording where it sits; entry i belongs to ToolBars[i].
        /// </summary>
        public class ToolBarSetting
        {
            // ReSharper disable once UnusedAutoPropertyAccessor.Global
            public int Band { get; set; }
            // ReSharper disable once UnusedAutoPropertyAccessor.Global
            public int BandIndex { get; set; }
        }
        /// <summary>
        /// The serialized shape of the settings file.
        /// </summary>
        public class Settings
        {
            public bool IsMenuVisible { get; set; }
            public List<ToolBarSetting> BarSettings { get; set; } = new List<ToolBarSetting>();
        }
        private readonly Menu Menu;
        /// <summary>
        /// Guards the Loaded handler so its one-time setup runs once even though WPF can raise
        /// Loaded again when the control is re-attached.
        /// </summary>
        private bool MenuLoaded;
        #region Background
        /// <summary>
        /// A new Background that hides Panel.Background; the callback forwards only SolidColorBrush
        /// values to BaseToolBar and to the panel's own background, so gradient or image brushes
        /// change neither.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register(
   "Background", typeof(Brush),
   typeof(Ribbon), new FrameworkPropertyMetadata(Brushes.Transparent,
              new PropertyChangedCallback(BackgroundPropertyChangedCallback)));

        [Category("Brush")]
        public Brush Background
        {
            get => (Brush)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        private static void BackgroundPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Ribbon ribbon && e.NewValue is SolidColorBrush brush)
            {
                ribbon.BaseToolBar.Background = brush;
                (ribbon as DockPanel)?.SetValue(Panel.BackgroundProperty, brush);
            }
        }
        #endregion
        #region HelpUri
        public static readonly DependencyProperty HelpUriProperty = DependencyProperty.Register(
   "HelpUri", typeof(string), typeof(Ribbon),
   new FrameworkPropertyMetadata($"https://support.example/wiki/display/help"));



        [Category("Options")]
        public string HelpUri
        {
            get => (string)GetValue(HelpUriProperty);
            set => SetValue(HelpUriProperty, value);
        }

        #endregion
        #region MenuVisible
        public static readonly DependencyProperty MenuVisibleProperty = DependencyProperty.Register(
   "MenuVisible", typeof(bool), typeof(Ribbon),
   new FrameworkPropertyMetadata(false, MenuVisiblePropertyChangedCallback));

        [Category("Options")]
        public bool MenuVisible
        {
            get => (bool)GetValue(MenuVisibleProperty);
            set => SetValue(MenuVisibleProperty, value);
        }
        /// <summary>
        /// Set while a layout pass happens with the left button down, which marks a drag in
        /// progress so the save can wait until the button is released.
        /// </summary>
        private bool ToolBarLayoutUpdated;
        /// <summary>
        /// Set on the first Unloaded; after that neither the layout handler nor a later Unloaded
        /// writes settings again.
        /// </summary>
        private bool DidUnload;

        /// <summary>
        /// Keeps exactly one of the two strips visible: true shows the compact Menu and collapses
        /// BaseToolBar, false does the reverse.
        /// </summary>
        private static void DoMenuVisibility(Ribbon r, bool vis)
        {
            if (vis)
            {
                r.BaseToolBar.Visibility = Visibility.Collapsed;
                r.Menu.Visibility = Visibility.Visible;
            }
            else
            {
                r.BaseToolBar.Visibility = Visibility.Visible;
                r.Menu.Visibility = Visibility.Collapsed;
            }
        }


        private static void MenuVisiblePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Ribbon r && e.NewValue is bool vis)
                DoMenuVisibility(r, vis);
        }
        #endregion
        /// <summary>
        /// Found by searching ancestors during the first Loaded and null until then;
        /// LayoutSaveProfile and the F1 handler read it.
        /// </summary>
        private Page Page;
        /// <summary>
        /// Records Band and BandIndex for every tray toolbar in collection order, then serializes,
        /// encrypts and writes the file; it is skipped in the designer, and any exception is
        /// swallowed so a failed write leaves the UI unaffected.
        /// </summary>
        private void SaveSettings()
        {
            if (IsInDesignMode) return;
            try
            {
                var s = new Settings { IsMenuVisible = MenuVisible };
                foreach (var bar in ToolBarTray.ToolBars)
                {
                    s.BarSettings.Add(new ToolBarSetting
                    {
                        Band = bar.Band,
                        BandIndex = bar.BandIndex
                    });
                }
                var str = JsonConvert.SerializeObject(s);
                str = Encryption.Encrypt(str);
                File.WriteAllText(MakeFileName(), str);
            }
            catch { }
        }

        /// <summary>
        /// Reverses SaveSettings: a missing file keeps the current layout, and setting MenuVisible
        /// here fires its callback, which swaps the visible strip.
        /// </summary>
        private void LoadSettings()
        {
            if (IsInDesignMode) return;
            try
            {
                var fileName = MakeFileName();
                if (File.Exists(fileName))
                {
                    var str = File.ReadAllText(fileName);
                    str = Encryption.Decrypt(str);
                    var s = JsonConvert.DeserializeObject<Settings>(str);
                    if (s != null)
                    {
                        MenuVisible = s.IsMenuVisible;
                        var bars = ToolBarTray.ToolBars;
                        // Only as many entries as both lists share are applied; e.g. 3 toolbars
                        // and 5 saved entries restore the first 3, and the extra entries are
                        // ignored.
                        var count = Math.Min(bars.Count, s.BarSettings.Count);
                        for (var i = 0; i < count; ++i)
                        {
                            var bar = s.BarSettings[i];
                            var t = bars[i];
                            t.Band = bar.Band;
                            t.BandIndex = bar.BandIndex;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Collapses the template's overflow grid and zeroes the main panel border margin so a
        /// toolbar shows no overflow chrome; a control whose attached OverflowMode is Always is
        /// left untouched, and template parts that are not found are skipped.
        /// </summary>
        internal static void HideOverflow(Control toolbar)
        {
            if (toolbar != null)
            {
                if (ToolBar.GetOverflowMode(toolbar) == OverflowMode.Always)
                    return;
                if (toolbar.Template.FindName("OverflowGrid", toolbar) is FrameworkElement elem)
                    elem.Visibility = Visibility.Collapsed;
                if (toolbar.Template.FindName("MainPanelBorder", toolbar) is FrameworkElement elem2)
                    elem2.Margin = new Thickness();
            }
        }
        #region ShowMenuToolTip
        public static readonly DependencyProperty ShowMenuToolTipProperty = DependencyProperty.Register(
   "ShowMenuToolTip", typeof(object), typeof(Ribbon),
   new FrameworkPropertyMetadata(null, ShowMenuToolTipPropertyChangedCallback));

        public object ShowMenuToolTip
        {
            get => GetValue(ShowMenuToolTipProperty);
            set => SetValue(ShowMenuToolTipProperty, value);
        }

        private static void ShowMenuToolTipPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Ribbon r)
                r.BaseToolBar.ToolTip = e.NewValue;
        }
        #endregion
        #region ShowToolBarToolTip
        public static readonly DependencyProperty ShowToolBarToolTipProperty = DependencyProperty.Register(
   "ShowToolBarToolTip", typeof(object), typeof(Ribbon),
   new FrameworkPropertyMetadata(null, ShowToolBarToolPropertyChangedCallback));

        public object ShowToolBarToolTip
        {
            get => GetValue(ShowToolBarToolTipProperty);
            set => SetValue(ShowToolBarToolTipProperty, value);
        }

        private static void ShowToolBarToolPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Ribbon r)
                r.Menu.ToolTip = e.NewValue;
        }
        #endregion
        #region Spacing
        /// <summary>
        /// Top margin, in pixels, placed between each toolbar item and the caption built under it.
        /// </summary>
        public static readonly DependencyProperty SpacingProperty = DependencyProperty.Register(
   "Spacing", typeof(int), typeof(Ribbon),
   new FrameworkPropertyMetadata(5));

        [Category("Options")]
        public int Spacing
        {
            get => (int)GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }
        #endregion
        #region ShowToolBarText
        /// <summary>
        /// Split on "//" into a parent menu header and a child item; e.g. "View//Show Toolbar"
        /// makes a "View" menu containing "Show Toolbar", which hides the menu and shows the
        /// toolbar, while text with fewer than two parts adds no menu and any third part is
        /// ignored.
        /// </summary>
        public static readonly DependencyProperty ShowToolBarTextProperty = DependencyProperty.Register(
   "ShowToolBarText", typeof(string), typeof(Ribbon),
   new FrameworkPropertyMetadata("View//Show Toolbar"));

        [Category("Options")]
        public string ShowToolBarText
        {
            get => (string)GetValue(ShowToolBarTextProperty);
            set => SetValue(ShowToolBarTextProperty, value);
        }
        #endregion
        #region LayoutSaveProfile
        public static readonly DependencyProperty LayoutSaveProfileProperty = DependencyProperty.Register(
   "LayoutSaveProfile", typeof(string), typeof(Ribbon),
   new FrameworkPropertyMetadata(""));

        /// <summary>
        /// A blank profile falls back to the Page title, then to "Ribbon"; before the first Loaded
        /// sets Page the fallback is always "Ribbon", and a Page titled "Orders" saves to
        /// Orders.Settings.
        /// </summary>
        public string LayoutSaveProfile
        {
            get
            {
                var s = (string)GetValue(LayoutSaveProfileProperty);
                if (string.IsNullOrWhiteSpace(s))
                    s = Page?.Title ?? "Ribbon";
                return s;
            }
            set => SetValue(LayoutSaveProfileProperty, value);
        }
        #endregion
        public Ribbon()
        {
            // The metadata default of IsInDesignModeProperty is true only inside a designer, which
            // is how file access is skipped and the menu kept visible there.
            IsInDesignMode = (bool)DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement)).Metadata.DefaultValue;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
            BaseToolBar = new ToolBar
            {
                Background = Brushes.White,
            };
            BaseToolBar.Items.Add(ToolBarTray = new ToolBarTray
            {
                Background = Brushes.Transparent
            });
            // LayoutUpdated fires on every layout pass, so a save happens only on the first pass
            // after the left button is released following a pass seen while it was down.
            ToolBarTray.LayoutUpdated += (_, _) =>
            {
                // save changes (presumably to ToolBars) so that next time app starts the ToolBars appear as the user left them last shut-down
                if (DidUnload) return;
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                    ToolBarLayoutUpdated = true;
                else if (ToolBarLayoutUpdated)
                {
                    ToolBarLayoutUpdated = false;
                    SaveSettings();
                }
            };
            #region Menu
            // Visible in the designer so it can be seen there; at run time the first Loaded calls
            // DoMenuVisibility(false), which collapses it.
            Menu = new Menu
            {
                Visibility = IsInDesignMode ? Visibility.Visible : Visibility.Collapsed,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Height = 20,
                Background = Brushes.Transparent
            };
            Menu.MouseDoubleClick += (_, _) =>
            {
                MenuVisible = false;
            };
            SetDock(Menu, Dock.Top);
            #endregion
            SetDock(BaseToolBar, Dock.Top);
            // Both children dock to the top, so adding Menu first places it above BaseToolBar.
            Children.Add(Menu);
            Children.Add(BaseToolBar);
            // Saves exactly once; setting DidUnload first also stops the layout handler from
            // saving while the control is torn down.
            Unloaded += (_, _) =>
            {
                if (DidUnload) return;
                DidUnload = true;
                SaveSettings();
            };

            // Need to trim off the extraneous stuff that Windows eys up the toolbar with because all my
            // toolbars are always visible.
            Initialized += (sender, _) =>
            {
                HideOverflow(sender as ToolBar);
            };
            Loaded += (c, args) =>
            {
                if (MenuLoaded) return;
                MenuLoaded = true;
                // Starts in toolbar mode; LoadSettings at the end of this handler may switch back
                // to the menu from the saved value.
                DoMenuVisibility(this, false);
                ToolBarTray.ToolTip = ShowMenuToolTip;
                Menu.ToolTip = ShowToolBarToolTip;
                foreach (var toolbar in ToolBarTray.ToolBars)
                {
                    // Hides the overflow again whenever a toolbar loads, because its template
                    // parts are only found once the template has been applied.
                    toolbar.Loaded += (o, _) =>
                    {
                        HideOverflow(o as ToolBar);
                    };
                    HideOverflow(toolbar);

                    // A toolbar with a Header has each FrameworkElement item docked to the top
                    // with a caption below it, e.g. Header "Edit" and two buttons become button,
                    // "Edit", button, "Edit"; items that are not FrameworkElements are dropped by
                    // Clear, and nulling Header keeps it from also being drawn by the toolbar.
                    object header = toolbar.Header;
                    if (header != null)
                    {
                        toolbar.Header = null;
                        List<FrameworkElement> itms = new List<FrameworkElement>();
                        foreach (object child in toolbar.Items)
                        {
                            FrameworkElement elem = child as FrameworkElement;
                            if (elem != null)
                                itms.Add(elem);
                        }
                        toolbar.Items.Clear();
                        DockPanel dp = new DockPanel { LastChildFill = true, VerticalAlignment = VerticalAlignment.Stretch };
                        foreach (var item in itms)
                        {
                            dp.Children.Add(item);
                            SetDock(item, Dock.Top);
                            var caption = new TextBlock
                            {
                                Margin = new Thickness(0, Spacing, 0, 0),
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                TextAlignment = TextAlignment.Center,
                                Text = header.ToString(),
                                VerticalAlignment = VerticalAlignment.Bottom
                            };
                            dp.Children.Add(caption);
                            SetDock(caption, Dock.Bottom);
                        }
                        toolbar.Items.Add(dp);
                    }
                }
                // Collapsed items become top-level menu entries, followed by the parent menu built
                // from ShowToolBarText.
                var CollapseParent = Menu.Items;
                foreach (var item in CollapsedMenuItems)
                    CollapseParent.Add(item);
                var splayed = ShowToolBarText.Split(new[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
                if (splayed.Length >= 2)
                {
                    MenuItem closeToolBar = new MenuItem
                    {
                        Header = splayed[1]
                    };
                    closeToolBar.Click += (_, _) =>
                    {
                        MenuVisible = false;
                    };
                    MenuItem toolbarsParent = new MenuItem
                    {
                        Header = splayed[0]
                    };
                    toolbarsParent.Items.Add(closeToolBar);
                    CollapseParent.Add(toolbarsParent);
                }
                #region F1 help page launcher
                // Assigns the Page field and, if a Page was found, handles F1 there: the page is
                // disabled while the help address is started and re-enabled in finally, and a
                // failed start is only written to the console.
                if ((Page = TreeHelper.FindParent<Page>(this)) is Page page)
                {
                    page.PreviewKeyDown += (_, kargs) =>
                    {
                        if (kargs.Key != Key.F1) return;
                        kargs.Handled = true;
                        Page.IsEnabled = false;
                        try
                        {
                            var url = HelpUri;
                            if (!string.IsNullOrEmpty(url))
                            {
                                try
                                {
                                    System.Diagnostics.Process.Start(url);
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e);
                                }
                            }
                        }
                        finally
                        {
                            Page.IsEnabled = true;
                        }
                    };
                }
                #endregion
                // Runs last so the restored band positions and menu visibility override the
                // defaults set earlier in this handler.
                LoadSettings();
            };
            // Together with the Menu double-click handler, this lets the user toggle between the
            // full toolbar and the compact menu.
            BaseToolBar.MouseDoubleClick += (_, _) =>
            {
                MenuVisible = true;
            };
            // Setting these in the constructor fires their callbacks, so the default tooltips
            // reach BaseToolBar and Menu before any Loaded.
            ShowMenuToolTip = new TextBlock { Text = $"Double click to hide toolbar" };
            ShowToolBarToolTip = new TextBlock { Text = $"Double click to show toolbar" };
        }
    }
}
