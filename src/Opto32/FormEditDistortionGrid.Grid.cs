using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Opto32
{
	// FormEditDistortionGrid: the grid built for the view's image (m_resX by m_resY pixels), its
	// rows and columns added, the selected point moved a pixel by the arrow buttons or to the
	// position typed (Enter), and the grid's file: plain text, the numbers of rows and columns on
	// the first line, then each point's x and y, row by row.

	public partial class FormEditDistortionGrid
	{
		/// <summary>The view the grid shows over and the size of its image in pixels; a grid is
		/// built for it.</summary>
		public void Initialize(COpto32View pView, double resX, double resY)
		{
			m_pView = pView;
			m_resX = resX;
			m_resY = resY;
			m_lbResolution.Text = m_resX + " x " + m_resY;
			m_pView.SetGridEditor(this);
			BuildGrid();
			ShowGrid(m_chkShowGrid.Checked);
		}

		/// <summary>The minimal numbers of rows and columns spread over the image, from edge to
		/// edge.</summary>
		private void BuildGrid()
		{
			if (m_grid == null)
			{
				m_grid = new DistortionGrid();
			}
			m_grid.CreatePoints(m_minNumberOfRows, m_minNumberOfCols, m_resX, m_resY);
			EnableRowAddDeleteButton();
			EnableColumnAddDeleteButton();
		}

		/// <summary>The grid written to the file named in the box.</summary>
		private void SaveGrid()
		{
			if (m_tbFileName.Text.Length == 0)
			{
				ShowError("No file name is given.");
				return;
			}
			try
			{
				using (StreamWriter writer = new StreamWriter(m_tbFileName.Text))
				{
					writer.WriteLine(m_grid.GetNumberOfRows() + " " + m_grid.GetNumberOfColumns());
					for (int row = 0; row < m_grid.GetNumberOfRows(); row++)
					{
						for (int column = 0; column < m_grid.GetNumberOfColumns(); column++)
						{
							GridPoint point = m_grid.GetPoint(row, column);
							writer.WriteLine(point.GetX().ToString("R", CultureInfo.InvariantCulture) + " " + point.GetY().ToString("R", CultureInfo.InvariantCulture));
						}
					}
				}
			}
			catch (Exception exception)
			{
				ShowError(exception.Message);
			}
		}

		/// <summary>The grid read from the file named in the box, or from one browsed for when the
		/// box is empty; a file that cannot be read leaves the grid as it was.</summary>
		private void LoadGrid()
		{
			if (m_tbFileName.Text.Length == 0 && !BrowseFile())
			{
				return;
			}
			try
			{
				string[] lines = File.ReadAllLines(m_tbFileName.Text);
				string[] size = lines[0].Split(' ');
				int rows = int.Parse(size[0], CultureInfo.InvariantCulture);
				int columns = int.Parse(size[1], CultureInfo.InvariantCulture);
				double[] positions = new double[2 * rows * columns];
				for (int i = 0; i < rows * columns; i++)
				{
					string[] position = lines[1 + i].Split(' ');
					positions[2 * i] = double.Parse(position[0], CultureInfo.InvariantCulture);
					positions[2 * i + 1] = double.Parse(position[1], CultureInfo.InvariantCulture);
				}
				m_grid.CreatePoints(rows, columns, m_resX, m_resY);
				for (int i = 0; i < rows * columns; i++)
				{
					GridPoint point = m_grid.GetPoint(i / columns, i % columns);
					point.SetX(positions[2 * i]);
					point.SetY(positions[2 * i + 1]);
				}
			}
			catch (Exception exception)
			{
				ShowError(exception.Message);
			}
			EnableRowAddDeleteButton();
			EnableColumnAddDeleteButton();
		}

		/// <summary>A row after the current one, halfway to the next.</summary>
		private void AddRow()
		{
			int row = m_grid.GetCurrentRow();
			m_grid.AddRow(row);
			m_grid.HandleSelection();
			EnableRowAddDeleteButton();
			ActualizeClient();
		}

		/// <summary>A column after the current one, halfway to the next.</summary>
		private void AddColumn()
		{
			int column = m_grid.GetCurrentColumn();
			m_grid.AddColumn(column);
			m_grid.HandleSelection();
			EnableColumnAddDeleteButton();
			ActualizeClient();
		}

		/// <summary>The selected point moved by (dx, dy) pixels.</summary>
		private void MoveSelectedPoint(double dx, double dy)
		{
			if (IsPointSelected())
			{
				m_selectedPoint = m_grid.GetSelectedPoint();
				m_selectedPoint.SetX(m_selectedPoint.GetX() + dx);
				m_selectedPoint.SetY(m_selectedPoint.GetY() + dy);
				ActualisePosition();
				ActualizeClient();
			}
		}

		private void m_btnUp_Click(object sender, System.EventArgs e)
		{
			MoveSelectedPoint(0, -1);
		}

		private void m_btnDown_Click(object sender, System.EventArgs e)
		{
			MoveSelectedPoint(0, 1);
		}

		private void m_btnLeft_Click(object sender, System.EventArgs e)
		{
			MoveSelectedPoint(-1, 0);
		}

		private void m_btnRight_Click(object sender, System.EventArgs e)
		{
			MoveSelectedPoint(1, 0);
		}

		/// <summary>Enter takes the position typed for the selected point; text that is no number
		/// gives way to the point's position.</summary>
		private void TakePosition(KeyPressEventArgs e, TextBox box, bool isX)
		{
			if (e.KeyChar == '\r' && IsPointSelected())
			{
				e.Handled = true;
				m_selectedPoint = m_grid.GetSelectedPoint();
				double position;
				if (double.TryParse(box.Text, out position))
				{
					if (isX)
					{
						m_selectedPoint.SetX(position);
					}
					else
					{
						m_selectedPoint.SetY(position);
					}
				}
				ActualisePosition();
				ActualizeClient();
			}
		}

		private void m_tbPositionX_KeyPress(object sender, KeyPressEventArgs e)
		{
			TakePosition(e, m_tbPositionX, true);
		}

		private void m_tbPositionY_KeyPress(object sender, KeyPressEventArgs e)
		{
			TakePosition(e, m_tbPositionY, false);
		}

		/// <summary>The point selected in the view: its position shown when it changes, and the
		/// buttons as its row and column allow.</summary>
		private void m_timerActualize_Tick(object sender, System.EventArgs e)
		{
			if (m_grid != null)
			{
				m_grid.HandleSelection();
				GridPoint point = m_grid.GetSelectedPoint();
				if (point != null && point != m_selectedPoint)
				{
					m_selectedPoint = point;
					ActualisePosition();
				}
			}
			EnableRowAddDeleteButton();
			EnableColumnAddDeleteButton();
		}
	}
}
