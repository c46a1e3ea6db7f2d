/*
 * Wraps a UniversalFormsStyleWindow whose content is a Content.ScaleableContent, and exposes a
 * Scale value and a set of brush and option properties on the outer type. The constructor finds
 * the ScaleableContent once, and the Scale, SliderBackground and Content properties then pass each
 * change on to it through their callbacks. The other dependency properties only store values for
 * whatever reads or binds them. CanCloseApplication, SendMouseDown and PositionChanged pass
 * straight through to UWindow.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace EvveRen.Window {
   /// <summary>
   /// 包装窗口控件"UniversalFormsStyleWindow"的容器，
   ///       为其内容增加缩放功能。
   /// </summary>
   public partial class UniversalFormsStyleScalableWindow {
      /// <summary>
      /// This is null when the base content is not a UniversalFormsStyleWindow that holds a
      /// ScaleableContent. The three forwarding callbacks use it without a check, so the markup
      /// must provide that structure before Scale, SliderBackground or Content changes.
      /// </summary>
      private readonly Content.ScaleableContent ScaleableContent;
      public UniversalFormsStyleScalableWindow() {
         this.InitializeComponent();
         // base.Content is the inherited content set by this class's markup. The Content property
         // declared below is a separate dependency property that feeds the ScaleableContent
         // instead.
         this.ScaleableContent = (base.Content as UniversalFormsStyleWindow)?.Content as Content.ScaleableContent;
      }

      #region Dependency属性键定义

      /// <summary>
      /// 显示内容百分比进行倍数拉升或收缩的依赖属性。
      /// </summary>
      public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(UniversalFormsStyleScalableWindow),
         new FrameworkPropertyMetadata(1.0, ScalePropertyChangedCallback));

      /// <summary>
      /// 改变滑动画笔的属性。
      /// </summary>
      public static readonly DependencyProperty SliderBackgroundProperty = DependencyProperty.Register("SliderBackground", typeof(Brush), typeof(UniversalFormsStyleScalableWindow),
         new FrameworkPropertyMetadata(Brushes.LightBlue, SliderBackgroundPropertyChangedCallback));

      /// <summary>
      /// 缩放区域内显示的内容
      /// </summary>
      public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(UniversalFormsStyleScalableWindow),
         new FrameworkPropertyMetadata(null, ContentPropertyChangedCallback));

      /// <summary>
      /// 改变关闭不可用后，关闭窗口的控制的Hover笔刷的属性
      /// </summary>
      public static readonly DependencyProperty CloseDisableHoverProperty = DependencyProperty.Register("CloseDisableHover", typeof(Brush), typeof(UniversalFormsStyleScalableWindow),
         new FrameworkPropertyMetadata(Brushes.DimGray));

      /// <summary>
      /// 禁用关闭
      /// </summary>
      public static readonly DependencyProperty DisableCloseProperty = DependencyProperty.Register("DisableClose", typeof(bool), typeof(UniversalFormsStyleScalableWindow),
         new FrameworkPropertyMetadata(false));

      /// <summary>
      /// 系统图标设置属性
      /// </summary>
      public static readonly DependencyProperty IconImageSourceProperty = DependencyProperty.Register("IconImageSource", typeof(ImageSource), typeof(UniversalFormsStyleScalableWindow),
         new FrameworkPropertyMetadata(null));

      /// <summary>
      /// 显示工具栏的属性。
      /// </summary>
      public static readonly DependencyProperty IsToolBarVisibleProperty = DependencyProperty.Register("IsToolBarVisible", typeof(bool), typeof(UniversalFormsStyleScalableWindow),
         new FrameworkPropertyMetadata(true));

      /// <summary>
      /// Resize边缘属性
      /// </summary>
      public static readonly DependencyProperty ResizeBorderProperty = DependencyProperty.Register("ResizeBorder", typeof(Brush), typeof(UniversalFormsStyleScalableWindow),
         new FrameworkPropertyMetadata(Brushes.LawnGreen, FrameworkPropertyMetadataOptions.Inherits));

      /// <summary>
      /// 关闭悬浮时背景笔刷的属性
      /// </summary>
      public static readonly DependencyProperty SystemCloseHoverProperty = DependencyProperty.Register("SystemCloseHover", typeof(Brush), typeof(UniversalFormsStyleScalableWindow),
         new FrameworkPropertyMetadata(Brushes.Red));

      /// <summary>
      /// 改变系统图标区域背景笔刷的属性
      /// </summary>
      public static readonly DependencyProperty SystemIconsBackgroundProperty = DependencyProperty.Register("SystemIconsBackground", typeof(Brush), typeof(UniversalFormsStyleScalableWindow),
         new FrameworkPropertyMetadata(Brushes.LightBlue));

      /// <summary>
      /// 改变系统图标区域前景笔刷的属性
      /// </summary>
      public static readonly DependencyProperty SystemIconsForegroundProperty = DependencyProperty.Register("SystemIconsForeground", typeof(Brush), typeof(UniversalFormsStyleScalableWindow),
         new FrameworkPropertyMetadata(Brushes.White));

      /// <summary>
      /// 标题栏背景笔刷属性
      /// </summary>
      public static readonly DependencyProperty TitleBarBackgroundProperty = DependencyProperty.Register("TitleBarBackground", typeof(Brush), typeof(UniversalFormsStyleScalableWindow),
         new FrameworkPropertyMetadata(Brushes.LightBlue));

      /// <summary>
      /// 改变标题区域包含的末尾控件的属性
      /// </summary>
      public static readonly DependencyProperty TitleBarContentProperty = DependencyProperty.Register("TitleBarContent", typeof(object), typeof(UniversalFormsStyleScalableWindow),
         new FrameworkPropertyMetadata(null));

      /// <summary>
      /// 改变工具栏包含区的属性
      /// </summary>
      public static readonly DependencyProperty ToolBarContentProperty = DependencyProperty.Register("ToolBarContent", typeof(object), typeof(UniversalFormsStyleScalableWindow),
         new FrameworkPropertyMetadata(null));

      #endregion

      #region CLR属性

      /// <summary>
      /// 显示内容百分比进行倍数拉升或收缩的依赖属性。
      /// </summary>
      [Category("Appearance")]
      public double Scale {
         // The default 1.0 is never pushed to ScaleableContent, because a change callback runs
         // only when the value changes, so the inner control keeps its own scale until Scale is
         // set to another value. No range check happens here, so 0 or negative values are passed
         // on as they are.
         get { return (double)this.GetValue(ScaleProperty); }
         set { this.SetValue(ScaleProperty, value); }
      }

      /// <summary>
      /// 改变滑动条画笔的属性
      /// </summary>
      [Category("Brush")]
      public Brush SliderBackground {
         // As with Scale, the LightBlue default is not pushed; only later assignments reach the
         // inner slider.
         get { return (Brush)this.GetValue(SliderBackgroundProperty); }
         set { this.SetValue(SliderBackgroundProperty, value); }
      }

      /// <summary>
      /// 缩放区域内显示的内容
      /// </summary>
      [Category("Common")]
      public new object Content {
         // Hides the base Content, so setting it on this window places the value inside the
         // scalable area while the inherited content still holds the inner window.
         get { return this.GetValue(ContentProperty); }
         set { this.SetValue(ContentProperty, value); }
      }

      /// <summary>
      /// 改变关闭不可用后，关闭窗口的控制的Hover笔刷的属性
      /// </summary>
      [Category("Brush")]
      public Brush CloseDisableHover {
         get { return (Brush)this.GetValue(CloseDisableHoverProperty); }
         set { this.SetValue(CloseDisableHoverProperty, value); }
      }

      [Category("Options")]
      public bool CanCloseApplication {
         // This is not a dependency property, so it cannot be a binding target or be styled. It
         // keeps no value of its own and reads and writes UWindow directly.
         get => this.UWindow.CanCloseApplication;
         set => this.UWindow.CanCloseApplication = value;
      }

      /// <summary>
      /// 禁用关闭
      /// </summary>
      [Category("Options")]
      public bool DisableClose {
         // No callback is registered, so nothing in this class reacts to a change; the value is
         // only stored for bindings to read.
         get { return (bool)this.GetValue(DisableCloseProperty); }
         set { this.SetValue(DisableCloseProperty, value); }
      }

      [Category("Appearance")]
      public ImageSource IconImageSource {
         get { return (ImageSource)this.GetValue(IconImageSourceProperty); }
         set { this.SetValue(IconImageSourceProperty, value); }
      }

      [Category("Appearance")]
      public bool IsToolBarVisible {
         get { return (bool)this.GetValue(IsToolBarVisibleProperty); }
         set { this.SetValue(IsToolBarVisibleProperty, value); }
      }

      [Category("Brush")]
      public Brush ResizeBorder {
         // Registered with Inherits, so elements below this window that read ResizeBorderProperty
         // get this value unless they set their own.
         get { return (Brush)this.GetValue(ResizeBorderProperty); }
         set { this.SetValue(ResizeBorderProperty, value); }
      }

      [Category("Brush")]
      public Brush SystemCloseHover {
         get { return (Brush)this.GetValue(SystemCloseHoverProperty); }
         set { this.SetValue(SystemCloseHoverProperty, value); }
      }

      [Category("Brush")]
      public Brush SystemIconsBackground {
         get { return (Brush)this.GetValue(SystemIconsBackgroundProperty); }
         set { this.SetValue(SystemIconsBackgroundProperty, value); }
      }

      [Category("Brush")]
      public Brush SystemIconsForeground {
         get { return (Brush)this.GetValue(SystemIconsForegroundProperty); }
         set { this.SetValue(SystemIconsForegroundProperty, value); }
      }

      [Category("Brush")]
      public Brush TitleBarBackground {
         get { return (Brush)this.GetValue(TitleBarBackgroundProperty); }
         set { this.SetValue(TitleBarBackgroundProperty, value); }
      }

      [Category("Common")]
      public object TitleBarContent {
         get { return this.GetValue(TitleBarContentProperty); }
         set { this.SetValue(TitleBarContentProperty, value); }
      }

      [Category("Common")]
      public object ToolBarContent {
         get { return this.GetValue(ToolBarContentProperty); }
         set { this.SetValue(ToolBarContentProperty, value); }
      }

      #endregion

      #region 方法

      /// <summary>
      /// 当Scale依赖属性值改变时，更新子元素
      /// </summary>
      private static void ScalePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
         if (d is UniversalFormsStyleScalableWindow window && e.NewValue is double value) {
            // A Scale of 1.5 is passed on unchanged. The property is registered as double, so the
            // type test only guards the unboxing.
            window.ScaleableContent.Scale = value;
         }
      }

      /// <summary>
      /// 在SliderBackground依赖属性改变时更新滑块画笔
      /// </summary>
      private static void SliderBackgroundPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
         if (d is UniversalFormsStyleScalableWindow window && e.NewValue is Brush brush) {
            window.ScaleableContent.SliderBackground = brush;
         }
      }

      /// <summary>
      /// 在内容改变时调用
      /// </summary>
      private static void ContentPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
         if (d is UniversalFormsStyleScalableWindow window) {
            // Null is forwarded too, which empties the scalable area.
            window.ScaleableContent.Content = e.NewValue;
         }
      }

      /// <summary>
      /// Passes the mouse event to UWindow unchanged, so outside code can trigger UWindow's
      /// mouse-down handling through this wrapper.
      /// </summary>
      public void SendMouseDown(MouseEventArgs e) => this.UWindow.SendMouseDown(e);

      /// <summary>
      /// Handlers are attached to UWindow's event itself, so removal must pass the same delegate,
      /// and handlers see whatever sender UWindow raises.
      /// </summary>
      public event UniversalFormsStyleWindow.PositionChangedEvent PositionChanged {
         add => this.UWindow.PositionChanged += value;
         remove => this.UWindow.PositionChanged -= value;
      }

      #endregion
   }
}
