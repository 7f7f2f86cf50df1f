/*
 * A modal window that shows a component's variables as a tree and records how the user wants to go
 * on. Both constructors set the thread culture before InitializeComponent and then attach a view
 * model: the parameterless one attaches fixed sample data, and the other attaches the caller's
 * tree and theme. The Continue, Step Into and Cancel handlers are reached from their buttons or
 * from F5, F11 and F12. Each one sets UserChoice and then DialogResult, and a window opened with
 * ShowDialog closes when DialogResult is set.
 */
using Debugger.Enums;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Debugger.Models;
using Debugger.ViewModels;
using System.Windows.Controls;

namespace Debugger {
				/// <summary>
				/// Interaction logic for DebuggerView.xaml
				/// </summary>
				public partial class DebuggerView: Window {
								/// <summary>
								/// Keeps its default value unless one of the three choice handlers
								/// runs, so closing the window some other way leaves it unset.
								/// </summary>
								public DebugResult UserChoice { get; private set; }

								#region Constructors

								/// <summary>
								/// This constructor is used by Visual Studio, when it creates a design time instance.
								/// </summary>
								public DebuggerView() {
												// The culture is applied before InitializeComponent
												// so that the XAML and its bindings are built with
												// it.
												SetCulture("en-US");
												InitializeComponent();
												DataContext = new DesignDebuggerViewModel();
								}

								public DebuggerView(string component,
												ObservableCollection<PropertyTreeItem> propertyTree,
												string culture,
												bool darkMode) {
												// An unknown culture name makes the CultureInfo
												// constructor throw, and the window is then never
												// built.
												SetCulture(culture);
												InitializeComponent();
												DataContext = new DebuggerViewModel(component, propertyTree, darkMode);

												SetWindowIcon();
								}

								#endregion

								private void SetWindowIcon() {
												try {
																// The resource name is the assembly's default
																// namespace plus the folder path. If no such
																// resource exists, the window keeps its default
																// icon, and the empty catch does the same for a
																// failure while decoding.
																var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Debugger.Resources.favicon.ico");
																if(stream != null) {
																				// OnLoad decodes the whole image at once, which is
																				// why the stream can be closed on the next line.
																				Icon = BitmapFrame.Create(stream,
																								BitmapCreateOptions.None,
																								BitmapCacheOption.OnLoad);
																				stream.Close();
																}
												} catch {
												}
								}

								/// <summary>
								/// The preview (tunnelling) event runs before the focused control
								/// sees the key, so marking it handled stops controls such as text
								/// boxes from also acting on F5, F11 or F12.
								/// </summary>
								protected override void OnPreviewKeyDown(KeyEventArgs e) {
												base.OnPreviewKeyDown(e);

												if(e.Key == Key.F5) {
																Continue_Click(this, new RoutedEventArgs());
																e.Handled = true;
												} else if(e.Key == Key.F11) {
																StepInto_Click(this, new RoutedEventArgs());
																e.Handled = true;
												} else if(e.Key == Key.F12) {
																Cancel_Click(this, new RoutedEventArgs());
																e.Handled = true;
												}
								}

								private void SetCulture(string culture) {
												var setCulture = new CultureInfo(culture, true);
												System.Threading.Thread.CurrentThread.CurrentCulture = setCulture;
												System.Threading.Thread.CurrentThread.CurrentUICulture = setCulture;
								}

								private void Continue_Click(object sender, RoutedEventArgs e) {
												UserChoice = DebugResult.Continue;
												DialogResult = true;
								}

								private void StepInto_Click(object sender, RoutedEventArgs e) {
												UserChoice = DebugResult.StepInto;
												DialogResult = true;
								}

								private void Cancel_Click(object sender, RoutedEventArgs e) {
												UserChoice = DebugResult.Cancel;
												// False, unlike the other two choices, lets a caller
												// that only reads the ShowDialog result treat Cancel
												// separately.
												DialogResult = false;
								}

								/// <summary>
								/// The window has no system chrome (WindowStyle None), so this
								/// border is the only way to move it. DragMove needs the left
								/// button pressed, so other buttons are ignored.
								/// </summary>
								private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e) {
												if(e.ChangedButton == MouseButton.Left)
																DragMove();
								}

								/// <summary>
								/// Each copy button carries its row's PropertyTreeItem in Tag. A
								/// null or empty DisplayValue is skipped, so Clipboard.SetText is
								/// never given null.
								/// </summary>
								private void CopyIconButton_Click(object sender,
												RoutedEventArgs e) {
												if(sender is Button button) {
																if(button.Tag is PropertyTreeItem propertyTreeItem) {
																				if(!string.IsNullOrEmpty(propertyTreeItem.DisplayValue)) {
																								Clipboard.SetText(propertyTreeItem.DisplayValue);
																				}
																}
												}
								}
				}
}
