/*
 * Code-behind for the server time view; its constructor only loads the XAML-defined components.
 */
using System.Windows;
using System.Windows.Controls;

namespace ViewModels._Diagnostics.ServerTime {
    public partial class Time {
        #region --  Public  --

        /// <summary>
        /// Constructor
        /// </summary>
        public Time() {
            InitializeComponent();
        }
        #endregion --  Public  --

    }
}
