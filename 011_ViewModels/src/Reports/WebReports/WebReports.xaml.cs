/*
 * Code-behind for a WPF page that shows HTML reports in a WebView2 and passes the user's filter
 * choices into WebReportsModel. The model comes from Root's DataContext and is also set as the
 * page's DataContext. The model reports each generated HTML file through the OnPageAvailable
 * callback, which points the browser at that file. The date, status, truck and company controls
 * write their selections straight into model properties. Status text is turned into a STATUS value
 * by replacing spaces with underscores.
 */
using Microsoft.Web.WebView2.Wpf;
using Protocol.Data;
using System;
using System.Windows.Controls;

namespace ViewModels.Reports.WebReports
{
    public partial class WebReports : Page
    {
        /// <summary>
        /// This is the same instance as Root.DataContext, captured once in the constructor; the
        /// handlers below write filter values into it.
        /// </summary>
        private readonly WebReportsModel Model;

        public WebReports()
        {
            InitializeComponent();
            Model = (WebReportsModel)Root.DataContext;
            // The page carries the model too, so an argument passed when the program is opened
            // (a shipment id) reaches OnArgumentChange.
            DataContext = Model;
            // Starts WebView2 initialization without awaiting it; null selects the default
            // environment.
            WebView2.EnsureCoreWebView2Async(null);

            // The model passes the full path of a generated HTML file. If building the Uri fails,
            // the error goes to the console and the browser keeps its current page.
            Model.OnPageAvailable = (htmlFileName) =>
            {
                try
                {
                    WebView2.Source = new Uri("file://" + htmlFileName);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            };
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Root.DataContext is WebReportsModel && sender is DatePicker dp)
            {
                // Clearing the date picker leaves DateFrom at its last value.
                if (dp.SelectedDate is not null)
                {
                    Model.DateFrom = dp.SelectedDate.Value;
                }
            }
        }

        private void DatePicker_SelectedDateChanged_1(object sender, SelectionChangedEventArgs e)
        {
            if (Root.DataContext is WebReportsModel && sender is DatePicker dp)
            {
                // Clearing the date picker leaves DateTo at its last value.
                if (dp.SelectedDate is not null)
                {
                    Model.DateTo = dp.SelectedDate.Value;
                }
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb && Root.DataContext is WebReportsModel model)
            {
                if (cb.SelectedIndex > -1)
                {
                    string s = (string)cb.SelectedItem;
                    // Item text is matched to a STATUS name, so "A B" becomes "A_B". Enum.Parse is
                    // case-sensitive here and throws if no member matches.
                    if (s.IndexOf(" ") > -1) s = s.Replace(" ", "_");
                    STATUS lf = (STATUS)Enum.Parse(typeof(STATUS), s);
                    model.SelectedStartStatus = lf;
                }
            }
        }
        
        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb && Root.DataContext is WebReportsModel model)
            {
                if (cb.SelectedIndex > -1)
                {
                    string s = (string)cb.SelectedItem;
                    // Uses the same text-to-STATUS conversion as the start-status handler, but
                    // sets the end status.
                    if (s.IndexOf(" ") > -1) s = s.Replace(" ", "_");
                    STATUS lf = (STATUS)Enum.Parse(typeof(STATUS), s);
                    model.SelectedEndStatus = lf;
                }
            }
        }
        private void ComboBox_SelectionChanged_truck(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb && Root.DataContext is WebReportsModel model)
            {
                // A cleared selection passes null through as the truck.
                model.SelectedTruck = (string)cb.SelectedItem;
            }
        }
        private void ComboBox_SelectionChanged_2(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb && Root.DataContext is WebReportsModel model)
            {
                model.CompanyName = (string)cb.SelectedItem;
            }
        }
    }
}
