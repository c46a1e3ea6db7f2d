/*
 * Moves this control's content into a separate borderless, transparent top-level window that
 * follows the control's position on screen. When the control loads, its content is handed to a new
 * window owned by the parent window. The parent's LocationChanged and LayoutUpdated events, the
 * control's SizeChanged handler and changes to Height, Width or the offsets all lead to
 * AdjustWindow. AdjustWindow converts the control's top-left corner to screen units, adds the
 * offsets and copies sizes according to SizeToContent. Height, Width, Opacity and Visibility are
 * redeclared as this class's own dependency properties so their values can reach the separate
 * window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace EvveRen.Window {
   /// <summary>
   /// Child window典型使用方法，通过XAML文件来配置Child window。
   /// Window设置为透明无边框，然后设置Child Window控件的内容为window显示的内容，
   /// 根据Child window在父窗口中的位置和偏移来调整子窗口的位置。
   /// </summary>
   public partial class ChildWindowSave : System.Windows.Controls.UserControl {
      /// <summary>
      /// Child window所在的父窗口
      /// </summary>
      private System.Windows.Window ParentWindow;
      /// <summary>
      /// Child window实例
      /// </summary>
      private System.Windows.Window Window;
      /// <summary>
      /// Child window实例的内容绘制区域
      /// </summary>
      private PresentationSource _PresentationSource;
      /// <summary>
      /// 是否正在调整子窗口的位置
      /// </summary>
      private bool InAdjustWindow;
      /// <summary>
      /// 是否处于DesignMode
      /// </summary>
      public readonly bool IsDesignMode;
      /// <summary>
      /// 子窗口的屏幕绝对位置
      /// </summary>
      public System.Windows.Point ScreenPosition => new System.Windows.Point { X = this._ScreenPosition.X, Y = this._ScreenPosition.Y };
      /// <summary>
      /// 子窗口的顶部位置，子窗口不存在时为-1
      /// </summary>
      public double Top => this.Window?.Top ?? -1;
      /// <summary>
      /// 子窗口的左侧位置，子窗口不存在时为-1
      /// </summary>
      public double Left => this.Window?.Left ?? -1;
      /// <summary>
      /// 子窗口的顶部位置加上OffsetTop，子窗口不存在时为-1
      /// </summary>
      public double ActualTop => this.Window != null ? this.Window.Top + this.OffsetTop : -1;
      /// <summary>
      /// 子窗口的左侧位置加上OffsetLeft，子窗口不存在时为-1
      /// </summary>
      public double ActualLeft => this.Window != null ? this.Window.Left + this.OffsetLeft : -1;
      /// <summary>
      /// 子窗口的实际顶部位置的屏幕绝对坐标
      /// </summary>
      public double ScreenTop => this.ScreenPosition.Y;
      /// <summary>
      /// 子窗口的实际左部位置的屏幕绝对坐标
      /// </summary>
      public double ScreenLeft => this.ScreenPosition.X;

      /// <summary>
      /// 获取或创建PresentationSource（内容绘制区域）实例的引用
      /// </summary>
      private PresentationSource PresentationSource => this._PresentationSource ?? (this._PresentationSource = PresentationSource.FromVisual(this.Window));

      /// <summary>
      /// 从实例中获取内部窗口引用
      /// </summary>
      /// <param name="cw">实例对象</param>
      public static explicit operator System.Windows.Window(ChildWindowSave cw) => cw.Window;

      /// <summary>
      /// 激活窗口，如果窗口不存在则返回false
      /// </summary>
      /// <returns>状态</returns>
      public bool Activate() => this.Window?.Activate() ?? false;

      /// <summary>
      /// 子窗口的屏幕绝对位置实体，默认为(-1,-1)
      /// </summary>
      private Point _ScreenPosition = new Point(-1, -1);

      /// <summary>
      /// 构造函数
      /// </summary>
      public ChildWindowSave() {
         // Captured once here; when true, UserControl_Loaded creates no window, so the content
         // stays inside the control.
         IsDesignMode = DesignerProperties.GetIsInDesignMode(this);
         this.InitializeComponent();
         // Height and Width here are this class's own properties, which hide the FrameworkElement
         // ones. Their values after InitializeComponent (NaN unless the markup set them) are
         // copied to the base so the control's layout size starts out matching. Later changes only
         // size the child window through AdjustWindow.
         base.Height = this.Height;
         base.Width = this.Width;
         this.Background = Brushes.Transparent; //强制Root根为透明背景。
      }

      /// <summary>
      /// 当Child Window加载时创建子窗口
      /// </summary>
      private void UserControl_Loaded(object sender, RoutedEventArgs e) {
         // The null check stops a second Loaded, such as after the control is removed and re-added
         // to the tree, from creating another window and hooking the parent events twice.
         if (!this.IsDesignMode && this.Window == null) {
            object content = this.Content;
            // The content is detached first because a WPF element can have only one logical
            // parent, and the new window cannot take it while this control still holds it.
            this.Content = null;
            // Visibility, Opacity and SizeToContent are copied once here, and later changes arrive
            // through DoBaseVisibility, DoBaseOpacity and AdjustWindow. Because DataContext is
            // this control, bindings inside the moved content resolve against its properties.
            this.Window = new System.Windows.Window {
                  WindowStyle = WindowStyle.None,
                  AllowsTransparency = true,
                  Background = this.Background,
                  Foreground = this.Foreground,
                  Visibility = this.Visibility,
                  Opacity = this.Opacity,
                  ShowInTaskbar = false,
                  ResizeMode = ResizeMode.NoResize,
                  SizeToContent = this.SizeToContent,
                  Content = content,
                  DataContext = this,
               };
            // GetWindow returns null when the control is not inside a Window. The owner is then
            // null and no parent events are hooked, so only SizeChanged and property changes move
            // the child window.
            this.ParentWindow = System.Windows.Window.GetWindow(this);
            this.Window.Owner = this.ParentWindow;
            if (this.ParentWindow != null) {
               this.ParentWindow.LocationChanged += this.ParentWindowOnLocationChanged;
               this.ParentWindow.LayoutUpdated += this.ParentWindowOnLayoutUpdated;
            }
         }
      }

      /// <summary>
      /// 调整子窗口在父窗口内的位置
      /// </summary>
      private void AdjustWindow() {
         // The flag makes a call that arrives while an adjustment is still running return at once
         // instead of nesting. The finally block clears it even when a step throws.
         if (!this.InAdjustWindow) {
            try {
               this.InAdjustWindow = true;
               // The PresentationSource getter caches only a non-null result, so each call retries
               // the lookup until the child window has a source, and does nothing else until then.
               if (this.PresentationSource?.CompositionTarget != null) {
                  // PointToScreen gives device pixels, and TransformFromDevice turns them into the
                  // device-independent units that Left and Top use. At 150% scaling, a corner at
                  // device (300, 150) becomes (200, 100), and with OffsetLeft 10 and OffsetTop 5
                  // the window lands at (210, 105).
                  Point point0 = this.PointToScreen(new Point(0, 0));
                  Point point = this.PresentationSource.CompositionTarget.TransformFromDevice.Transform(point0);
                  // Stored without the offsets, so ScreenPosition reports the control's corner,
                  // not the window's.
                  this._ScreenPosition = point;

                  this.Window.Left = point.X + this.OffsetLeft;
                  this.Window.Top = point.Y + this.OffsetTop;

                  SizeToContent sizeToContent = this.SizeToContent;
                  // Only the dimensions that the mode leaves manual are copied: Manual copies
                  // both, Height copies Width, Width copies Height, and WidthAndHeight copies
                  // neither.
                  switch (sizeToContent) {
                     case SizeToContent.Manual:
                        this.Window.Height = this.Height;
                        this.Window.Width = this.Width;
                        break;
                     case SizeToContent.Height:
                        this.Window.Width = this.Width;
                        break;
                     case SizeToContent.Width:
                        this.Window.Height = this.Height;
                        break;
                  }
                  // Applied after the explicit sizes, so this control's mode is the last sizing
                  // setting the window receives.
                  this.Window.SizeToContent = sizeToContent;
               }
            } catch {
               //ignored
            } finally {
               this.InAdjustWindow = false;
            }
         }
      }

      /// <summary>
      /// 当Dependency属性OffsetProperty的值产生变化时调用此方法二次调整窗口
      /// </summary>
      private static void OffsetPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
         // OffsetTop, OffsetLeft, Height and Width all share this callback, so changing any of
         // them repositions and resizes the window at once. Before the window exists the call has
         // no effect.
         if (d is ChildWindowSave cw) cw.AdjustWindow();
      }

      /// <summary>
      /// 当Dependency属性SizeToContentProperty的值产生变化时调用此方法
      /// </summary>
      private static void SizeToContentPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
         if (d is ChildWindowSave cw && e.NewValue is SizeToContent content) cw.SizeToContent = content;
      }

      /// <summary>
      /// 当Dependency属性VisibilityProperty的值产生变化时调用此方法控制子窗口的可见性
      /// </summary>
      private static void VisibilityPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
         if (d is ChildWindowSave cw && e.NewValue is Visibility visibility) cw.DoBaseVisibility(visibility);
      }

      /// <summary>
      /// 执行可见调整，同时作用于子窗口和控件自身
      /// </summary>
      private void DoBaseVisibility(Visibility visibility) {
         // Before UserControl_Loaded the window is null, so only the base visibility changes; the
         // window later starts from the value copied when it is created.
         if (this.Window != null) this.Window.Visibility = visibility;
         base.Visibility = visibility;
      }

      /// <summary>
      /// 将透明度限制在0到1之间
      /// </summary>
      private static object CoerceValueCallback(DependencyObject d, object basevalue) {
         // For example, 1.5 becomes 1.0, -0.2 becomes 0 and 0.4 stays; NaN fails both comparisons
         // and passes unchanged.
         if (d is ChildWindowSave && basevalue is double value) {
            if (value < 0) value = 0;
            else if (value > 1) value = 1.0;
            return value;
         }
         return basevalue;
      }

      /// <summary>
      /// 当Opacity调整时执行
      /// </summary>
      /// <param name="opacity">透明度</param>
      private void DoBaseOpacity(double opacity) {
         if (this.Window != null) this.Window.Opacity = opacity;
         base.Opacity = opacity;
      }

      /// <summary>
      /// 当值调用时，来执行对应的透明度变更。
      /// </summary>
      private static void OpacityPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
         if (d is ChildWindowSave cw && e.NewValue is double) cw.DoBaseOpacity((double)e.NewValue);
      }

      /// <summary>
      /// 当父窗口的位置被改变时也相对调整Child window的位置
      /// </summary>
      private void ParentWindowOnLocationChanged(object sender, EventArgs e) {
         this.AdjustWindow();
      }

      /// <summary>
      /// 当Child Window元素大小改变时，同样相对调整Child window的位置
      /// </summary>
      private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e) {
         AdjustWindow();
      }

      /// <summary>
      /// 当父窗口的布局更新时调整Child window的位置
      /// </summary>
      private void ParentWindowOnLayoutUpdated(object sender, EventArgs e) {
         // LayoutUpdated fires after layout passes in the parent, so the window stays aligned when
         // the control moves inside the parent without the parent window itself moving.
         this.AdjustWindow();
      }

      #region Dependency属性键定义

      /// <summary>
      /// 子窗口的高度。
      /// </summary>
      public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(ChildWindowSave),
         new FrameworkPropertyMetadata(double.NaN, OffsetPropertyChangedCallback));

      /// <summary>
      /// 子窗口的宽度。
      /// </summary>
      public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(ChildWindowSave),
         new FrameworkPropertyMetadata(double.NaN, OffsetPropertyChangedCallback));

      /// <summary>
      /// 子窗口相对于控件左上角的顶部偏移量。
      /// </summary>
      public static readonly DependencyProperty OffsetTopProperty = DependencyProperty.Register("OffsetTop", typeof(double), typeof(ChildWindowSave),
         new FrameworkPropertyMetadata(0.0, OffsetPropertyChangedCallback));

      /// <summary>
      /// 子窗口相对于控件左上角的左侧偏移量。
      /// </summary>
      public static readonly DependencyProperty OffsetLeftProperty = DependencyProperty.Register("OffsetLeft", typeof(double), typeof(ChildWindowSave),
         new FrameworkPropertyMetadata(0.0, OffsetPropertyChangedCallback));

      /// <summary>
      /// 相对于内容的大小计算子窗口的大小属性。
      /// </summary>
      public static readonly DependencyProperty SizeToContentProperty = DependencyProperty.Register("SizeToContent", typeof(SizeToContent), typeof(ChildWindowSave),
         new FrameworkPropertyMetadata(SizeToContent.Manual, SizeToContentPropertyChangedCallback));

      /// <summary>
      /// 子窗口的透明度属性，从xaml定义。
      /// </summary>
      public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(ChildWindowSave),
         new FrameworkPropertyMetadata(1.0, OpacityPropertyChangedCallback, CoerceValueCallback));

      /// <summary>
      /// 子窗口的可见性属性
      /// </summary>
      public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(ChildWindowSave),
         new FrameworkPropertyMetadata(Visibility.Visible, VisibilityPropertyChangedCallback));

      #endregion

      #region CLR属性

      /// <summary>
      /// 子窗口的高度。
      /// </summary>
      [Category("Layout")]
      public new double Height {
         get { return (double)this.GetValue(HeightProperty); }
         set { this.SetValue(HeightProperty, value); }
      }

      /// <summary>
      /// 子窗口相对于控件左上角的左侧偏移量。
      /// </summary>
      [Category("Layout")]
      public double OffsetLeft {
         get { return (double)this.GetValue(OffsetLeftProperty); }
         set { this.SetValue(OffsetLeftProperty, value); }
      }

      [Category("Layout")]
      public double OffsetTop {
         get { return (double)this.GetValue(OffsetTopProperty); }
         set { this.SetValue(OffsetTopProperty, value); }
      }

      /// <summary>
      /// Hides FrameworkElement.Opacity; the clamped value is applied to both the base and the
      /// child window.
      /// </summary>
      [Category("Appearance")]
      public new double Opacity {
         get { return (double)this.GetValue(OpacityProperty); }
         set { this.SetValue(OpacityProperty, value); }
      }

      /// <summary>
      /// Changing this does not run AdjustWindow; the new mode reaches the window on the next
      /// adjustment.
      /// </summary>
      [Category("Options")]
      public SizeToContent SizeToContent {
         get { return (SizeToContent)this.GetValue(SizeToContentProperty); }
         set { this.SetValue(SizeToContentProperty, value); }
      }

      [Category("Appearance")]
      public new Visibility Visibility {
         get { return (Visibility)this.GetValue(VisibilityProperty); }
         set { this.SetValue(VisibilityProperty, value); }
      }

      /// <summary>
      /// Hides FrameworkElement.Width; it reaches the base only in the constructor and afterwards
      /// sizes the child window.
      /// </summary>
      [Category("Layout")]
      public new double Width {
         get { return (double)this.GetValue(WidthProperty); }
         set { this.SetValue(WidthProperty, value); }
      }

      #endregion
   }
}
