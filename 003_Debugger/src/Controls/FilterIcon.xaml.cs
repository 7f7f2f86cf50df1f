/*
 * Provides a filter button whose state, text and colours are dependency properties, so a host can
 * bind and style it. FilterText binds two-way by default, so edits in FilterTextBox reach the
 * bound source without an explicit Mode. A mouse-up on the control opens FilterPopup if it is
 * closed, puts focus in FilterTextBox with its text selected, and marks the event handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Debugger.Controls
{
    public partial class FilterIcon : UserControl
    {
        // Фільтр застосований
        public static readonly DependencyProperty IsFilterActiveProperty =
            DependencyProperty.Register("IsFilterActive", typeof(bool), typeof(FilterIcon),
                                        new PropertyMetadata(false));

        /// <summary>
        /// The wrapper only forwards to GetValue/SetValue, and XAML and bindings set the property
        /// directly, so any logic added here would be skipped.
        /// </summary>
        public bool IsFilterActive
        {
            get { return (bool)GetValue(IsFilterActiveProperty); }
            set { SetValue(IsFilterActiveProperty, value); }
        }

        // Текст фільтра (двостороння прив'язка)
        public static readonly DependencyProperty FilterTextProperty =
            DependencyProperty.Register("FilterText", typeof(string), typeof(FilterIcon),
                                        new FrameworkPropertyMetadata(string.Empty,
                                                                      FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public string FilterText
        {
            get { return (string)GetValue(FilterTextProperty); }
            set { SetValue(FilterTextProperty, value); }
        }

        // Колір шрифту заголовка
        public static readonly DependencyProperty HeaderForegroundProperty =
            DependencyProperty.Register("HeaderForeground", typeof(Brush), typeof(FilterIcon),
                                        new PropertyMetadata(Brushes.Black));

        /// <summary>
        /// The four brush properties default to Black or White, and brushes taken from Brushes are
        /// frozen, so change a colour by assigning a new brush.
        /// </summary>
        public Brush HeaderForeground
        {
            get { return (Brush)GetValue(HeaderForegroundProperty); }
            set { SetValue(HeaderForegroundProperty, value); }
        }

        // Колір фону вікна
        public static readonly DependencyProperty WindowBackgroundProperty =
            DependencyProperty.Register("WindowBackground", typeof(Brush), typeof(FilterIcon),
                                        new PropertyMetadata(Brushes.White));

        public Brush WindowBackground
        {
            get { return (Brush)GetValue(WindowBackgroundProperty); }
            set { SetValue(WindowBackgroundProperty, value); }
        }

        // Колір основного тексту
        public static readonly DependencyProperty MainForegroundProperty =
            DependencyProperty.Register("MainForeground", typeof(Brush), typeof(FilterIcon),
                                        new PropertyMetadata(Brushes.Black));

        public Brush MainForeground
        {
            get { return (Brush)GetValue(MainForegroundProperty); }
            set { SetValue(MainForegroundProperty, value); }
        }

        // Колір фону таблиці
        public static readonly DependencyProperty TableBackgroundProperty =
            DependencyProperty.Register("TableBackground", typeof(Brush), typeof(FilterIcon),
                                        new PropertyMetadata(Brushes.White));

        public Brush TableBackground
        {
            get { return (Brush)GetValue(TableBackgroundProperty); }
            set { SetValue(TableBackgroundProperty, value); }
        }

        public FilterIcon()
        {
            // Creates FilterPopup and FilterTextBox, which the mouse handler uses, so it must run
            // first.
            InitializeComponent();
        }

        private void FilterIcon_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // When the popup is already open, the click is only marked handled, so the text being
            // edited is not selected again.
            if (!FilterPopup.IsOpen)
            {
                FilterPopup.IsOpen = true;
                FilterTextBox.Focus();
                FilterTextBox.SelectAll();
            }

            // Marking the event handled stops it here, so handlers not registered for handled
            // events, including those for the matching bubbling MouseUp, never see this click.
            e.Handled = true;
        }
    }
}
