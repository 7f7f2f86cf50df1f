/*
 * Runtime view model: it passes the theme flag to the base, stores the component label and loads
 * the caller's tree as the unfiltered values.
 */
using Debugger.Models;
using System.Collections.ObjectModel;

namespace Debugger.ViewModels {
				public class DebuggerViewModel: DebuggerViewModelBase {
								public DebuggerViewModel(string component,
												ObservableCollection<PropertyTreeItem> propertyTree,
												bool darkMode) : base(darkMode) {
												ComponentLabel = component;
												SetValues(propertyTree);
								}
				}
}
