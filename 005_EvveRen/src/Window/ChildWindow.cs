using System;
using System.ComponentModel;
using System.Windows;

namespace EvveRen.Window {
   /// <summary>
   /// A borderless window that floats at the screen position of an element (Owner) plus
   /// OffsetLeft/OffsetTop, and follows it when the element's window moves or lays out again;
   /// used as the drop-down of LookupComboBoxBase. It is shown without taking activation, so
   /// typing stays in the owner's window.
   /// </summary>
   public class ChildWindow : System.Windows.Window {
      private FrameworkElement _Owner;
      private System.Windows.Window ParentWindow;
      private bool InAdjustWindow;

      public ChildWindow() {
         WindowStyle = WindowStyle.None;
         ResizeMode = ResizeMode.NoResize;
         ShowInTaskbar = false;
         ShowActivated = false;
      }

      /// <summary>
      /// The element the window is placed against. Hides Window.Owner: the owner window is the
      /// one holding this element.
      /// </summary>
      public new FrameworkElement Owner {
         get => _Owner;
         set {
            _Owner = value;
            // Joined to the element's window once the element is loaded, so this window closes
            // with it even if it was never shown.
            if (value != null) value.Loaded += (_, _) => JoinParentWindow();
            AdjustWindow();
         }
      }

      public static readonly DependencyProperty OffsetTopProperty = DependencyProperty.Register("OffsetTop", typeof(double), typeof(ChildWindow),
         new FrameworkPropertyMetadata(0.0, OffsetPropertyChangedCallback));

      public static readonly DependencyProperty OffsetLeftProperty = DependencyProperty.Register("OffsetLeft", typeof(double), typeof(ChildWindow),
         new FrameworkPropertyMetadata(0.0, OffsetPropertyChangedCallback));

      [Category("Layout")]
      public double OffsetTop {
         get => (double)GetValue(OffsetTopProperty);
         set => SetValue(OffsetTopProperty, value);
      }

      [Category("Layout")]
      public double OffsetLeft {
         get => (double)GetValue(OffsetLeftProperty);
         set => SetValue(OffsetLeftProperty, value);
      }

      private static void OffsetPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
         if (d is ChildWindow cw) cw.AdjustWindow();
      }

      /// <summary>
      /// Places the window at Owner and shows it.
      /// </summary>
      public new void Show() {
         JoinParentWindow();
         AdjustWindow();
         base.Show();
      }

      /// <summary>
      /// Makes the window holding Owner this window's owner, so this window stays in front of it
      /// and closes with it, and follows that window's moves and layout passes.
      /// </summary>
      private void JoinParentWindow() {
         var parent = _Owner != null ? System.Windows.Window.GetWindow(_Owner) : null;
         if (ReferenceEquals(parent, ParentWindow)) return;
         if (ParentWindow != null) {
            ParentWindow.LocationChanged -= ParentWindowOnChanged;
            ParentWindow.LayoutUpdated -= ParentWindowOnChanged;
         }
         ParentWindow = parent;
         if (parent != null) {
            base.Owner = parent;
            parent.LocationChanged += ParentWindowOnChanged;
            parent.LayoutUpdated += ParentWindowOnChanged;
         }
      }

      private void ParentWindowOnChanged(object sender, EventArgs e) {
         if (IsVisible) AdjustWindow();
      }

      /// <summary>
      /// Moves the window to Owner's top-left corner on screen plus the offsets. PointToScreen
      /// gives device pixels, while Left/Top are device-independent units.
      /// </summary>
      private void AdjustWindow() {
         if (InAdjustWindow || _Owner == null) return;
         try {
            InAdjustWindow = true;
            if (PresentationSource.FromVisual(_Owner)?.CompositionTarget is { } target) {
               Point point = target.TransformFromDevice.Transform(_Owner.PointToScreen(new Point(0, 0)));
               Left = point.X + OffsetLeft;
               Top = point.Y + OffsetTop;
            }
         } finally {
            InAdjustWindow = false;
         }
      }
   }
}
