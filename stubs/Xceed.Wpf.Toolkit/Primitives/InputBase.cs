// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit), written from its callers in this project: the base
// of its inputs, a bordered text box whose Text the callers test for emptiness.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>
    /// A bordered text box. Text is what the box shows; AllowTextInput false makes it read-only. Focus given to
    /// the control goes on to the text box, and Background paints the whole box.
    /// </summary>
    public abstract class InputBase : ContentControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(InputBase),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((InputBase)d).OnTextChanged((string)e.NewValue)));

        public static readonly DependencyProperty AllowTextInputProperty = DependencyProperty.Register(
            nameof(AllowTextInput), typeof(bool), typeof(InputBase),
            new PropertyMetadata(true, (d, e) => ((InputBase)d).TextBox.IsReadOnly = !(bool)e.NewValue));

        static InputBase()
        {
            BackgroundProperty.OverrideMetadata(typeof(InputBase), new FrameworkPropertyMetadata(SystemColors.WindowBrush));
            IsTabStopProperty.OverrideMetadata(typeof(InputBase), new FrameworkPropertyMetadata(false));
        }

        protected readonly TextBox TextBox = new TextBox
        {
            BorderThickness = new Thickness(0),
            Background = null,
            VerticalContentAlignment = VerticalAlignment.Center
        };

        /// <summary>
        /// Parts docked on the right of the text box (buttons) are added here.
        /// </summary>
        protected readonly DockPanel Panel = new DockPanel();

        protected InputBase()
        {
            TextBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Text))
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            var border = new Border { BorderBrush = SystemColors.ControlDarkBrush, BorderThickness = new Thickness(1), Child = Panel };
            border.SetBinding(Border.BackgroundProperty, new Binding(nameof(Background)) { Source = this });
            Panel.Children.Add(TextBox);
            Content = border;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool AllowTextInput
        {
            get => (bool)GetValue(AllowTextInputProperty);
            set => SetValue(AllowTextInputProperty, value);
        }

        /// <summary>
        /// Adds a part on the right, before those added earlier.
        /// </summary>
        protected void AddRight(UIElement part)
        {
            DockPanel.SetDock(part, Dock.Right);
            Panel.Children.Insert(0, part);
        }

        protected virtual void OnTextChanged(string text)
        {
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (ReferenceEquals(e.NewFocus, this))
                TextBox.Focus();
        }
    }
}
