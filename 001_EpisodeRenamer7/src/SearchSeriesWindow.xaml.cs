/*
 * Provides a series search window that hides when closed and stays reusable until FullClose is
 * called. Clicking search passes the typed text to the OnSearchRequest subscribers and then clears
 * the box. Results arrive through the TVSeries setter, and the series chosen in the combo box goes
 * to the SeriesSearchVM that serves as DataContext. The window is placed beside its parent, and
 * its minimize and maximize buttons are removed once its native handle exists.
 */
namespace EpisodeRenamer7
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;
	using TVAPI.Models;
	using TVAPI.Utilities;
	using System.Linq;

	/// <summary>
	/// SearchSeriesWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class SearchSeriesWindow : Window
	{
		bool fullClose = false;
		public EventHandler<string> OnSearchRequest { get; set; }

		public List<ITVSeriesInfo<ITVSeriesEpisode>> TVSeries
		{
			set
			{
				// Dispatcher.Invoke lets the list be assigned from any thread.
				this.SearchSeries.Dispatcher.Invoke(() => { this.SearchSeries.ItemsSource = value; this.SearchSeries.Items.Refresh(); });
			}
		}
		public SeriesSearchVM TVSeriesSummary { get; private set; }

		public SearchSeriesWindow() : base()
		{
			this.InitializeComponent();
			this.TVSeriesSummary = new SeriesSearchVM();
			this.DataContext = this.TVSeriesSummary;
			// The native handle exists only from SourceInitialized onward, so the style change
			// waits for this event.
			this.SourceInitialized += (x, y) => this.HideMinimizeAndMaximizeButtons();
		}
		public SearchSeriesWindow(EventHandler<string> onSearchRequest) : this()
		{
			this.OnSearchRequest += onSearchRequest;
		}

		public void FullClose()
		{
			this.fullClose = true;
			this.Close();
		}
		public void SetWindowDisplay(Window parent)
		{
			this.Top = parent.Top;
			this.Height = parent.Height;
			if (parent.WindowState == WindowState.Maximized ||
				(parent.Width + this.Width) > SystemParameters.PrimaryScreenWidth)
			{
				// The window is centred on the primary screen when the parent is maximized or the
				// two windows cannot fit side by side.
				this.Left = SystemParameters.PrimaryScreenWidth / 2 - this.Width / 2;
				return;
			}
			// Example: with a screen 1920 wide, a parent at Left 100 and 800 wide, and this window
			// 400 wide, the parent's centre at 500 lies in the left half, so Left = 100 + 800 - 10
			// = 890, which overlaps the parent's right edge by 10.
			if (parent.Left + parent.Width / 2 <= SystemParameters.PrimaryScreenWidth / 2)
				this.Left = parent.Left + parent.Width - 10;
			else
				this.Left = parent.Left - this.Width + 10;
		}

		#region[Event]

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Closing is cancelled unless FullClose set the flag, so the window only hides.
			e.Cancel = !this.fullClose;
			this.Visibility = Visibility.Hidden;
		}

		private void SearchSeries_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if ((e.Source as ComboBox)?.SelectedItem is ITVSeriesInfo<ITVSeriesEpisode> series)
				this.TVSeriesSummary.TVSeriesItem = series;
		}
		private void Search_Click(object sender, RoutedEventArgs e)
		{
			this.OnSearchRequest?.Invoke(this, this.SearchTerm.Text);
			// The handlers are invoked synchronously, so they finish before the text is cleared.
			this.SearchTerm.Dispatcher.Invoke(() => this.SearchTerm.Text = "");
		}
		#endregion
	}
	#region[ViewModel]

	public sealed class SeriesSearchVMItem
	{
		public string Name { get; set; }
		public List<SeriesSearchVMItem> Items { get; set; }
		public SeriesSearchVMItem(string name)
		{
			this.Name = name;
			this.Items = new List<SeriesSearchVMItem>();
		}
	}
	#endregion
	#region[Window]

	static class WindowExtensions
	{
		// from winuser.h
		private const int GWL_STYLE = -16,
						  WS_MAXIMIZEBOX = 0x10000,
						  WS_MINIMIZEBOX = 0x20000;

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private extern static int GetWindowLong(IntPtr hwnd, int index);

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private extern static int SetWindowLong(IntPtr hwnd, int index, int value);

		internal static void HideMinimizeAndMaximizeButtons(this Window window)
		{
			var hwnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
			var currentStyle = GetWindowLong(hwnd, GWL_STYLE);

			// Only the two button bits are cleared; every other style bit is kept.
			SetWindowLong(hwnd, GWL_STYLE, (currentStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX));
		}
	}
	#endregion
}
