/*
 * Main window that gathers media files from a folder browse or a file drop, keeps those whose
 * extension matches the media pattern, and shows them in a grid. New files are grouped by search
 * term so each term is looked up only once, and the lookups against two series sources run in the
 * background. Static MediaInfo settings are loaded from saved settings in the constructor, and two
 * callbacks are wired so that setting changes are saved and reapplied to every file. Edits to one
 * row are copied to the other rows in its numbered group. Buttons rename or remove all rows or
 * only the selected rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using TVAPI.Models;
using Newtonsoft.Json;
using EpisodeRenamer7.Properties;
using static TVAPI.API;
using TVAPI.Utilities;
using DragEventArgs = System.Windows.DragEventArgs;
using ComboBox = System.Windows.Controls.ComboBox;
using DataGrid = System.Windows.Controls.DataGrid;

namespace EpisodeRenamer7
{
	public partial class MainWindow : Window
	{
		#region Fields
		private SearchSeriesWindow SearchWindow { get; set; }

		public List<Source> APISources
		{
			get
			{
				// Rebuilt on each get from every Source value except the `all` member.
				return Enum.GetValues(typeof(Source))
					.Cast<Source>()
					.Where(x => x != Source.all)
					.ToList();
			}
		}

		public ObservableCollection<MediaInfo> MediaFiles { get; set; }
		
		public TVSeriesVM TVSeriesVM { get; set; }
		#endregion

		#region Constructor
		public MainWindow()
		{
			InitializeComponent();

			// One search window is created and reused for the window's lifetime; Window_Closing
			// calls FullClose on it.
			SearchWindow = new SearchSeriesWindow(this.SearchTermRequest);
			MediaFiles = new ObservableCollection<MediaInfo>();
			this.TVSeriesVM = new TVSeriesVM(this.TVSeriesAdded);

			// These statics are shared by every MediaInfo instance, so they are set before any
			// file is loaded.
			MediaInfo.IncludeYearCheck = Settings.Default.IncludeYearCheck;
			MediaInfo.OtherRemovalsPattern = Settings.Default.OtherRemovalPattern;

			// Extensions are saved as a JSON list; when no string is saved, MediaInfo keeps
			// whatever list it already holds.
			if (!string.IsNullOrEmpty(Settings.Default.MediaExtensions))
			{
				MediaInfo.MediaExtensions = JsonConvert.DeserializeObject<List<string>>(Settings.Default.MediaExtensions);
			}
			MediaInfo.OnSettingsChange = this.SettingsChange;
			MediaInfo.OnMediaInfoChange = this.MediaChange;

			FolderPath.Text = Settings.Default.LastFolderPath;
			ChangeTypeText.Text = MediaInfo.OtherRemovalsPattern;
			var vm = this.FindResource("TVOptions") as TVOptionsVM;
			vm?.RefreshMediaExtensions();
			IncludeYear.IsChecked = MediaInfo.IncludeYearCheck;
			DataGridDragAndDrop.SetDragEnabled(MediaViewer);
			// Bindings resolve MediaFiles, APISources and TVSeriesVM against the window itself.
			this.DataContext = this;
		}

		#endregion

		#region GUI Events
		#region DataGrid
		private void Expander_Expanded(object sender, RoutedEventArgs e)
		{
			DataGridRowExpander.Toggle(sender, e);
		}

		private void Expander_Collapsed(object sender, RoutedEventArgs e)
		{
			DataGridRowExpander.Toggle(sender, e);
		}

		private void MediaViewer_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			DataGridDragAndDrop.PreviewMouseButtonDown<MediaInfo>(MediaViewer, e);
		}

		private void MediaViewer_Drop(object sender, System.Windows.DragEventArgs e)
		{
			// A drop of files from outside adds new rows; any other drag is handled as a row move
			// inside the grid.
			if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
			{
				this.AddMediaInfo(this.MediaFiles, (string[]) e.Data.GetData(System.Windows.DataFormats.FileDrop));
			}
			else
			{
				DataGridDragAndDrop.Drop<MediaInfo>(MediaViewer, MediaFiles, e);
			}
		}

		private void MediaViewer_CheckDropTarget(object sender, DragEventArgs e)
		{
			// Only file drags are marked handled and given the Move effect; other drags are left
			// to the default handling.
			if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
			{
				e.Handled = true;
				e.Effects = System.Windows.DragDropEffects.Move;
			}
		}
		#endregion

		#region ItemSelectors
		private void Season_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SetComboBox<MediaInfo, int>(sender as ComboBox, info => info.SeriesSeason);
		}

		private void Episode_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SetComboBox<MediaInfo, int>(sender as ComboBox, info => info.SeriesEpisode);
		}

		private static void SetComboBox<TItemType, TItemProperty>(ComboBox box, Func<TItemType, TItemProperty> setter)
		{
			var data = box.FindParent<DataGridRow>();
			var item = (TItemType)data.Item;
			// A row's combo box takes the value from its item only while nothing is selected, so a
			// user's choice is not overwritten.
			if (box.SelectedValue == null)
				box.SelectedValue = setter.Invoke(item);
		}
		#endregion
		#endregion

		#region Buttons
		private void ChangeTypes_Click(object sender, RoutedEventArgs e)
		{
			MediaInfo.OtherRemovalsPattern = this.ChangeTypeText.Text;
			// The box is refilled from MediaInfo, so it shows the value that MediaInfo actually
			// holds after the assignment.
			this.ChangeTypeText.Text = MediaInfo.OtherRemovalsPattern;

			Settings.Default.OtherRemovalPattern = this.ChangeTypeText.Text;
			Settings.Default.Save();
		}

		private void BrowseFolder_Click(object sender, RoutedEventArgs e)
		{
			using (FolderBrowserDialog fbd = new FolderBrowserDialog())
			{
				fbd.SelectedPath = Settings.Default.LastFolderPath;
				if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					// The search is recursive, so files in every subfolder are offered and then
					// filtered by AddMediaInfo.
					this.AddMediaInfo(this.MediaFiles, Directory.GetFiles(fbd.SelectedPath, "*.*", SearchOption.AllDirectories));
					Settings.Default.LastFolderPath = fbd.SelectedPath;
					Settings.Default.Save();

					this.FolderPath.Text = fbd.SelectedPath;
				}
			}
		}

		private void RenameAll_Click(object sender, RoutedEventArgs e)
		{
			// A snapshot is taken with ToList because rows are removed while iterating; rows whose
			// RenameFile returns false stay in the list.
			MediaViewer.Items
				.Cast<MediaInfo>()
				.ToList()
				.ForEach(mediaInfo =>
				{
					if (mediaInfo.RenameFile())
						this.MediaFiles.Remove(mediaInfo);
				});
		}

		private void RenameSelected_Click(object sender, RoutedEventArgs e)
		{
			MediaViewer.SelectedItems
				.Cast<MediaInfo>()
				.ToList()
				.ForEach(mediaInfo =>
				{
					if (mediaInfo.RenameFile())
						this.MediaFiles.Remove(mediaInfo);
				});
		}

		private void RemoveAll_Click(object sender, RoutedEventArgs e)
		{
			MediaViewer.Items
				.Cast<MediaInfo>()
				.ToList()
				.ForEach(mediaInfo => this.MediaFiles.Remove(mediaInfo));
		}

		private void RemoveSelected_Click(object sender, RoutedEventArgs e)
		{
			MediaViewer.SelectedItems
				.Cast<MediaInfo>()
				.ToList()
				.ForEach(mediaInfo => this.MediaFiles.Remove(mediaInfo));
		}

		private void GroupSelected_Click(object sender, RoutedEventArgs e)
		{
			this.SetMediaGrouping(MediaViewer, true);
		}

		private void UngroupSelected_Click(object sender, RoutedEventArgs e)
		{
			this.SetMediaGrouping(MediaViewer, false);
		}
		#endregion

		private void TVSeriesAdded(object sender, EventArgs e)
		{
			this.SearchWindow.TVSeries = this.TVSeriesVM.TVSeries;
		}

		#region Additional Window Events
		private void SearchSeries_Click(object sender, RoutedEventArgs e)
		{
			this.SearchWindow.SetWindowDisplay(this);
			this.SearchWindow.ShowDialog();
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.SearchWindow.SetWindowDisplay(this);
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			this.SearchWindow.FullClose();
		}

		private void SearchTermRequest(object sender, string searchTerm)
		{
			this.TVSeriesVM.GetTVMazeSeriesInfo(searchTerm);
			this.TVSeriesVM.GetTVDBSeriesInfo(searchTerm);
		}
		#endregion

		private void AddMediaInfo(ObservableCollection<MediaInfo> mediaInfoCollection, params string[] files)
		{
			// Files are skipped when their extension does not match, when they do not exist on
			// disk, or when their full path is already in MediaFiles. Only the existing list is
			// checked for duplicates, not the incoming array.
			var itemsToSearch = files
						.Where(file => Regex.IsMatch(System.IO.Path.GetExtension(file),
							MediaInfo.MediaExtensionsPattern,
							RegexOptions.IgnoreCase))
						.Where(filePath =>
						{
							if (!File.Exists(filePath))
								return false;

							if (MediaFiles.Any(x => x.File.FullName == filePath))
								return false;

							return true;
						})
						.Select(filePath => new MediaInfo(filePath))
						.GroupBy(mediaInfo => mediaInfo.SearchTerm, mediaInfo => mediaInfo)
						.ToList();
			// This runs without being awaited, so rows appear at once and their series matches are
			// filled in later from worker threads. At most three groups are looked up at a time,
			// and the progress bar is changed through its Dispatcher.
			Task.Run(() =>
				{
					APIActivity.Dispatcher.Invoke(() => APIActivity.IsIndeterminate = true);
					Parallel.ForEach(itemsToSearch, new ParallelOptions { MaxDegreeOfParallelism = 3 }, this.SetTVSeriesInfo);
					APIActivity.Dispatcher.Invoke(() => APIActivity.IsIndeterminate = false);
				}
			);

			// The groups are flattened and sorted by file name, so the rows are added in name
			// order, not in group order.
			itemsToSearch
				.SelectMany(x => x)
				.OrderBy(x => x.File.Name)
				.ForEach((mediaInfo, index) => mediaInfoCollection.Add(mediaInfo));
		}

		private void SetTVSeriesInfo(IGrouping<string, MediaInfo> searchGroup)
		{
			// The whole group is judged by its first item's type; groups that are not series make
			// no API call.
			var firstItem = searchGroup.First();
			if (firstItem.MediaType != MediaInfo.Type.Series)
				return;

			// Every item in the group gets the same TVMaze result. Wait blocks this worker thread
			// until the lookup and the assignment finish.
			this.TVSeriesVM
				.GetTVMazeSeriesInfo(searchGroup.Key)
				.ContinueWith(task => searchGroup
					.ToList()
					.ForEach(x => x.SeriesMatch = task.Result))
				.Wait();

			this.TVSeriesVM.GetTVDBSeriesInfo(searchGroup.Key).Wait();
		}

		private void SettingsChange(string propertyName)
		{
			// The property is static, so it is read with a null target.
			var property = typeof(MediaInfo).GetProperty(propertyName);
			var value = property.GetValue(null);
			switch (propertyName)
			{
				case nameof(MediaInfo.IncludeYearCheck):
					MediaFiles.ToList().ForEach(x => x.ReloadMediaInfo());
					Settings.Default.IncludeYearCheck = (bool)value;
					break;

				case nameof(MediaInfo.OtherRemovalsPattern):
					MediaFiles.ToList().ForEach(x => x.ReloadMediaInfo());
					Settings.Default.OtherRemovalPattern = (string)value;
					break;

				case nameof(MediaInfo.MediaExtensions):
					Settings.Default.MediaExtensions = JsonConvert.SerializeObject(value);
					break;
			}
			Settings.Default.Save();

			// Every setting change ends by reloading all items, extension changes included.
			MediaFiles.ToList().ForEach(x => x.ReloadMediaInfo());
		}

		private void SetMediaGrouping(DataGrid datagrid, Boolean isSettingGroup)
		{
			// The new group number is one above the highest group in the grid: with groups 0 and 2
			// present it is 3, and with none it is 0, because the nullable Max of an empty set is
			// null. Ungrouping sets the number to null.
			int? grouping = isSettingGroup ?
				(datagrid.Items.Cast<MediaInfo>().Max(x => x.Group) ?? -1) + 1 :
				(int?)null;

			datagrid.SelectedItems
				.Cast<MediaInfo>()
				.ToList()
				.ForEach(x => x.Group = grouping);
			// Group changes do not reach the grid's view by themselves, so the rows are redrawn
			// and the selection is cleared.
			datagrid.Items.Refresh();
			datagrid.UnselectAll();
		}
		
		private void MediaChange(MediaInfo origin, String propertyName)
		{
			if (origin.Group == null)
				return;

			var groupedItems = MediaFiles.Where(x => x.Group == origin.Group).ToList();
			// This is the origin's position among its group, in MediaFiles order.
			var offsetFrom = groupedItems.IndexOf(origin);
			// A group with only one member has no other rows to update.
			if (groupedItems.Count <= 1)
				return;

			//UI Update
			Enumerable.Range(-1 * offsetFrom, groupedItems.Count)
				.ForEach((offset, index) =>
				{
					if (offset == 0) return;

					if (Regex.IsMatch(propertyName, "Episode", RegexOptions.IgnoreCase))
					{
						//Increment Episode number if it is the same series
						if (groupedItems.All(other => other.SeriesMatch == origin.SeriesMatch))
						{
							groupedItems[index].OnMediaInfoChanged(propertyName, info => (int)info.GetValue(origin) + offset);
						}
					}
					else
					{
						groupedItems[index].OnMediaInfoChanged(propertyName, info => info.GetValue(origin));
					}
				});
		}
	}
}
