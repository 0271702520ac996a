using System.ComponentModel;
using System.Windows;

namespace WpfRSA
{
	public partial class About : Window
	{
		public About()
		{
			InitializeComponent();
		}

		// The same window is shown again on the next Help > About, so hide it instead of closing it
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			e.Cancel = true;
			Hide();
		}
	}
}
