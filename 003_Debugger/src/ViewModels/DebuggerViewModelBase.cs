/*
 * Holds the full variable tree, a filtered copy that the view binds to, three text filters and the
 * theme brushes. SetValues stores the tree in _allValues and shows it unfiltered in Values.
 * Setting any filter raises change notices and starts a debounced pass: after 500 ms with no
 * further edit, the tree is filtered on a worker thread and Values is replaced by a new
 * collection. The brushes start light, and the constructor swaps them for dark ones. They raise no
 * notices, so they have to be set before the view binds.
 */
using Debugger.Models;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

namespace Debugger.ViewModels {
    public abstract class DebuggerViewModelBase : INotifyPropertyChanged {
        public string ComponentLabel { get; set; }

        /// <summary>
        /// Values is always replaced, never edited in place, so every change must be followed by a
        /// notice for Values. _allValues keeps the unfiltered tree that every filter pass starts
        /// from.
        /// </summary>
        public ObservableCollection<PropertyTreeItem> Values { get; private set; } = new ObservableCollection<PropertyTreeItem>(); // Keep this for binding
        private ObservableCollection<PropertyTreeItem> _allValues = new ObservableCollection<PropertyTreeItem>();

        /// <summary>
        /// Each filter setter raises notices and restarts the debounce even when the value has not
        /// changed.
        /// </summary>
        public string VariableFilter {
            get => _variableFilter;
            set {
                _variableFilter = value;
                OnFilterChanged();
            }
        }

        public string ValueFilter {
            get => _valueFilter;
            set {
                _valueFilter = value;
                OnFilterChanged();
            }
        }

        public string TypeFilter {
            get => _typeFilter;
            set {
                _typeFilter = value;
                OnFilterChanged();
            }
        }

        /// <summary>
        /// These flags are computed from the backing fields and raise no notices of their own;
        /// OnFilterChanged raises them.
        /// </summary>
        public bool VariableFilterActive => !string.IsNullOrEmpty(_variableFilter);
        public bool ValueFilterActive => !string.IsNullOrEmpty(_valueFilter);
        public bool TypeFilterActive => !string.IsNullOrEmpty(_typeFilter);

        public Brush MainForeground { get; set; } = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#374151"));
        public Brush WindowBackground { get; set; } = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FFFFFF"));
        public Brush TableBackground { get; set; } = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#F9FAFB"));
        public Brush HeaderBackground { get; set; } = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#EFF2F7"));
        public Brush HeaderForeground { get; set; } = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#374151"));

        private string _variableFilter = string.Empty;
        private string _valueFilter = string.Empty;
        private string _typeFilter = string.Empty;
        /// <summary>
        /// Holds the source for the newest pending pass, so a new edit can cancel the wait of the
        /// one before.
        /// </summary>
        private CancellationTokenSource _debounceCts = null;

        public event PropertyChangedEventHandler PropertyChanged;

        public DebuggerViewModelBase(bool darkMode = true) {
            if(darkMode)
                SetDarkTheme();
        }

        protected virtual void SetValues(ObservableCollection<PropertyTreeItem> items) {
            // A null argument gives an empty tree. Filtering builds new nodes and never edits
            // these original items.
            _allValues = new ObservableCollection<PropertyTreeItem>(items ?? Enumerable.Empty<PropertyTreeItem>());
            // Values starts with all top-level items, whatever text the filters hold at that
            // moment.
            Values = new ObservableCollection<PropertyTreeItem>(_allValues);
            OnPropertyChanged(nameof(Values));
        }

        private void OnFilterChanged() {
            OnPropertyChanged(nameof(VariableFilter));
            OnPropertyChanged(nameof(ValueFilter));
            OnPropertyChanged(nameof(TypeFilter));
            OnPropertyChanged(nameof(VariableFilterActive));
            OnPropertyChanged(nameof(ValueFilterActive));
            OnPropertyChanged(nameof(TypeFilterActive));

            // The returned Task is not awaited, so the setter returns at once and the filtering
            // happens later.
            DebounceApplyFiltersAsync();
        }

        private async Task DebounceApplyFiltersAsync(int delayMs = 500) {
            // If "a" and then "b" are typed within 500 ms, the wait for "a" is cancelled and only
            // one pass runs, with "ab", 500 ms after the last key.
            _debounceCts?.Cancel();
            _debounceCts = new CancellationTokenSource();
            var token = _debounceCts.Token;

            try {
                // Task.Delay with a cancelled token throws TaskCanceledException, which the catch
                // below swallows.
                await Task.Delay(delayMs, token);

                if(!token.IsCancellationRequested) {
                    await ApplyFiltersAsync();
                }
            } catch(TaskCanceledException) {
                // Ignored intentionally
            }
        }

        private async Task ApplyFiltersAsync() {
            // The filter work runs on the thread pool. When the pass was started on the UI thread,
            // the code after the await resumes there, so Values is replaced on the UI thread.
            var filteredItems = await Task.Run(() => {
                if(NoFiltersApplied()) {
                    // With no filters set, the original top-level items come back as they are,
                    // with their own IsExpanded state.
                    return _allValues.ToList();
                }

                return _allValues.Select(FilterItem)
                        .Where(item => item != null)
                        .ToList();
            });

            Values = new ObservableCollection<PropertyTreeItem>(filteredItems);
            OnPropertyChanged(nameof(Values));
        }

        private bool NoFiltersApplied() {
            return string.IsNullOrEmpty(_variableFilter)
                    && string.IsNullOrEmpty(_typeFilter)
                    && string.IsNullOrEmpty(_valueFilter);
        }

        /// <summary>
        /// Works depth first: children are filtered before their parent. It returns null when
        /// neither the node nor any descendant matches, and otherwise a new copy that is expanded
        /// only when some child matched. With the variable filter "[1]", localVar does not match
        /// but its child "[1]" does, so the result is an expanded copy of localVar holding only
        /// "[1]".
        /// </summary>
        private PropertyTreeItem FilterItem(PropertyTreeItem item) {
            var childResults = item.Children
                    .Select(child => new { Original = child, Filtered = FilterItem(child) })
                    .ToList();

            var filteredChildren = childResults
                    .Select(result => result.Filtered)
                    .Where(child => child != null)
                    .ToList();

            bool matchesItem = ItemMatchesFilter(item);
            bool hasMatchingChildren = filteredChildren.Any();

            if(!matchesItem && !hasMatchingChildren) {
                return null;
            }

            var filteredItem = new PropertyTreeItem {
                Name = item.Name,
                Scope = item.Scope,
                VarType = item.VarType,
                DisplayValue = item.DisplayValue,
                Level = item.Level,
                IsExpanded = hasMatchingChildren,
                Children = new ObservableCollection<PropertyTreeItem>(filteredChildren)
            };

            // A node that matches keeps all its children: the unmatched ones are appended as their
            // original, unfiltered objects after the matched copies, so the order can change. With
            // the value filter "Collection", localVar matches but none of its children do, so all
            // three originals are appended and the copy stays collapsed.
            if(matchesItem && item.Children.Count > filteredChildren.Count) {
                var deletedItems = childResults
                        .Where(result => result.Filtered == null)
                        .Select(result => result.Original);

                foreach(var deletedItem in deletedItems) {
                    filteredItem.Children.Add(deletedItem);
                }
            }

            return filteredItem;
        }

        /// <summary>
        /// All three filters must match, and an empty filter matches anything. Each test is a
        /// case-insensitive substring search. When a field is null and its filter is set,
        /// null?.IndexOf gives null, null &gt;= 0 is false, and the item fails.
        /// </summary>
        private bool ItemMatchesFilter(PropertyTreeItem item) {
            bool matchesVariable = string.IsNullOrEmpty(_variableFilter)
                    || item.Name?.IndexOf(_variableFilter, StringComparison.OrdinalIgnoreCase) >= 0;

            bool matchesType = string.IsNullOrEmpty(_typeFilter)
                    || item.VarType?.IndexOf(_typeFilter, StringComparison.OrdinalIgnoreCase) >= 0;

            bool matchesValue = string.IsNullOrEmpty(_valueFilter)
                    || item.DisplayValue?.IndexOf(_valueFilter, StringComparison.OrdinalIgnoreCase) >= 0;

            return matchesVariable && matchesType && matchesValue;
        }

        /// <summary>
        /// Overwrites the light defaults. It is called only from the constructor, so no change
        /// notices are needed.
        /// </summary>
        private void SetDarkTheme() {
            MainForeground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FFFFFF"));
            WindowBackground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#1f2937"));
            TableBackground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#1e2230"));
            HeaderBackground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#0f172a"));
            HeaderForeground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#d1d5db"));
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
