using System.Windows;
using Protocol.Data;
using System.ComponentModel;
using Utils;

namespace SyviDex.Staff
{
	public partial class StaffLookupComboBox
	{
    public static readonly DependencyProperty SelectedItemBackgroundProperty = DependencyProperty.Register("SelectedItemBackground", typeof(System.Windows.Media.Brush), typeof(StaffLookupComboBox), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.LightBlue));

    public static readonly DependencyProperty EvenRowBackgroundProperty = DependencyProperty.Register("EvenRowBackground", typeof(System.Windows.Media.Brush), typeof(StaffLookupComboBox), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.AliceBlue));

    public static readonly DependencyProperty OddRowBackgroundProperty = DependencyProperty.Register("OddRowBackground", typeof(System.Windows.Media.Brush), typeof(StaffLookupComboBox), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.LightGoldenrodYellow));

    [Category("Brush")]
    public System.Windows.Media.Brush SelectedItemBackground
    {
      get { return (System.Windows.Media.Brush)GetValue(SelectedItemBackgroundProperty); }
      set { SetValue(SelectedItemBackgroundProperty, value); }
    }

    [Category("Brush")]
    public System.Windows.Media.Brush EvenRowBackground
    {
      get { return (System.Windows.Media.Brush)GetValue(EvenRowBackgroundProperty); }
      set { SetValue(EvenRowBackgroundProperty, value); }
    }

    [Category("Brush")]
    public System.Windows.Media.Brush OddRowBackground
    {
      get { return (System.Windows.Media.Brush)GetValue(OddRowBackgroundProperty); }
      set { SetValue(OddRowBackgroundProperty, value); }
    }

    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(StaffLookupSummary), typeof(StaffLookupComboBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedItemPropertyChangedCallback));

    [Category("Common")]
    public StaffLookupSummary SelectedItem
    {
      get { return (StaffLookupSummary)GetValue(SelectedItemProperty); }
      set { SetValue(SelectedItemProperty, value); }
    }

    /// <summary>
    /// Null or non-summary values are not forwarded, so clearing SelectedItem leaves the context's
    /// selection unchanged.
    /// </summary>
    private static void SelectedItemPropertyChangedCallback(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      // Context is null until Loaded; a value set before then is passed on when the control loads.
      if (d is StaffLookupComboBox Control && Control.Context.IsNotNull() && !Control.DesignMode && e.NewValue is StaffLookupSummary Value && Value.IsNotNull())
        Control.Context.SelectItem = Value;
    }

    public static readonly DependencyProperty StaffIdProperty = DependencyProperty.Register("StaffId", typeof(string), typeof(StaffLookupComboBox), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, StaffIdPropertyChangedCallback));

    [Category("Common")]
    public string StaffId
    {
      get { return (string)GetValue(StaffIdProperty); }
      set { SetValue(StaffIdProperty, value); }
    }

    /// <summary>
    /// Have to explicitly pass the new value to the context because settings its
    /// DataContext's property StaffId also triggers an infinite loop  :(
    /// </summary>
    private static void StaffIdPropertyChangedCallback(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      if (d is StaffLookupComboBox Control && e.NewValue is string Value)
      {
        var DataContext = Control.Context;

        // Context is null before Loaded; an earlier StaffId is held by this control and passed on
        // when it loads.
        if(DataContext.IsNotNull())
          DataContext.StaffId = Value;
      }
    }

    private StaffLookupComboBoxViewModel Context;

    public bool DesignMode => DesignerProperties.GetIsInDesignMode(this);

    public StaffLookupComboBox()
    {
			InitializeComponent();

      // The row brushes of the drop-down list are bound through its Tag.
      StaffList.Tag = this;

      // Maps the combo's generic item back to a summary; items of another type set SelectedItem to
      // null.
      StaffCombo.ItemSelected += (EvveRen.Combos.LookupItemBase item) =>
        SelectedItem = item.GetItem() as StaffLookupSummary;

      Loaded += (sender, args) =>
       {
         //Doing this in the constructor does not work - sometimes StaffCombo is not yet initialised
         if (StaffCombo.DataContext is StaffLookupComboBoxViewModel Context)
         {
           this.Context = Context;

           // Back-reference used by WhenStaffIdChanges to push StaffId into this control.
           Context.StaffLookupComboBox = this;

           // Passes on values that were set before the control loaded.
           if (!string.IsNullOrEmpty(StaffId))
             Context.StaffId = StaffId;
           if (!DesignMode && SelectedItem.IsNotNull())
             Context.SelectItem = SelectedItem;

           // Runs the first search by hand, since no search-text change has happened yet.
           Context.WhenSearchTextChanges();
				};
      };
    }
  }
}
