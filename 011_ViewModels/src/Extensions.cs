/*
 * Extension methods that hand a page or view model to the main window model's CloseProgram, and do
 * nothing while no main window model can be found.
 */
using System.Windows.Controls;
using XamlViewModel.Wpf;

namespace ViewModels {
    public static class Extensions {

        public static void Close(this Page page) => Globals.DataContext.MainDataContext?.CloseProgram(page);

        public static void CloseModel(this ViewModelBase model) => Globals.DataContext.MainDataContext?.CloseProgram(model);

        public static void ClosePage(this Page page) => Globals.DataContext.MainDataContext?.CloseProgram(page);
    }
}
