/*
 * Wraps any UI element in a border that can show an error state. The content becomes ErrorBorder's
 * child, and its own background is set aside so the border paints behind it. InError switches the
 * border between the error colours and that saved background, while HasErrorMessage and InError
 * together decide whether the message box is visible, hidden or collapsed. SetErrorBackGround
 * derives the message text colour and the pale error background from ErrorBrush; it runs in the
 * constructor and again whenever the brush changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using WindowsUtils;

namespace EvveRen.Validation {
	public partial class Validator {

		/// <summary>
		/// Hides the inherited Content, so setting it goes through the callback below, which places
		/// the element inside ErrorBorder.
		/// </summary>
		public new UIElement Content {
			get => (UIElement)GetValue(ContentProperty);
			set => SetValue(ContentProperty, value);
		}

		// Using a DependencyProperty as the backing store for Content.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(Validator), new FrameworkPropertyMetadata(null, ContentPropertyChangedCallback) );

		private static void ContentPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is Validator validator && e.NewValue is UIElement content) {
				validator.ErrorBorder.Child = content;

				// The content's background is saved and then made transparent so the border's
				// background shows through. Element types not listed save Transparent.
				Brush SaveBackground;
				switch (content) {
					case Control c:
						SaveBackground = c.Background;
						c.Background = Brushes.Transparent;
						break;
					case Border b:
						SaveBackground = b.Background;
						b.Background = Brushes.Transparent;
						break;
					case Grid g:
						SaveBackground = g.Background;
						g.Background = Brushes.Transparent;
						break;
					case Panel p:
						SaveBackground = p.Background;
						p.Background = Brushes.Transparent;
						break;
					default:
						SaveBackground = Brushes.Transparent;
						break;
				}

				validator.SaveBackground = SaveBackground;
				validator.ErrorBorder.UpdateLayout();
			}
		}

		// Using a DependencyProperty as the backing store for ErrorMessage.
		[Category("Options")]
		public string ErrorMessage {
			get => (string)GetValue(ErrorMessageProperty);
			set => SetValue(ErrorMessageProperty, value);
		}

		public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(Validator), new FrameworkPropertyMetadata("", ErrorMessagePropertyChangedCallback));

		private static void ErrorMessagePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is Validator validator && e.NewValue is string errorMessage) {
				validator.ErrorMessageTextBox.Text = errorMessage;
			}
		}

		// Using a DependencyProperty as the backing store for HasErrorMessage.
		[Category("Options")]
		public bool HasErrorMessage {
			get => (bool)GetValue(HasErrorMessageProperty);
			set => SetValue(HasErrorMessageProperty, value);
		}

		public static readonly DependencyProperty HasErrorMessageProperty = DependencyProperty.Register("HasErrorMessage", typeof(bool), typeof(Validator), new FrameworkPropertyMetadata(false, HasErrorMessagePropertyChangedCallback));

		private static void HasErrorMessagePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is Validator validator) {
				// Visible only when also in error. Hidden keeps the space reserved, so the layout
				// does not shift when the error toggles. Collapsed is used when no message is
				// wanted.
				if (e.NewValue is bool hasErrorMessage)
					validator.ErrorMessageTextBox.Visibility = hasErrorMessage ? (validator.InError ? Visibility.Visible : Visibility.Hidden) : Visibility.Collapsed;
			}
		}

		// Using a DependencyProperty as the backing store for ErrorBrush.
		[Category("Brush")]
		public Brush ErrorBrush {
			get => (Brush)GetValue(ErrorBrushProperty);
			set => SetValue(ErrorBrushProperty, value);
		}

		/// <summary>
		/// The default is LightCoral. WPF does not run the changed callback for a default value, so
		/// the constructor calls SetErrorBackGround itself.
		/// </summary>
		public static readonly DependencyProperty ErrorBrushProperty = DependencyProperty.Register("ErrorBrush", typeof(Brush), typeof(Validator), new FrameworkPropertyMetadata(Brushes.LightCoral, ErrorBrushPropertyChangedCallback));

		private static void ErrorBrushPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is Validator validator && e.NewValue is Brush brush) {
				// Recomputes the text colour and pale background from the new brush before the
				// border takes it while in error.
				validator.SetErrorBackGround();
				if (validator.InError) {
					validator.ErrorBorder.BorderBrush = brush;
					validator.ErrorBorder.Background = validator.ErrorBackground;
				}
			}
		}

		// Using a DependencyProperty as the backing store for InError
		[Category("Options")]
		public bool InError {
			get => (bool)GetValue(InErrorProperty);
			set => SetValue(InErrorProperty, value);
		}

		public static readonly DependencyProperty InErrorProperty = DependencyProperty.Register("InError", typeof(bool), typeof(Validator), new FrameworkPropertyMetadata(false, InErrorPropertyChangedCallback));

		/// <summary>
		/// ErrorBackground holds the pale brush derived from ErrorBrush. SaveBackground holds the
		/// content's original background, captured in the Content callback.
		/// </summary>
		private Brush ErrorBackground = null;
		private Brush SaveBackground = null;

		private static void InErrorPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is Validator validator) {
				if (e.NewValue is bool inerror) {
					var border = validator.ErrorBorder;
					var hasErrorMessage = validator.HasErrorMessage;
					if (inerror) {
						border.Background = validator.ErrorBackground;
						border.BorderBrush = validator.ErrorBrush;
						validator.ErrorMessageTextBox.Visibility = hasErrorMessage ? Visibility.Visible : Visibility.Collapsed;
					}
					else {
						// When not in error, the border takes the content's original background,
						// so the wrapped element keeps its usual look.
						border.Background = validator.SaveBackground;
						border.BorderBrush = Brushes.Transparent;
						validator.ErrorMessageTextBox.Visibility = hasErrorMessage ? Visibility.Hidden : Visibility.Collapsed;
					}
					border.UpdateLayout();
				}
			}
		}

		private struct ErrorStruct
		{
			public Color Color;
		}

		#region Shading

		/// <summary>
		/// A fully transparent colour returns the shared Transparent brush without calling
		/// MakeColorLighter.
		/// </summary>
		private static Brush Shading(float adjust, ref ErrorStruct c) => c.Color == Colors.Transparent ? Brushes.Transparent : new SolidColorBrush(c.Color.MakeColorLighter(adjust));

		#endregion

		#region Constructor(s)  

		/// <summary>
		/// InitializeComponent must come first, because SetErrorBackGround writes to
		/// ErrorMessageTextBox, which exists only after the XAML has loaded.
		/// </summary>
		public Validator() {
			InitializeComponent();
			SetErrorBackGround();
		}

		private void SetErrorBackGround() {
			// Only a SolidColorBrush has a single colour to shade. For any other brush, the text
			// box and ErrorBackground keep their earlier values.
			if (ErrorBrush is SolidColorBrush sb) {
				var errorStruct = new ErrorStruct {Color = sb.Color,};

				var errorBSB = sb;
				ErrorMessageTextBox.BorderBrush = errorBSB;

				ErrorMessageTextBox.Foreground = Shading(adjust: -0.5F, c: ref errorStruct);
				ErrorBackground = Shading(adjust: 0.8F, c: ref errorStruct);
			}
		}

		#endregion
	}
}
