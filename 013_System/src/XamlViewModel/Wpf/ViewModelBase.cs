/*
 * Base view model for WPF with shared static helpers: a cached designer-mode flag, the current
 * application's dispatcher, the entry assembly's product name, and an overridable empty hook for
 * argument changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.RuntimeHelpers;

using Utils;

namespace XamlViewModel.Wpf {
  public class ViewModelBase : XamlViewModelBase {

    public static bool IsInDesignMode {
      get {
        // The designer check runs only on the first read, and later reads return the cached flag.
        if (HaveInDesignMode) return _IsInDesignMode;
        HaveInDesignMode = true;
        _IsInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
        return _IsInDesignMode;
      }
    } static bool _IsInDesignMode;
    static bool HaveInDesignMode;

    public static Dispatcher Dispatcher {
      get => Application.Current.Dispatcher;
    }

    protected override string ProductName {
      get {
        // Looked up again while empty or null, and throws when there is no entry assembly.
        if (_ProductName.IsNullOrEmpty()) _ProductName = ((Assembly.GetEntryAssembly() ?? throw new InvalidOperationException())
          .GetCustomAttributes(typeof(AssemblyProductAttribute))
          .SingleOrDefault() as AssemblyProductAttribute)?.Product;
        return _ProductName;
      }
    } static string _ProductName = "";

    public virtual void OnArgumentChange(object arg) { }
  }
}
