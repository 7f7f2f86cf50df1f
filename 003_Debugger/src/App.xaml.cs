using System.Windows;

namespace Debugger {
				/// <summary>
				/// Interaction logic for App.xaml
				/// </summary>
				public partial class App : Application {
				}
}
