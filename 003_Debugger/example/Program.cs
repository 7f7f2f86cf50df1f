// Does the runtime's part: builds a small property tree, shows the debugger as a dialog and
// prints what the user chose when it closes.
using System;
using System.Collections.ObjectModel;
using Debugger;
using Debugger.Models;

public static class Program {
    [STAThread]
    public static void Main() {
        var list = new PropertyTreeItem { Name = "names", Scope = "Local", DisplayValue = "Count = 2", VarType = "List<String>", Level = 1 };
        list.Children.Add(new PropertyTreeItem { Name = "[0]", DisplayValue = "Ana", VarType = "String", Level = 2 });
        list.Children.Add(new PropertyTreeItem { Name = "[1]", DisplayValue = "Bruno", VarType = "String", Level = 2 });
        var tree = new ObservableCollection<PropertyTreeItem> {
            list,
            new PropertyTreeItem { Name = "retries", Scope = "Global", DisplayValue = "3", VarType = "Int32", Level = 1 },
        };

        var view = new DebuggerView("Read customer names", tree, "en-US", true);
        bool? result = view.ShowDialog();
        Console.WriteLine($"ShowDialog: {result?.ToString() ?? "null"}, UserChoice: {view.UserChoice}");
    }
}
