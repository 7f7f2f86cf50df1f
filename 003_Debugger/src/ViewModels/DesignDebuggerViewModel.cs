/*
 * Fills the base view model with a fixed sample tree and a dark theme, so the window has data at
 * design time. The sample has five top-level variables, some with nested collections up to three
 * levels deep, and is loaded through SetValues like runtime data. MockComponent is a plain class
 * whose preset property values are the ones shown under the "Design Time Component" node.
 */
using Debugger.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Debugger.ViewModels {
				public class DesignDebuggerViewModel: DebuggerViewModelBase {
								/// <summary>
								/// true selects the dark brushes, as the base constructor does when
								/// given its default.
								/// </summary>
								public DesignDebuggerViewModel() : base(true) {
												// Matches the name of the last top-level sample
												// node.
												ComponentLabel = "Design Time Component";
												var values = new ObservableCollection<PropertyTreeItem>() {
																new PropertyTreeItem() {
																				// Scope is set only on the top-level nodes and child
																				// nodes leave it null. The filters never read Scope.
																				Name = "globalVar",
																				Scope = "Global",
																				DisplayValue = "This is a test string to check if the debugger works accordingly.",
																				VarType = "String",
																				Level = 1,
																},
																new PropertyTreeItem() {
																				Name = "localVar",
																				Scope = "Local",
																				DisplayValue = "Collection (3)",
																				VarType = "List<String>",
																				Level = 1,
																				Children = new ObservableCollection<PropertyTreeItem>() {
																								new PropertyTreeItem() {
																												// Child names are index strings. A variable filter
																												// of "[1]" matches this row's sibling, so localVar
																												// appears as an expanded copy holding only that
																												// child.
																												Name = "[0]",
																												DisplayValue = "Test1",
																												VarType = "String",
																												Level = 2,
																								},
																								new PropertyTreeItem() {
																												Name = "[1]",
																												DisplayValue = "Test2",
																												VarType = "String",
																												Level = 2,
																								},
																								new PropertyTreeItem() {
																												Name = "[2]",
																												DisplayValue = "Test3",
																												VarType = "String",
																												Level = 2,
																								}
																				}
																},
																new PropertyTreeItem() {
																				Name = "nestedVar",
																				Scope = "Local",
																				DisplayValue = "Collection (1)",
																				VarType = "List<List<string>>",
																				Level = 1,
																				Children = new ObservableCollection<PropertyTreeItem>() {
																								new PropertyTreeItem() {
																												// With the variable filter "[0]", this node matches
																												// and so does its own "[0]" child. The copy is
																												// expanded, holds the filtered "[0]" copy, and also
																												// has the original "[1]" and "[2]" appended after
																												// it.
																												Name = "[0]",
																												DisplayValue = "Collection (3)",
																												VarType = "List<string>",
																												Level = 2,
																												Children = new ObservableCollection<PropertyTreeItem>() {
																																new PropertyTreeItem() {
																																				// Level 3 is the deepest nesting in the sample tree.
																																				Name = "[0]",
																																				DisplayValue = "1",
																																				VarType = "String",
																																				Level = 3,
																																},
																																new PropertyTreeItem() {
																																				Name = "[1]",
																																				DisplayValue = "2",
																																				VarType = "String",
																																				Level = 3,
																																},
																																new PropertyTreeItem() {
																																				Name = "[2]",
																																				DisplayValue = "3",
																																				VarType = "String",
																																				Level = 3,
																																}
																												}
																								}
																				}
																},
																new PropertyTreeItem() {
																				Name = "paramVar",
																				Scope = "Parameter",
																				DisplayValue = "42",
																				VarType = "Int32",
																				Level = 1,
																},
																new PropertyTreeItem() {
																				Name = "Design Time Component",
																				Scope = "Component",
																				DisplayValue = "{ }",
																				VarType = "MockComponent",
																				Level = 1,
																				Children = new ObservableCollection<PropertyTreeItem>() {
																								new PropertyTreeItem() {
																												// A type filter of "int32" matches IntVar here and
																												// paramVar at the top level, because the search
																												// ignores case.
																												Name = "StringVar",
																												DisplayValue = "This is a string",
																												VarType = "String",
																												Level = 2,
																								},
																								new PropertyTreeItem() {
																												Name = "IntVar",
																												DisplayValue = "42",
																												VarType = "Int32",
																												Level = 2,
																								},
																								new PropertyTreeItem() {
																												Name = "BoolVar",
																												DisplayValue = "True",
																												VarType = "Boolean",
																												Level = 2,
																								},
																				},
																}

												};

												// Loading goes through the same SetValues path as
												// runtime data, so filtering behaves the same way at
												// design time.
												SetValues(values);
								}
				}

				/// <summary>
				/// Its first three property values match the children of the "Design Time
				/// Component" node. The list and array properties have no nodes in the sample tree.
				/// </summary>
				public class MockComponent {
								public string StringVar {
												get; set;
								} = "This is a string";
								public int IntVar {
												get; set;
								} = 42;
								public bool BoolVar {
												get; set;
								} = true;
								public List<string> ListVar {
												get; set;
								} = new List<string> {
												"Item1",
												"Item2",
												"Item3"
								};
								public List<List<int>> ListOfListsVar {
												get; set;
								} = new List<List<int>>() {
												new List<int>() { 1, 2, 3 },
												new List<int>() { 4, 5, 6 }
								};
								public string[] StringArrayVar {
												get; set;
								} = new string[] { "String1", "String2", "String3" };
				}
}
