/*
 * A user control that shows a notification message over the browser and reports when it is
 * dismissed. Text and IsCloseable are two-way-bindable dependency properties whose changed
 * callbacks do nothing, so any effect they have comes from the control's markup. Clicking the
 * close button raises the bubbling Closed routed event for an ancestor to handle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace NationalInstruments.HelpViewer.Controls
{
  /// <summary>
  /// Interaction logic for BrowserNotificationOverlay.xaml
  /// </summary>
  public partial class BrowserNotificationOverlay : UserControl
  {
    #region Text

    public string Text
    {
      get { return (string)GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    private static PropertyChangedCallback TextChangedCallback = new PropertyChangedCallback(OnTextChanged);
    /// <summary>
    /// Static initializers run in textual order, so the callback field must stay above this
    /// metadata and the metadata above the Register call; reordered, the metadata would capture a
    /// null callback or Register would get null metadata.
    /// </summary>
    private static FrameworkPropertyMetadata TextPropertyMetadata = new FrameworkPropertyMetadata(TextChangedCallback) { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };

    public static readonly DependencyProperty TextProperty
      = DependencyProperty.Register("Text", typeof(string), typeof(BrowserNotificationOverlay), TextPropertyMetadata);

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((BrowserNotificationOverlay)d).OnTextChanged((string)e.NewValue);
    }

    private void OnTextChanged(string newValue)
    {

    }

    #endregion

    #region IsCloseable

    public bool IsCloseable
    {
      get { return (bool)GetValue(IsCloseableProperty); }
      set { SetValue(IsCloseableProperty, value); }
    }

    private static PropertyChangedCallback IsCloseableChangedCallback = new PropertyChangedCallback(OnIsCloseableChanged);
    /// <summary>
    /// The leading true makes the overlay closeable by default; WPF calls the changed callback only
    /// when the value actually changes, so it does not run for this default.
    /// </summary>
    private static FrameworkPropertyMetadata IsCloseablePropertyMetadata = new FrameworkPropertyMetadata(true, IsCloseableChangedCallback) { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };

    public static readonly DependencyProperty IsCloseableProperty
      = DependencyProperty.Register("IsCloseable", typeof(bool), typeof(BrowserNotificationOverlay), IsCloseablePropertyMetadata);

    private static void OnIsCloseableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((BrowserNotificationOverlay)d).OnIsCloseableChanged((bool)e.NewValue);
    }

    private void OnIsCloseableChanged(bool newValue)
    {

    }

    #endregion

    #region Events
    public event RoutedEventHandler Closed
    {
      add { AddHandler(ClosedEvent, value); }
      remove { RemoveHandler(ClosedEvent, value); }
    }

    /// <summary>
    /// Bubbles from the overlay up through its ancestors, so a containing element can subscribe
    /// without holding a reference to this instance.
    /// </summary>
    public static readonly RoutedEvent ClosedEvent =
        EventManager.RegisterRoutedEvent("ClosedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BrowserNotificationOverlay));

    private void RaiseClosed()
    {
      RoutedEventArgs args = new RoutedEventArgs(ClosedEvent);
      RaiseEvent(args);
    }

    #endregion

    #region Constructors

    public BrowserNotificationOverlay()
    {
      InitializeComponent();
    }

    #endregion

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
      RaiseClosed();
    }
  }
}
