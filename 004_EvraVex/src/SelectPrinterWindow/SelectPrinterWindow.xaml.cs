/*
 * Lets the user pick one printer from the list held by the owning SelectPrinter and reports the
 * choice. The ShowDialog overload wraps each available printer in a SelectedPrinter, pre-checks
 * the one whose name matches the current printer, binds the list and shows the window modally.
 * Radio button clicks, made directly or through a click on a row's DockPanel, keep only one
 * printer checked, track it in CurrentPrinter and enable OK only while something is checked. OK
 * sets the dialog result to true; Close and Cancel set it to false.
 */
using EvraVex.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EvraVex.SelectPrinterWindow
{
    /// <summary>
    /// Interaction logic for SelectPrinterWindow.xaml
    /// </summary>
    public partial class SelectPrinterWindow
    {
        /// <summary>
        /// Shared placeholder returned when the dialog is not confirmed, and the starting value of
        /// CurrentPrinter.
        /// </summary>
        private static readonly SelectedPrinter NoPrinter = new SelectedPrinter { Name = "No printer selected" };
        private readonly SelectPrinter MyOwner;
        private string CurrentPrinterName;

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register
            (nameof(Title), typeof(string), typeof(SelectPrinterWindow), 
                new PropertyMetadata("Select Printer"));

        public static readonly DependencyProperty TitleBackgroundProperty = DependencyProperty.Register
            (nameof(TitleBackground), typeof(Brush), typeof(SelectPrinterWindow), 
                new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty TitleForegroundProperty = DependencyProperty.Register
            (nameof(TitleForeground), typeof(Brush), typeof(SelectPrinterWindow),
                new PropertyMetadata(Brushes.Black));

        public string Title
        {
            get => (string) GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Brush TitleBackground
        {
            get => (Brush)GetValue(TitleBackgroundProperty);
            set => SetValue(TitleBackgroundProperty, value);
        }

        public Brush TitleForeground
        {
            get => (Brush)GetValue(TitleForegroundProperty);
            set => SetValue(TitleForegroundProperty, value);
        }

        private bool OkEnabled
        {
            set => OkButton.IsEnabled = value;
        }

        public ObservableCollection<SelectedPrinter> AvailablePrinters { get; private set; }
        
        /// <summary>
        /// Returns the chosen printer and true when OK closed the dialog, otherwise NoPrinter and
        /// false; a null dialog result also counts as false.
        /// </summary>
        public (PrinterInfo Selected, bool Changed) ShowDialog(string currentPrinterName)
        {
            CurrentPrinterName = currentPrinterName.Trim();
            AvailablePrinters = new ObservableCollection<SelectedPrinter>
                (MyOwner.AvailablePrinters.Select(P => new SelectedPrinter(P, CurrentPrinterName)));
            // Only the first printer with a matching name is marked, and CurrentPrinter records it
            // so that it is returned if OK is pressed without another click.
            foreach (var p in AvailablePrinters)
            {
                if (p.Name != currentPrinterName)
                    continue;

                p.Selected = true;
                CurrentPrinter = p;
                break;
            }

            PrinterListBox.ItemsSource = AvailablePrinters;
            var result = ShowDialog(); 
            var dialogResult = result.GetValueOrDefault(false);
            if (dialogResult)
                CurrentPrinterName = CurrentPrinter.Name;
            return (dialogResult ? CurrentPrinter : NoPrinter, dialogResult);
        }

        private SelectedPrinter CurrentPrinter = NoPrinter;

        public SelectPrinterWindow(SelectPrinter myOwner)
        {
            MyOwner = myOwner;
            InitializeComponent();
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadioButton radioButton))
                return;

            // DockPanel_MouseDown calls this handler with a null event argument, so it may be null
            // here.
            if (e != null)
                e.Handled = true;

            var checkedStatus = radioButton.IsChecked.GetValueOrDefault(false);
            var printer = (SelectedPrinter) radioButton.Tag;
            // Keeps the list box selection on the clicked row.
            _ = PrinterListBox.SelectedItem = printer;
            if (checkedStatus)
            {
                CurrentPrinter = printer;
                // Checking one radio button clears the Selected flag on every other printer, which
                // leaves a single choice across the list.
                foreach (var p in AvailablePrinters)
                {
                    if (p != printer)
                        p.Selected = false;
                }
                OkEnabled = true;
            }
            else
                OkEnabled = false;
        }
     
        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is DockPanel dockPanel))
                return;
            e.Handled = true;
            // Toggling the RadioButton that FindChild returns, then running the click handler,
            // makes a click anywhere on the row act like a click on its button.
            if (!(dockPanel.FindChild<RadioButton>() is { } radioButton))
                return;
            radioButton.IsChecked = !radioButton.IsChecked;

            RadioButton_Click(radioButton, null);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Dragging from this panel moves the window.
        /// </summary>
        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();
    }
}
