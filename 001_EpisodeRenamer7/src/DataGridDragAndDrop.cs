/*
 * Lets users reorder DataGrid rows by dragging them. The grid's Tag holds a DataGridTagData object
 * that carries state between events. PreviewMouseButtonDown records the index of the pressed row
 * there and starts a move drag with that row's item. Drop reads the index back, moves the matching
 * element of the collection to the row under the cursor, and resets the index to -1. Both steps
 * find the row by testing each row's bounds against the mouse position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EpisodeRenamer7
{
    #region[GetDragDropPosition]
    /// <summary>
    /// マウスの位置を取得する
    /// </summary>
    public static class DataGridExt
    {
        /// <summary>
        /// マウスの位置を取得する
        /// </summary>
        public delegate Point GetDragDropPosition(IInputElement element);

        /// <summary>
        /// DataGridRowを取得する
        /// </summary>
        public static DataGridRow GetDataGridRowItem(this DataGrid datagrid, int index)
        {
            // Rows are looked up only after the generator has finished creating containers; until
            // then every lookup returns null, so no row can match a hit test.
            if (datagrid.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return null;
            return datagrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
        }
        /// <summary>
        /// マウスカーソル下に存在するDataGridRowの行番号を返す
        /// </summary>
        /// <returns>存在しない場合-1</returns>
        public static Int32 GetDataGridItemCurrentRowIndex(this DataGrid datagrid, GetDragDropPosition pos)
        {
            // Rows are tested in order and the first index whose bounds hold the mouse is
            // returned; DefaultIfEmpty(-1) turns no match into -1, for example a press on empty
            // space below the last row.
            return (from index in Enumerable.Range(0, datagrid.Items.Count)
                    where IsTheMouseOnTargetRow(datagrid.GetDataGridRowItem(index), pos)
                    select index).DefaultIfEmpty(-1).FirstOrDefault();
        }

        /// <summary>DataGridRowを取得する</summary>
        /// <param name="index">行番号</param>
        public static DataGridRow GetDataGridRow(this DataGrid datagrid, int index)
        {
            if (index < 0) return null;
            DataGridRow datagridRow = datagrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
            if (datagridRow == null)
            {
                // it may be virtualized, bring into view and try again
                datagrid.UpdateLayout();
                datagrid.ScrollIntoView(datagrid.Items[index]);
                datagridRow = (DataGridRow)datagrid.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return datagridRow;
        }

        /// <summary>
        /// targetの範囲内にマウスがいるかを返す
        /// </summary>
        private static bool IsTheMouseOnTargetRow(Visual target, GetDragDropPosition pos)
        {
            if (target == null) return false;
            // pos is called with the row itself, so the point comes back in the row's own
            // coordinates, which is the same space that GetDescendantBounds uses.
            return VisualTreeHelper.GetDescendantBounds(target).Contains(pos((IInputElement)target));
        }
    }
    #endregion
    #region[DataGridTagMethod]
    /// <summary>
    /// Tagをメソッドチェインで扱えるようにする
    /// </summary>
    public static class DataGridDragAndDrop
	{
		/// <summary>
		/// DataGridのタグを取得する
		/// </summary>
		public static DataGridTagData DropTag(this DataGrid datagrid)
		{
			// The first call stores a new DataGridTagData in Tag and later calls return that same
			// object, so a value set in one event is seen by the next.
			return (datagrid.Tag ?? (datagrid.Tag = new DataGridTagData())) as DataGridTagData;
		}
		public static bool SetDragEnabled(this DataGrid datagrid) => datagrid.DropTag().DragEnabled = true;
		public static bool SetDragDisabled(this DataGrid datagrid) => datagrid.DropTag().DragEnabled = false;
		/// <summary>
		/// PreViewMouseButtonDownイベントに刺す
		/// </summary>
		public static void PreviewMouseButtonDown<T>(DataGrid datagrid, MouseEventArgs e)
		{
			// Dragging stays off until SetDragEnabled is called on this grid, because a new
			// DataGridTagData starts with DragEnabled false.
			if (!datagrid.DropTag().DragEnabled) return;
			datagrid.DropTag().PrevRowIndex = datagrid.GetDataGridItemCurrentRowIndex(e.GetPosition);
			if (datagrid.DropTag().PrevRowIndex < 0)
				return;
			T item = default(T);
			try
			{
				// A failed cast is swallowed and leaves item at default(T), which the next check
				// treats as no item.
				item = (T)datagrid.Items[datagrid.DropTag().PrevRowIndex];
			}
			catch (System.Exception)
			{
			}
			if (EqualityComparer<T>.Default.Equals(item, default(T)))
				return;
			DragDropEffects eff = DragDropEffects.Move;
			// DoDragDrop returns only when the drag ends; if the drop was accepted, the dragged
			// item becomes the selection.
			if (DragDrop.DoDragDrop(datagrid, item, eff) != DragDropEffects.None)
				datagrid.SelectedItem = item;
		}
		/// <summary>
		/// Dropイベントから呼び出す
		/// </summary>
		public static void Drop<T>(DataGrid datagrid, Collection<T> collection, DragEventArgs e)
		{
			// PrevRowIndex stays -1 unless a drag started on a row of this grid, so a drop with no
			// recorded start is ignored.
			if (datagrid.DropTag().PrevRowIndex < 0)
				return;
			int index = datagrid.GetDataGridItemCurrentRowIndex(e.GetPosition);
			if (index < 0) return;
			T temp = collection[datagrid.DropTag().PrevRowIndex];
			collection.RemoveAt(datagrid.DropTag().PrevRowIndex);

			// Items.Count is read after RemoveAt, so it equals the last row's index before the move:
			// a drop on the last row appends, a drop on any other row inserts at that row.
			if (index != datagrid.Items.Count)
				collection.Insert(index, temp);
			else
				collection.Add(temp);
			datagrid.DropTag().PrevRowIndex = -1;
		}
	}
	#endregion
	#region[Expander]

	public static class DataGridRowExpander
	{
		public static void Toggle(object sender, RoutedEventArgs e)
		{
			var row = (sender as Visual).FindParent<DataGridRow>();
			if (row == null) return;
			row.Toggle();
		}

		public static void Toggle(this DataGridRow row)
		{
			// Visible becomes Collapsed; Collapsed or Hidden becomes Visible.
			row.DetailsVisibility = row.DetailsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
		}
	}
	#endregion
}
