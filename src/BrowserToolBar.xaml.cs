/*
 * A toolbar control that exposes navigation, reload, save, help and developer-tools commands, a
 * language list, a preferred language and search enablement as two-way-bindable dependency
 * properties. Only a few changed callbacks act in code: CanSearch enables or disables the search
 * box, and assigning the back or forward command enables its button. A search box's Searched event
 * is caught and re-raised as the toolbar's own bubbling Searched event with the same query and
 * scope flag. When the language combo box loads, its minimum width is set to fit one language's
 * rendered name.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using NationalInstruments.HelpViewer.Controls.Events;
using NationalInstruments.HelpViewer.HelpWebServer;

namespace NationalInstruments.HelpViewer.Controls
{
  /// <summary>
  /// Interaction logic for BrowserToolBar.xaml
  /// </summary>
  public partial class BrowserToolBar : UserControl
  {
    #region Searched Event

    /// <summary>
    /// Handlers receive SearchedEventArgs, which must be cast from RoutedEventArgs, carrying the
    /// query and whether to search all manuals; the event bubbles, so ancestors can handle it too.
    /// </summary>
    public event RoutedEventHandler Searched
    {
      add { AddHandler(SearchedEvent, value); }
      remove { RemoveHandler(SearchedEvent, value); }
    }

    public static readonly RoutedEvent SearchedEvent =
        EventManager.RegisterRoutedEvent("SearchedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BrowserToolBar));

    /// <summary>
    /// Builds fresh args tied to SearchedEvent, so handlers see this toolbar's event rather than
    /// the inner search box's, and raises it from this element.
    /// </summary>
    private void RaiseSearched(string query, bool searchAllManuals)
    {
      SearchedEventArgs args = new SearchedEventArgs(SearchedEvent, query, searchAllManuals);
      RaiseEvent(args);
    }

    /// <summary>
    /// Copies only Query and SearchAllManuals from the incoming args; their Handled flag and Source
    /// are not carried over to the new event.
    /// </summary>
    private void RaiseSearched(SearchedEventArgs args)
    {
      RaiseSearched(args.Query, args.SearchAllManuals);
    }

    #endregion


    #region CurrentAvailableLanguages

    /// <summary>
    /// Holds the languages offered for selection; the toolbar's code reads nothing from it, and its
    /// changed callback is empty.
    /// </summary>
    public IEnumerable<NiLanguage> CurrentAvailableLanguages
    {
      get { return (IEnumerable<NiLanguage>)GetValue(CurrentAvailableLanguagesProperty); }
      set { SetValue(CurrentAvailableLanguagesProperty, value); }
    }

    /// <summary>
    /// Each static callback field sits above the metadata that uses it, and both sit above the
    /// Register call, because static initializers run top to bottom; moving one below its user
    /// leaves a null in the metadata or the registration.
    /// </summary>
    private static PropertyChangedCallback CurrentAvailableLanguagesChangedCallback = new PropertyChangedCallback(OnCurrentAvailableLanguagesChanged);
    /// <summary>
    /// Two-way by default means a plain binding on this property writes changes back to its source
    /// without Mode=TwoWay, and the PropertyChanged trigger pushes each change at once instead of
    /// on focus loss.
    /// </summary>
    private static FrameworkPropertyMetadata CurrentAvailableLanguagesPropertyMetadata = new FrameworkPropertyMetadata(CurrentAvailableLanguagesChangedCallback) { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };

    public static readonly DependencyProperty CurrentAvailableLanguagesProperty
      = DependencyProperty.Register("CurrentAvailableLanguages", typeof(IEnumerable<NiLanguage>), typeof(BrowserToolBar), CurrentAvailableLanguagesPropertyMetadata);

    private static void OnCurrentAvailableLanguagesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((BrowserToolBar)d).OnCurrentAvailableLanguagesChanged((IEnumerable<NiLanguage>)e.NewValue);
    }

    private void OnCurrentAvailableLanguagesChanged(IEnumerable<NiLanguage> newValue)
    {

    }

    #endregion

    #region PreferredLanguage

    /// <summary>
    /// Two-way by default, so a selection bound to this property is written straight back to its
    /// source.
    /// </summary>
    public NiLanguage PreferredLanguage
    {
      get { return (NiLanguage)GetValue(PreferredLanguageProperty); }
      set { SetValue(PreferredLanguageProperty, value); }
    }

    private static PropertyChangedCallback PreferredLanguageChangedCallback = new PropertyChangedCallback(OnPreferredLanguageChanged);
    private static FrameworkPropertyMetadata PreferredLanguagePropertyMetadata = new FrameworkPropertyMetadata(PreferredLanguageChangedCallback) { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };

    public static readonly DependencyProperty PreferredLanguageProperty
      = DependencyProperty.Register("PreferredLanguage", typeof(NiLanguage), typeof(BrowserToolBar), PreferredLanguagePropertyMetadata);

    private static void OnPreferredLanguageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((BrowserToolBar)d).OnPreferredLanguageChanged((NiLanguage)e.NewValue);
    }

    private void OnPreferredLanguageChanged(NiLanguage newValue)
    {

    }

    #endregion

    #region CanSearch

    public bool CanSearch
    {
      get { return (bool)GetValue(CanSearchProperty); }
      set { SetValue(CanSearchProperty, value); }
    }

    private static PropertyChangedCallback CanSearchChangedCallback = new PropertyChangedCallback(OnCanSearchChanged);
    /// <summary>
    /// Defaults to true, and WPF fires the callback only on an actual change, so the search box
    /// keeps its initial IsEnabled until CanSearch is first set to false.
    /// </summary>
    private static FrameworkPropertyMetadata CanSearchPropertyMetadata = new FrameworkPropertyMetadata(true, CanSearchChangedCallback) { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };

    public static readonly DependencyProperty CanSearchProperty
      = DependencyProperty.Register("CanSearch", typeof(bool), typeof(BrowserToolBar), CanSearchPropertyMetadata);

    private static void OnCanSearchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((BrowserToolBar)d).OnCanSearchChanged((bool)e.NewValue);
    }

    private void OnCanSearchChanged(bool newValue)
    {
      // Mirrors the flag directly: false disables the search box, and a later true enables it
      // again.
      MainSearchBox.IsEnabled = newValue;
    }

    #endregion

    #region BackCommand

    public ICommand BackCommand
    {
      get { return (ICommand)GetValue(BackCommandProperty); }
      set { SetValue(BackCommandProperty, value); }
    }

    private static PropertyChangedCallback BackCommandChangedCallback = new PropertyChangedCallback(OnBackCommandChanged);
    private static FrameworkPropertyMetadata BackCommandPropertyMetadata = new FrameworkPropertyMetadata(BackCommandChangedCallback) { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };

    public static readonly DependencyProperty BackCommandProperty
      = DependencyProperty.Register("BackCommand", typeof(ICommand), typeof(BrowserToolBar), BackCommandPropertyMetadata);

    private static void OnBackCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((BrowserToolBar)d).OnBackCommandChanged((ICommand)e.NewValue);
    }

    private void OnBackCommandChanged(ICommand newValue)
    {
      // Sets the button enabled on every change of the command, whatever newValue is, including
      // null.
      BackButton.IsEnabled = true;
    }

    #endregion

    #region ForwardCommand

    public ICommand ForwardCommand
    {
      get { return (ICommand)GetValue(ForwardCommandProperty); }
      set { SetValue(ForwardCommandProperty, value); }
    }

    private static PropertyChangedCallback ForwardCommandChangedCallback = new PropertyChangedCallback(OnForwardCommandChanged);
    private static FrameworkPropertyMetadata ForwardCommandPropertyMetadata = new FrameworkPropertyMetadata(ForwardCommandChangedCallback) { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };

    public static readonly DependencyProperty ForwardCommandProperty
      = DependencyProperty.Register("ForwardCommand", typeof(ICommand), typeof(BrowserToolBar), ForwardCommandPropertyMetadata);

    private static void OnForwardCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((BrowserToolBar)d).OnForwardCommandChanged((ICommand)e.NewValue);
    }

    private void OnForwardCommandChanged(ICommand newValue)
    {
      // Same as the back button: any change of ForwardCommand enables ForwardButton, whatever the
      // new command is.
      ForwardButton.IsEnabled = true;
    }

    #endregion

    #region ReloadCommand

    public ICommand ReloadCommand
    {
      get { return (ICommand)GetValue(ReloadCommandProperty); }
      set { SetValue(ReloadCommandProperty, value); }
    }

    private static PropertyChangedCallback ReloadCommandChangedCallback = new PropertyChangedCallback(OnReloadCommandChanged);
    private static FrameworkPropertyMetadata ReloadCommandPropertyMetadata = new FrameworkPropertyMetadata(ReloadCommandChangedCallback) { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };

    public static readonly DependencyProperty ReloadCommandProperty
      = DependencyProperty.Register("ReloadCommand", typeof(ICommand), typeof(BrowserToolBar), ReloadCommandPropertyMetadata);

    private static void OnReloadCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((BrowserToolBar)d).OnReloadCommandChanged((ICommand)e.NewValue);
    }

    private void OnReloadCommandChanged(ICommand newValue)
    {

    }

    #endregion

    #region SaveAsPdfCommand

    public ICommand SaveAsPdfCommand
    {
      get { return (ICommand)GetValue(SaveAsPdfCommandProperty); }
      set { SetValue(SaveAsPdfCommandProperty, value); }
    }

    private static PropertyChangedCallback SaveAsPdfCommandChangedCallback = new PropertyChangedCallback(OnSaveAsPdfCommandChanged);
    private static FrameworkPropertyMetadata SaveAsPdfCommandPropertyMetadata = new FrameworkPropertyMetadata(SaveAsPdfCommandChangedCallback) { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };

    public static readonly DependencyProperty SaveAsPdfCommandProperty
      = DependencyProperty.Register("SaveAsPdfCommand", typeof(ICommand), typeof(BrowserToolBar), SaveAsPdfCommandPropertyMetadata);

    private static void OnSaveAsPdfCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((BrowserToolBar)d).OnSaveAsPdfCommandChanged((ICommand)e.NewValue);
    }

    private void OnSaveAsPdfCommandChanged(ICommand newValue)
    {

    }

    #endregion

    #region ShowHelpCommand

    public ICommand ShowHelpCommand
    {
      get { return (ICommand)GetValue(ShowHelpCommandProperty); }
      set { SetValue(ShowHelpCommandProperty, value); }
    }

    private static PropertyChangedCallback ShowHelpCommandChangedCallback = new PropertyChangedCallback(OnShowHelpCommandChanged);
    private static FrameworkPropertyMetadata ShowHelpCommandPropertyMetadata = new FrameworkPropertyMetadata(ShowHelpCommandChangedCallback) { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };

    public static readonly DependencyProperty ShowHelpCommandProperty
      = DependencyProperty.Register("ShowHelpCommand", typeof(ICommand), typeof(BrowserToolBar), ShowHelpCommandPropertyMetadata);

    private static void OnShowHelpCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((BrowserToolBar)d).OnShowHelpCommandChanged((ICommand)e.NewValue);
    }

    private void OnShowHelpCommandChanged(ICommand newValue)
    {

    }

    #endregion

    #region ShowDeveloperToolsCommand

    public ICommand ShowDeveloperToolsCommand
    {
      get { return (ICommand)GetValue(ShowDeveloperToolsCommandProperty); }
      set { SetValue(ShowDeveloperToolsCommandProperty, value); }
    }

    private static PropertyChangedCallback ShowDeveloperToolsCommandChangedCallback = new PropertyChangedCallback(OnShowDeveloperToolsCommandChanged);
    private static FrameworkPropertyMetadata ShowDeveloperToolsCommandPropertyMetadata = new FrameworkPropertyMetadata(ShowDeveloperToolsCommandChangedCallback) { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };

    public static readonly DependencyProperty ShowDeveloperToolsCommandProperty
      = DependencyProperty.Register("ShowDeveloperToolsCommand", typeof(ICommand), typeof(BrowserToolBar), ShowDeveloperToolsCommandPropertyMetadata);

    private static void OnShowDeveloperToolsCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((BrowserToolBar)d).OnShowDeveloperToolsCommandChanged((ICommand)e.NewValue);
    }

    private void OnShowDeveloperToolsCommandChanged(ICommand newValue)
    {

    }

    #endregion

    #region Constructors

    /// <summary>
    /// InitializeComponent loads the markup and assigns the named fields such as MainSearchBox,
    /// BackButton and ForwardButton that the changed callbacks use.
    /// </summary>
    public BrowserToolBar()
    {
      InitializeComponent();
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Runs once the combo box has loaded and its font properties are resolved, and measures the
    /// ChineseSimplified entry's ToString text in that font to set a minimum width.
    /// </summary>
    private void PreferredLanguageComboBox_Loaded(object sender, RoutedEventArgs e)
    {
      // The typeface is built from the combo box's own family, style, weight and stretch, so the
      // measurement uses the font it renders with.
      Typeface typeface = new Typeface(PreferredLanguageComboBox.FontFamily,
                          PreferredLanguageComboBox.FontStyle,
                          PreferredLanguageComboBox.FontWeight,
                          PreferredLanguageComboBox.FontStretch);
      // PixelsPerDip gives the display scale for this element, so the glyph measurement matches
      // what is drawn; Width still comes back in device-independent units.
      double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
      FormattedText text = new FormattedText(
        NiLanguage.ChineseSimplified.ToString(),
        CultureInfo.CurrentUICulture,
        FlowDirection.LeftToRight,
        typeface,
        PreferredLanguageComboBox.FontSize,
        PreferredLanguageComboBox.Foreground,
        dpi);

      const double comboBoxChromeWidth = 28d;
      // Adds a fixed 28 units for the combo box chrome; for example, a measured text width of 70
      // gives a MinWidth of 98, so the combo box cannot shrink below that.
      PreferredLanguageComboBox.MinWidth = text.Width + comboBoxChromeWidth;
    }

    private void SearchBox_Searched(object sender, RoutedEventArgs e)
    {
      // Casts without checking: the handler expects SearchedEventArgs, and any other
      // RoutedEventArgs routed here would throw InvalidCastException.
      RaiseSearched((SearchedEventArgs)e);
    }

    #endregion
  }
}
