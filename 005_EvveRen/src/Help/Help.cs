using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvveRen
{
    /// <summary>
    /// The page's help: Show() opens HelpUri in the default browser. HelpUri is bound to the
    /// DataContext's HelpUri unless set on the control.
    /// </summary>
    public class Help : UserControl
    {
        public static readonly DependencyProperty HelpUriProperty = DependencyProperty.Register(
            "HelpUri", typeof(string), typeof(Help), new FrameworkPropertyMetadata(""));

        public string HelpUri
        {
            get => (string)GetValue(HelpUriProperty);
            set => SetValue(HelpUriProperty, value);
        }

        public Help()
        {
            SetBinding(HelpUriProperty, new Binding(nameof(HelpUri)));
        }

        public void Show()
        {
            var url = HelpUri;
            if (string.IsNullOrEmpty(url))
                return;

            try
            {
                Process.Start(url);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}
