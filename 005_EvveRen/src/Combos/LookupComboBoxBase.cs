/*
 * Builds a lookup combo box from a text box, a drop-down button and an optional secondary button
 * inside a Border, with a separate ChildWindow that hosts a ListView as the drop-down. Keystrokes
 * restart a one-shot debounce timer. When the timer fires, it pushes the typed text into the view
 * model's SearchText on the UI thread and may open the drop-down. The view model is taken from
 * DataContext on Loaded. From then on, a list selection updates SelectedItem and Text and raises
 * ItemSelected, while Home, End, Return and Tab go through OnKeyUp. The JustSetText and
 * DontOpenDropdown flags are shared between these paths and the Text callback, so the control's
 * own text writes neither restart the search nor pop the list open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EvveRen.Input;
using EvveRen.Window;
using EvveRen.Utils;
using Timer = System.Timers.Timer;

namespace EvveRen.Combos {
	public class LookupComboBoxBase : Border {
		#region Event handlers

		/// <summary>
		/// Raised after a list selection, or after Return/Tab finds an item for the typed text,
		/// once Text has been set.
		/// </summary>
		public event ItemSelectedEvent ItemSelected;
		public event SecondaryButtonClickEvent SecondaryButtonClick;

		public delegate void ItemSelectedEvent(LookupItemBase item);

		public delegate void SecondaryButtonClickEvent();
		#endregion 

		#region Constructor / Destructor

		/// <summary>
		/// Debounce delay in milliseconds, also the default value of SearchDelayInMs.
		/// </summary>
		private const int DEFAULT_SEARCH_INTERVAL = 150;
		/// <summary>
		/// Also the default value of TextWidth, applied as the input's MinWidth.
		/// </summary>
		private const double DEFAULT_TEXT_WIDTH = 100;
		private readonly TextBox Input;
		/// <summary>
		/// Created once in the constructor; IsDropDownVisiblePropertyChangedCallback shows it or
		/// collapses it rather than closing it.
		/// </summary>
		private readonly ChildWindow ListVieWindow;
		private readonly Button SecondaryButton;
		private readonly Button DropDownButton;
		/// <summary>
		/// Backing field of CurrentListView, whose setter also copies the list into
		/// ViewModel.ListView.
		/// </summary>
		private ListView _CurrentListView;
		/// <summary>
		/// Set by an outside Text change so the next timer tick refreshes the search without
		/// opening the drop-down; that tick clears it.
		/// </summary>
		private bool DontOpenDropdown;
		/// <summary>
		/// True while the control writes Text itself, so TextPropertyChangedCallback does not
		/// restart the search timer.
		/// </summary>
		private bool JustSetText;
		private ALookupComboBoxModelBase ViewModel;
		/// <summary>
		/// Stays null until CollectionChanged first finds the panel; once set, the scroll hook is
		/// attached and is not searched for again.
		/// </summary>
		private VirtualizingStackPanel VPanel;
		/// <summary>
		/// Running sum of wheel deltas over the popup; it is never reset, so after one threshold
		/// crossing further downward notches keep calling AppendMore.
		/// </summary>
		private int TotalDelta;
		/// <summary>
		/// Records which ListView already carries the SelectionChanged handler, so a repeated
		/// Loaded does not attach a second one.
		/// </summary>
		private ListView SelectionHookedListView;

		/// <summary>
		/// The finalizer disposes the search timer, and unhooks the handlers only when it runs on
		/// the thread that owns the control.
		/// </summary>
		~LookupComboBoxBase() {
			// Unhooking touches dispatcher-bound objects, so it happens only with thread access;
			// the timer is disposed in either case.
			if (this.Dispatcher.CheckAccess()) {
				this.ListVieWindow.Visibility = Visibility.Collapsed;
				this.ListVieWindow.LostKeyboardFocus -= this.OnLostFocus;
				this.ListVieWindow.PreviewMouseWheel -= ListViewWindowOnPreviewMouseWheel;
				this.KeyUp -= this.OnKeyUp;
				this.LostFocus -= this.OnLostFocus;
				this.GotFocus -= this.OnGotFocus;
				this.Loaded -= this.OnLoaded;
			}
			this.SearchTimer.Dispose();
		}

		/// <summary>
		/// AutoReset is set false below, so each Start yields at most one Elapsed on a pool thread,
		/// which then marshals to the UI via Dispatcher.Invoke.
		/// </summary>
		private readonly Timer SearchTimer = new Timer();
		/// <summary>
		/// True while the timer is stopped or restarted, so an Elapsed already under way in that
		/// moment returns without acting.
		/// </summary>
		private bool StoppingSearchTimer;
		/// <summary>
		/// One-shot timer that selects the whole input text 10 ms after focus, then disposes itself
		/// and clears this field.
		/// </summary>
		private System.Threading.Timer Timer;

		public LookupComboBoxBase() {
			this.ListVieWindow = new ChildWindow
			 {
				Top = 0,
				Left = 0,
				SizeToContent = SizeToContent.WidthAndHeight,
				Background = Brushes.Red,
				Padding = new Thickness(),
				Owner = this
			};
			// Focus loss from the popup window and from the control both go to OnLostFocus, which
			// decides whether to close.
			this.ListVieWindow.LostKeyboardFocus += this.OnLostFocus;
			this.ListVieWindow.PreviewMouseWheel += ListViewWindowOnPreviewMouseWheel;
			this.LostFocus += this.OnLostFocus;
			this.GotFocus += this.OnGotFocus;
			this.Loaded += this.OnLoaded;
			this.BorderThickness = new Thickness(1);
			this.Padding = new Thickness();
			this.HorizontalAlignment = HorizontalAlignment.Left;
			this.SearchTimer.Interval = DEFAULT_SEARCH_INTERVAL;
			this.SearchTimer.AutoReset = false;
			// On the UI thread, the tick copies the text to SearchText, then either consumes
			// DontOpenDropdown or opens the drop-down when AutoDropDown is set.
			this.SearchTimer.Elapsed += (_, _) => {
				if (this.StoppingSearchTimer) return;
				this.Dispatcher.Invoke(() => {
					string Txt = this.Input?.Text ?? "";
					if (this.ViewModel != null) this.ViewModel.SearchText = Txt;
					if (this.DontOpenDropdown) this.DontOpenDropdown = false;
					else {
						if (this.AutoDropDown && !this.IsDropDownVisible) this.IsDropDownVisible = true;
					}
				});
			};
			var Inp = new TextBox {
				MinWidth = DEFAULT_TEXT_WIDTH,
				BorderThickness = new Thickness()
			};
			this.Input = Inp;
			Inp.GotFocus += (sender, _) => {
				var Tb = sender as TextBox;
				if (Tb == null) return;
				// Due time 10 and period -1 make this fire once; the selection itself runs on the
				// UI thread through Invoke.
				this.Timer = new System.Threading.Timer(_ => {
					this.Dispatcher.Invoke(() => {
						Tb.SelectionStart = 0;
						Tb.SelectionLength = Tb.Text.Length;
					});
					this.Timer?.Dispose();
					this.Timer = null;
				}, null, 10, -1);
			};
			Inp.KeyUp += (_, args) => {
				// Navigation and commit keys are left out so they never restart the search; any
				// other key restarts the debounce, so the search runs SearchDelayInMs after the
				// last keystroke.
				if (args.Key is not (Key.Return or Key.Tab or Key.PageUp or Key.PageDown or Key.Up or Key.Down))
					this.StartSearchTimer();
			};
			// KeyUp bubbles from the text box to this Border, so OnKeyUp also runs for keys typed
			// into the input.
			this.KeyUp += this.OnKeyUp;
			this.DropDownButton = new Button
			 {
				Content = "˅",
				Background = Brushes.Transparent,
				Margin = new Thickness(),
				Padding = new Thickness(3, 0, 3, 0),
				BorderThickness = new Thickness(1, 0, 1, 0),
				HorizontalAlignment = HorizontalAlignment.Right,
				Focusable = false
			};
			this.DropDownButton.Click += (_, args) => {
				args.Handled = true;
				// Before opening, the current text is pushed to SearchText at once instead of
				// waiting for the debounce.
				var Show = !this.IsDropDownVisible;
				if (Show && this.ViewModel != null)
					this.ViewModel.SearchText = Inp.Text;
				this.IsDropDownVisible = Show;
			};
			// With Focusable false on both buttons, a click does not take keyboard focus away from
			// the input.
			this.SecondaryButton = new Button
			 {
				Content = "",
				Background = Brushes.Transparent,
				Margin = new Thickness(),
				Padding = new Thickness(2, 0, 2, 0),
				BorderThickness = new Thickness(),
				HorizontalAlignment = HorizontalAlignment.Right,
				Focusable = false,
				Visibility = Visibility.Collapsed
			};
			this.SecondaryButton.Click += (_, args) => {
				args.Handled = true;
				this.SecondaryButtonClick?.Invoke();
			};
			// The buttons dock right, with the secondary one outermost; the input is added last
			// and so fills the remaining width.
			var Panel = new DockPanel();
			var ChildPanels = Panel.Children;
			DockPanel.SetDock(this.SecondaryButton, Dock.Right);
			DockPanel.SetDock(this.DropDownButton, Dock.Right);
			DockPanel.SetDock(Inp, Dock.Left);
			ChildPanels.Add(this.SecondaryButton);
			ChildPanels.Add(this.DropDownButton);
			ChildPanels.Add(Inp);
			DockPanel.SetDock(Panel, Dock.Top);
			this.Child = new DockPanel {
				Children = {
					Panel
				}
			};
			// Copies the default TextBox border brush so the frame matches a plain text box.
			this.BorderBrush = this.Input.BorderBrush;
		}

		/// <summary>
		/// Runs on every Loaded; popup sizing always happens, but view model wiring only when
		/// DataContext is an ALookupComboBoxModelBase.
		/// </summary>
		private void OnLoaded(object o, RoutedEventArgs routedEventArgs) {
			this.SetUpWindow();
			if (this.DataContext is not ALookupComboBoxModelBase M) return;
			this.ViewModel = M;
			M.WhenSelectedItemChanges = item => {
				this.ListView.ScrollToCenterOfView(item);
			};
			// The body runs through Dispatcher.Invoke, so the view model may raise this from any
			// thread.
			this.ViewModel.CollectionChanged = () => {
				this.Dispatcher.Invoke(() => {
					if (this.CurrentListView != null) this.CurrentListView.ItemsSource = this.ViewModel.GetItems();
					if (this.VPanel != null) return;
					// The scroll hook is attached once, the first time VPanel is found.
					this.VPanel = TreeHelper.FindChild<VirtualizingStackPanel>(ListView);
					if (this.VPanel == null) return;
					// Only nonzero vertical changes are forwarded, with viewport height, change
					// and offset.
					TreeHelper.FindParent<ScrollViewer>(this.VPanel).ScrollChanged += (_, eventArgs) => {
						double H = eventArgs.VerticalChange;
						if (H != 0) this.ViewModel.ScrollPositionChanged(eventArgs.ViewportHeight, eventArgs.VerticalChange, eventArgs.VerticalOffset);
					};
				});
			};
			// Assigned here because the CurrentListView setter skips ViewModel while it is still
			// null.
			this.ViewModel.ListView = this.CurrentListView;
			if (this.CurrentListView != null && !ReferenceEquals(this.CurrentListView, this.SelectionHookedListView)) {
				this.SelectionHookedListView = this.CurrentListView;
				// Takes the first added item only, stores GetItem() in SelectedItem, and sets the
				// key text under JustSetText; finally resets the flag even if a handler throws.
				this.CurrentListView.SelectionChanged += (_, eventArgs) => {
					eventArgs.Handled = true;
					var List = eventArgs.AddedItems;
					if (List.Count == 0 || List[0] is not LookupItemBase Item) return;
					this.SelectedItem = Item.GetItem();
					this.JustSetText = true;
					try {
						this.Text = this.ViewModel.ItemKeyAsString(Item);
						this.ItemSelected?.Invoke(Item);
					} finally {
						this.JustSetText = false;
					}
				};
			}
			// Runs the view model's search reaction once the wiring is complete.
			this.ViewModel?.WhenSearchTextChanges();
		}

		private void OnGotFocus(object o, RoutedEventArgs routedEventArgs) {
			if (this.ViewModel != null) this.ViewModel.SearchText = this.Input.Text;
		}

		/// <summary>
		/// Places the popup one pixel up and left so it overlaps the border. Example: for a control
		/// 24 high and 180 wide, OffsetTop is 23 and both MinWidth and MaxWidth are 180.
		/// </summary>
		private void SetUpWindow() {
			this.ListVieWindow.Visibility = Visibility.Collapsed;
			this.ListVieWindow.OffsetTop = this.ActualHeight - 1;
			this.ListVieWindow.OffsetLeft = -1;
			this.ListVieWindow.MinWidth = this.ActualWidth;
			this.ListVieWindow.MaxWidth = this.ActualWidth;
			this.ListVieWindow.UpdateLayout();
		}

		/// <summary>
		/// The control's own focus loss always closes the list. For the popup or ListView, toggling
		/// Topmost brings the window forward, and the list closes when focus moves to an element
		/// that IsChildOf does not place inside this control, or, with no such element, when focus
		/// has left the control.
		/// </summary>
		private void OnLostFocus(object sender, RoutedEventArgs e) {
			if (Equals(sender, this)) {
				this.IsDropDownVisible = false;
			} else {
				if (this.IsDropDownVisible && sender is ChildWindow W) {
					W.Topmost = true;
					W.Topmost = false;
				}
				if (e is KeyboardFocusChangedEventArgs KfE && KfE.NewFocus is UIElement E && !E.IsChildOf(this)) {
					this.IsDropDownVisible = false;
				} else {
					if (!this.IsKeyboardFocusWithin) this.IsDropDownVisible = false;
				}
			}	
		}
		private void ListViewWindowOnPreviewMouseWheel(object sender, MouseWheelEventArgs e) {
			if (sender is not ChildWindow W) return;
			this.TotalDelta += e.Delta;
			// Only downward scrolling counts. Example: with a window Height of 200 and standard
			// 120 notches, two downward notches sum to -240, which reaches 200 in magnitude, so
			// AppendMore is called.
			if (Math.Abs(this.TotalDelta) >= W.Height && this.ViewModel is { } VM && this.TotalDelta < 0) {
				VM.AppendMore();
			}
		}

		private void DoSelection(LookupItemBase item) {
			this.Dispatcher.Invoke(() => {
				if (this.ViewModel == null) return;
				this.ViewModel.SetSelectItem(item);
				if (!this.ListViewHasFocus) this.ListView.Focus();
			});
		}

		/// <summary>
		/// The handler is async void because Return/Tab awaits GetItem; a null args is treated as
		/// Home.
		/// </summary>
		private async void OnKeyUp(object sender, KeyEventArgs args) {
			Key Key = args?.Key ?? Key.Home;
			switch (Key) {
				case Key.Home:
					this.StopSearchTimer();
					// Pending searches stop first; the view model receives a callback that, once
					// the first item is awaited, selects it on the UI thread and re-sends the key.
					this.ViewModel?.First(async () => {
						LookupItemBase Item = await this.ViewModel.GetFirstItem();
						this.Dispatcher.Invoke(() => {
							this.DoSelection(Item);
							SendKeys.Send(Key);
						});
					});
					if (args != null) args.Handled = true;
					break;
				case Key.End:
					this.StopSearchTimer();
					this.ViewModel?.Last(async () => {
						LookupItemBase Item = await this.ViewModel.GetLastItem();
						this.Dispatcher.Invoke(() => {
							this.DoSelection(Item);
							SendKeys.Send(Key);
						});
					});
					if (args != null) args.Handled = true;
					break;

				// These keys are only marked handled here.
				case Key.PageUp:
				case Key.PageDown:
				case Key.Up:
				case Key.Down:
					if (args != null) args.Handled = true;
					break;
				case Key.Return:
				// Closes the list and selects the item the view model finds for the typed text;
				// when none is found, nothing else changes.
				case Key.Tab:
					if (this.IsDropDownVisible) this.IsDropDownVisible = false;
					var Txt = this.Input.Text;
					if (this.ViewModel != null) {
						var Item = await this.ViewModel.GetItem(Txt);
						if (Item != null) {
							this.JustSetText = true;
							try {
								this.Text = Txt;
								this.ViewModel.SetSelectItem(Item);
								this.ItemSelected?.Invoke(Item);
							} finally {
								this.JustSetText = false;
							}
						}
					}
					break;
				default:
					// Unlike the timer tick, this opens the drop-down even when AutoDropDown is
					// false.
					this.StartSearchTimer();
					if (!this.IsDropDownVisible) this.IsDropDownVisible = true;
					break;
			}
		}
		/// <summary>
		/// Stop followed by Start restarts the countdown from zero; the flag covers the gap between
		/// them.
		/// </summary>
		private void StartSearchTimer() {
			this.StoppingSearchTimer = true;
			this.SearchTimer.Stop();
			this.SearchTimer.Start();
			this.StoppingSearchTimer = false;
		}


		private void StopSearchTimer() {
			this.StoppingSearchTimer = true;
			this.SearchTimer.Stop();
			this.StoppingSearchTimer = false;
		}
		#endregion

		#region Dependency properties
		/// <summary>
		/// Registered with Inherits, so nested LookupComboBoxBase instances pick up an ancestor's
		/// value.
		/// </summary>
		public static readonly DependencyProperty IsDropDownVisibleProperty = DependencyProperty.Register(nameof(IsDropDownVisible), typeof(bool), typeof(LookupComboBoxBase), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, IsDropDownVisiblePropertyChangedCallback));

		private static void IsDropDownVisiblePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is not LookupComboBoxBase BoxBase || e.NewValue is not bool Value) return;

			var Window = BoxBase.ListVieWindow;
			if (Value) {
				// Zeroing the size before SetUpWindow makes SizeToContent measure again from the
				// content. Focus then returns to the input so typing continues.
				Window.Height = 0;
				Window.Width = 0;
				Window.UpdateLayout();
				BoxBase.SetUpWindow();
				Window.Show();
				Window.Topmost = true;
				Window.Topmost = false;
				var Item = BoxBase.ViewModel?.GetSelectItem();
				if (Item != null)
					BoxBase.ListView.ScrollIntoView(Item);
				BoxBase.Input.Focus();
			} else Window.Visibility = Visibility.Collapsed;
		}

		[Category("Appearance")]
		public bool IsDropDownVisible {
			get => (bool)this.GetValue(IsDropDownVisibleProperty);
			set => this.SetValue(IsDropDownVisibleProperty, value);
		}

		/// <summary>
		/// Forwarded only when a ListView is already attached and the value is a non-null list.
		/// </summary>
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IList<LookupItemBase>), typeof(LookupComboBoxBase), new FrameworkPropertyMetadata(null, ItemsSourcePropertyChangedCallback));

		private static void ItemsSourcePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is LookupComboBoxBase Me && e.NewValue is IList<LookupItemBase> Items && Me.CurrentListView != null)
				Me.CurrentListView.ItemsSource = Items;
		}

		[Category("Common")]
		public IList<LookupItemBase> ItemsSource {
			get => (IList<LookupItemBase>)this.GetValue(ItemsSourceProperty);
			set => this.SetValue(ItemsSourceProperty, value);
		}

		public static readonly DependencyProperty ListViewProperty = DependencyProperty.Register(nameof(ListView), typeof(ListView), typeof(LookupComboBoxBase), new FrameworkPropertyMetadata(null, ListViewPropertyChangedCallback));

		private ListView CurrentListView {
			get => this._CurrentListView;
			set {
				this._CurrentListView = value;
				if (this.ViewModel != null) this.ViewModel.ListView = value;
			}
		}

		/// <summary>
		/// True when the list or any element inside it has keyboard focus; DoSelection uses it to
		/// focus the list only when needed.
		/// </summary>
		private bool ListViewHasFocus => this.CurrentListView != null && (this.CurrentListView.IsFocused || this.CurrentListView.IsKeyboardFocusWithin);

		private static void ListViewPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is LookupComboBoxBase Me && e.NewValue is ListView NewListView) {
				// Height is fixed from DropDownHeight at assignment; disabling text search keeps
				// the list's own type-to-select from acting on keys.
				double Height = NewListView.Height = NewListView.MaxHeight = Me.DropDownHeight;
				NewListView.Visibility = Visibility.Visible;
				NewListView.IsTextSearchEnabled = false;
				NewListView.LostFocus += Me.OnLostFocus;
				Me.ListVieWindow.Content = NewListView;
				Me.CurrentListView = NewListView;

				// A newly assigned list always starts with the drop-down closed.
				Me.IsDropDownVisible = false;
			}
		}

		[Category("Common")]
		public ListView ListView {
			get => (ListView)this.GetValue(ListViewProperty);
			set => this.SetValue(ListViewProperty, value);
		}

		public static readonly DependencyProperty SearchDelayInMsProperty = DependencyProperty.Register(nameof(SearchDelayInMs), typeof(int), typeof(LookupComboBoxBase), new FrameworkPropertyMetadata(DEFAULT_SEARCH_INTERVAL, SearchDelayInMsPropertyChangedCallback));

		private static void SearchDelayInMsPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is not LookupComboBoxBase Me || e.NewValue is not int Value) return;
			// A pending search is dropped rather than rescheduled; the new interval applies from
			// the next Start.
			var Timer = Me.SearchTimer;
			Timer.Stop();
			Timer.Interval = Value;
		}

		[Category("Options")]
		public int SearchDelayInMs {
			get => (int)this.GetValue(SearchDelayInMsProperty);
			set => this.SetValue(SearchDelayInMsProperty, value);
		}

		public static readonly DependencyProperty SecondaryButtonContentProperty = DependencyProperty.Register(nameof(SecondaryButtonContent), typeof(object), typeof(LookupComboBoxBase), new FrameworkPropertyMetadata(null, SecondaryButtonContentPropertyChangedCallback));

		private static void SecondaryButtonContentPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is LookupComboBoxBase Me) Me.SecondaryButton.Content = e.NewValue;
		}

		[Category("Appearance")]
		public object SecondaryButtonContent {
			get => this.GetValue(SecondaryButtonContentProperty);
			set => this.SetValue(SecondaryButtonContentProperty, value);
		}

		public static readonly DependencyProperty SecondaryButtonVisibleProperty = DependencyProperty.Register(nameof(SecondaryButtonVisible), typeof(bool), typeof(LookupComboBoxBase), new FrameworkPropertyMetadata(false, SecondaryButtonVisiblePropertyChangedCallback));

		private static void SecondaryButtonVisiblePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is LookupComboBoxBase Me && e.NewValue is bool Value) Me.SecondaryButton.Visibility = Value ? Visibility.Visible : Visibility.Collapsed;
		}

		[Category("Appearance")]
		public bool SecondaryButtonVisible {
			get => (bool)this.GetValue(SecondaryButtonVisibleProperty);
			set => this.SetValue(SecondaryButtonVisibleProperty, value);
		}

		/// <summary>
		/// Binds two-way by default and receives the result of GetItem() from the selected
		/// LookupItemBase, not the LookupItemBase itself.
		/// </summary>
		public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(LookupComboBoxBase), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		[Category("Common")]
		public object SelectedItem {
			get => this.GetValue(SelectedItemProperty);
			set => this.SetValue(SelectedItemProperty, value);
		}

		public static readonly DependencyProperty SelectedItemBackgroundProperty = DependencyProperty.Register(nameof(SelectedItemBackground), typeof(Brush), typeof(LookupComboBoxBase), new FrameworkPropertyMetadata(Brushes.LightBlue));

		[Category("Brush")]
		public Brush SelectedItemBackground {
			get => (Brush)this.GetValue(SelectedItemBackgroundProperty);
			set => this.SetValue(SelectedItemBackgroundProperty, value);
		}

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(LookupComboBoxBase), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, TextPropertyChangedCallback));

		/// <summary>
		/// Always mirrors into the input. Outside changes also set DontOpenDropdown and restart the
		/// timer, so the search refreshes without opening the list.
		/// </summary>
		private static void TextPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is not LookupComboBoxBase Me || e.NewValue is not string Value) return;
			Me.Input.Text = Value;
			if (Me.JustSetText) return;
			Me.DontOpenDropdown = true;
			var Timer = Me.SearchTimer;
			Timer.Stop();
			Timer.Start();
		}

		[Category("Common")]
		public string Text {
			get => (string)this.GetValue(TextProperty);
			set => this.SetValue(TextProperty, value);
		}
		
		/// <summary>
		/// Registered with Inherits; the callback applies the value as the input's MinWidth.
		/// </summary>
		public static readonly DependencyProperty TextWidthProperty = DependencyProperty.Register(nameof(TextWidth), typeof(double), typeof(LookupComboBoxBase), new FrameworkPropertyMetadata(DEFAULT_TEXT_WIDTH, FrameworkPropertyMetadataOptions.Inherits, TextWidthPropertyChangedCallback));
		private static void TextWidthPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is LookupComboBoxBase Me && e.NewValue is double Value) Me.Input.MinWidth = Value;
		}

		[Category("Appearance")]
		public double TextWidth {
			get => (double)this.GetValue(TextWidthProperty);
			set => this.SetValue(TextWidthProperty, value);
		}

		/// <summary>
		/// Read only by the search timer tick.
		/// </summary>
		public static readonly DependencyProperty AutoDropDownProperty = DependencyProperty.Register(nameof(AutoDropDown), typeof(bool), typeof(LookupComboBoxBase), new FrameworkPropertyMetadata(true));

		[Category("Appearance")]
		public bool AutoDropDown {
			get => (bool)this.GetValue(AutoDropDownProperty);
			set => this.SetValue(AutoDropDownProperty, value);
		}

		/// <summary>
		/// Read only when a ListView is assigned, so later changes leave an attached list's height
		/// unchanged.
		/// </summary>
		public static readonly DependencyProperty DropDownHeightProperty = DependencyProperty.Register(nameof(DropDownHeight), typeof(double), typeof(LookupComboBoxBase), new FrameworkPropertyMetadata(200.0));

		[Category("Appearance")]
		public double DropDownHeight {
			get => (double)this.GetValue(DropDownHeightProperty);
			set => this.SetValue(DropDownHeightProperty, value);
		}

		/// <summary>
		/// Border has no Foreground of its own, so this property is pushed to the input and both
		/// buttons by its callback.
		/// </summary>
		public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(nameof(Foreground), typeof(Brush), typeof(LookupComboBoxBase), new FrameworkPropertyMetadata(Brushes.Black, ForegroundPropertyChangedCallback));

		private static void ForegroundPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is LookupComboBoxBase Me && e.NewValue is Brush NewBrush) {
				Me.Input.Foreground = NewBrush;
				Me.DropDownButton.Foreground = NewBrush;
				Me.SecondaryButton.Foreground = NewBrush;
			}
		}

		[Category("Brush")]
		public Brush Foreground {
			get => (Brush)this.GetValue(ForegroundProperty);
			set => this.SetValue(ForegroundProperty, value);
		}
		#endregion
	}
}
