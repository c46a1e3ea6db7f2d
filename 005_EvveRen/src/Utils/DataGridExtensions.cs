/*
 * Finds the realised row and cell containers of a WPF DataGrid by index. When virtualisation has
 * not generated a container yet, it scrolls the item into view, forces a layout pass and asks the
 * generator again.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EvveRen.Utils
{
	public static class DataGridExtensions
	{
		public static DataGridCell GetCell(this DataGrid grid, DataGridRow row, int column)
		{
			var presenter = row.FindChild<DataGridCellsPresenter>();
			// Null when the row is null or not yet templated. FindChild returns null for a null
			// parent, so GetCell(int,int) also returns null when GetRow yields no row.
			if (presenter == null)
				return null;

			if (presenter.ItemContainerGenerator.ContainerFromIndex(column) is not DataGridCell cell)
			{
				var columnItem = grid.Columns[column];
				grid.ScrollIntoView(row, columnItem);
				grid.UpdateLayout();
				cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
			}

			return cell;
		}

		public static DataGridCell GetCell(this DataGrid grid, int row, int column)
		{
			var rowContainer = grid.GetRow(row);
			return grid.GetCell(rowContainer, column);
		}

		public static DataGridRow GetRow(this DataGrid dataGrid, int idx)
		{
			DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(idx);
			if (row == null)
			{
				dataGrid.ScrollIntoView(dataGrid.Items[idx]);
				dataGrid.UpdateLayout();
				row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(idx);
			}
			return row;
		}
	}
}
