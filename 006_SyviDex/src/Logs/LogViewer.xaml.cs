using System.Windows;
using System.Windows.Controls;
using Protocol.Data;

namespace SyviDex.Logs
{
    /// <summary>
    /// Audit-log search: date range, key and local/UTC switch over LogViewerModel, with the
    /// entries found.
    /// </summary>
    public partial class LogViewer : UserControl
    {
        private LogViewerModel Model => (LogViewerModel)Root.DataContext;

        public LogViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The log the search button looks in; the page that holds the viewer names it.
        /// </summary>
        public LOG Log { get => Model.Log; set => Model.Log = value; }

        /// <summary>
        /// Searches the given log; a key, when given, replaces the one in the key box.
        /// </summary>
        public void GetLog(string key = null, LOG log = LOG.TRIP)
        {
            var M = Model;
            M.Log = log;
            if (key != null)
                M.Key = key;
            M.Execute_Search();
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            Model.Execute_Search();
        }
    }
}
