/*
 * One row of the variable tree: plain text fields, a nesting level and a child collection. Only
 * IsExpanded raises change notices, so a bound tree view follows expand and collapse changes,
 * while later edits to the other fields are not seen.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Debugger.Models {
				public class PropertyTreeItem: INotifyPropertyChanged {
								public string Name {
												get; set;
								}

								public string Scope {
												get; set;
								}

								public string DisplayValue {
												get; set;
								}

								public string VarType {
												get; set;
								}

								public int Level {
												get; set;
								}

								/// <summary>
								/// Starts empty in the constructor, so code walking the tree can
								/// read Count without a null check, unless a caller assigns null.
								/// </summary>
								public ObservableCollection<PropertyTreeItem> Children {
												get; set;
								}

								public bool IsExpanded {
												get {
																return _isExpanded;
												}

												set {
																// Setting the same value again raises no notice,
																// which avoids needless refreshes of the tree view.
																if(_isExpanded != value) {
																				_isExpanded = value;
																				OnPropertyChanged();
																}
												}
								}

								public event PropertyChangedEventHandler PropertyChanged;

								private bool _isExpanded;

								public PropertyTreeItem() {
												Children = new ObservableCollection<PropertyTreeItem>();
								}

								/// <summary>
								/// CallerMemberName fills in the calling property's name, so
								/// IsExpanded can call this with no argument.
								/// </summary>
								protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
												PropertyChanged?.Invoke(this,
																new PropertyChangedEventArgs(propertyName));
								}
				}
}
