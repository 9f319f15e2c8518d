using System;

namespace EpisodeRenamer7
{
	#region[DataGridTagData]

	/// <summary>
	/// Per-grid drag state kept in DataGrid.Tag; a PrevRowIndex below zero means no drag source.
	/// </summary>
	public class DataGridTagData
	{
		/// <summary>
		/// Drag＆Dropがデータグリッド行で可能か
		/// </summary>
		public bool DragEnabled { get; set; }
		/// <summary>
		/// Dropしたときに使用する前の位置
		/// </summary>
		public Int32 PrevRowIndex { get; set; } = -1;
	}
	#endregion

}
