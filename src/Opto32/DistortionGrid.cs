using System;
using System.Collections.Generic;
using System.Drawing;

namespace Opto32
{
	// The distortion grid that FormEditDistortionGrid edits: rows and columns of points in image
	// pixels, the lines between neighbouring points, and the point selected in the image view.

	/// <summary>A point of the distortion grid: its position in pixels and the grid lines that end
	/// at it.</summary>
	public class GridPoint : IDisposable
	{
		private double m_x;
		private double m_y;
		private List<GridLine> m_connectedGridLines = new List<GridLine>();

		public GridPoint(double x, double y)
		{
			m_x = x;
			m_y = y;
		}

		public double GetX()
		{
			return m_x;
		}

		public double GetY()
		{
			return m_y;
		}

		public void SetX(double x)
		{
			m_x = x;
		}

		public void SetY(double y)
		{
			m_y = y;
		}

		public void ConnectGridLine(GridLine line)
		{
			m_connectedGridLines.Add(line);
		}

		public void ClearConnectedGridLine()
		{
			m_connectedGridLines.Clear();
		}

		public void Dispose()
		{
			ClearConnectedGridLine();
		}
	}

	/// <summary>A line of the grid between two neighbouring points.</summary>
	public class GridLine
	{
		private GridPoint m_start;
		private GridPoint m_end;

		public GridLine(GridPoint start, GridPoint end)
		{
			m_start = start;
			m_end = end;
			start.ConnectGridLine(this);
			end.ConnectGridLine(this);
		}

		public GridPoint GetStart()
		{
			return m_start;
		}

		public GridPoint GetEnd()
		{
			return m_end;
		}
	}

	/// <summary>The grid: its points row by row, the lines between them, and the selected point
	/// with its row and column (-1 when none is selected).</summary>
	public class DistortionGrid : IDisposable
	{
		private List<List<GridPoint>> m_rows = new List<List<GridPoint>>();
		private List<GridLine> m_lines = new List<GridLine>();
		private GridPoint m_selectedPoint;
		private int m_currentRow = -1;
		private int m_currentColumn = -1;

		/// <summary>rows by columns points spread evenly from (0, 0) to (width, height).</summary>
		public void CreatePoints(int rows, int columns, double width, double height)
		{
			DeleteAllPoints();
			for (int row = 0; row < rows; row++)
			{
				List<GridPoint> points = new List<GridPoint>();
				for (int column = 0; column < columns; column++)
				{
					points.Add(new GridPoint(width * column / (columns - 1), height * row / (rows - 1)));
				}
				m_rows.Add(points);
			}
			ConnectPoints();
		}

		public int GetNumberOfRows()
		{
			return m_rows.Count;
		}

		public int GetNumberOfColumns()
		{
			return m_rows.Count > 0 ? m_rows[0].Count : 0;
		}

		public GridPoint GetPoint(int row, int column)
		{
			return m_rows[row][column];
		}

		public int GetCurrentRow()
		{
			return m_currentRow;
		}

		public int GetCurrentColumn()
		{
			return m_currentColumn;
		}

		public bool IsPointSelected()
		{
			return m_selectedPoint != null;
		}

		public GridPoint GetSelectedPoint()
		{
			return m_selectedPoint;
		}

		/// <summary>The point nearest to (x, y) within distance is selected; none when no point is
		/// that near.</summary>
		public void SelectPoint(double x, double y, double distance)
		{
			m_selectedPoint = null;
			foreach (List<GridPoint> points in m_rows)
			{
				foreach (GridPoint point in points)
				{
					double pointDistance = Math.Sqrt((point.GetX() - x) * (point.GetX() - x) + (point.GetY() - y) * (point.GetY() - y));
					if (pointDistance <= distance)
					{
						m_selectedPoint = point;
						distance = pointDistance;
					}
				}
			}
			HandleSelection();
		}

		/// <summary>The current row and column are those of the selected point; a point no longer in
		/// the grid is not selected.</summary>
		public void HandleSelection()
		{
			m_currentRow = -1;
			m_currentColumn = -1;
			for (int row = 0; row < m_rows.Count; row++)
			{
				int column = m_rows[row].IndexOf(m_selectedPoint);
				if (column >= 0)
				{
					m_currentRow = row;
					m_currentColumn = column;
				}
			}
			if (m_currentRow == -1)
			{
				m_selectedPoint = null;
			}
		}

		/// <summary>A row after row, each point halfway to the point below.</summary>
		public void AddRow(int row)
		{
			List<GridPoint> points = new List<GridPoint>();
			for (int column = 0; column < GetNumberOfColumns(); column++)
			{
				GridPoint above = m_rows[row][column];
				GridPoint below = m_rows[row + 1][column];
				points.Add(new GridPoint((above.GetX() + below.GetX()) / 2, (above.GetY() + below.GetY()) / 2));
			}
			m_rows.Insert(row + 1, points);
			ConnectPoints();
		}

		/// <summary>A column after column, each point halfway to the point on its right.</summary>
		public void AddColumn(int column)
		{
			foreach (List<GridPoint> points in m_rows)
			{
				GridPoint left = points[column];
				GridPoint right = points[column + 1];
				points.Insert(column + 1, new GridPoint((left.GetX() + right.GetX()) / 2, (left.GetY() + right.GetY()) / 2));
			}
			ConnectPoints();
		}

		public void DeleteRow(int row)
		{
			foreach (GridPoint point in m_rows[row])
			{
				point.Dispose();
			}
			m_rows.RemoveAt(row);
			ConnectPoints();
		}

		public void DeleteColumn(int column)
		{
			foreach (List<GridPoint> points in m_rows)
			{
				points[column].Dispose();
				points.RemoveAt(column);
			}
			ConnectPoints();
		}

		public void DeleteAllPoints()
		{
			DeleteAllLines();
			foreach (List<GridPoint> points in m_rows)
			{
				foreach (GridPoint point in points)
				{
					point.Dispose();
				}
			}
			m_rows.Clear();
			HandleSelection();
		}

		public void DeleteAllLines()
		{
			foreach (GridLine line in m_lines)
			{
				line.GetStart().ClearConnectedGridLine();
				line.GetEnd().ClearConnectedGridLine();
			}
			m_lines.Clear();
		}

		public void Dispose()
		{
			DeleteAllPoints();
		}

		/// <summary>The lines between each point and its neighbours on the right and below.</summary>
		private void ConnectPoints()
		{
			DeleteAllLines();
			for (int row = 0; row < m_rows.Count; row++)
			{
				for (int column = 0; column < m_rows[row].Count; column++)
				{
					if (column + 1 < m_rows[row].Count)
					{
						m_lines.Add(new GridLine(m_rows[row][column], m_rows[row][column + 1]));
					}
					if (row + 1 < m_rows.Count)
					{
						m_lines.Add(new GridLine(m_rows[row][column], m_rows[row + 1][column]));
					}
				}
			}
		}

		/// <summary>The lines, and the selected point as a small square, with the image's pixel
		/// (x, y) at (origin.X + x * scale, origin.Y + y * scale).</summary>
		public void Draw(Graphics graphics, double scale, Point origin)
		{
			Func<GridPoint, PointF> at = point => new PointF((float)(origin.X + point.GetX() * scale), (float)(origin.Y + point.GetY() * scale));
			foreach (GridLine line in m_lines)
			{
				graphics.DrawLine(Pens.Red, at(line.GetStart()), at(line.GetEnd()));
			}
			if (m_selectedPoint != null)
			{
				PointF centre = at(m_selectedPoint);
				graphics.DrawRectangle(Pens.Yellow, centre.X - 3, centre.Y - 3, 6, 6);
			}
		}
	}
}
