using System.Collections.Generic;
using System.Drawing;

namespace Opto32
{
	/// <summary>The managed face of the image view (the native COpto32View of src/Module1.ImageView.cs):
	/// the distortion grid editor paints the view again through it and shows its grid over the
	/// view's image, at the view's zoom (+263480 over +263484) and scroll position; while the grid
	/// shows, a click in the view selects the grid point under it.</summary>
	public unsafe class COpto32View
	{
		/// <summary>The faces that show a grid, by their view's window.</summary>
		private static readonly Dictionary<int, COpto32View> s_gridShown = new Dictionary<int, COpto32View>();

		private readonly global::COpto32View* m_view;
		private FormEditDistortionGrid m_gridEditor;

		internal COpto32View(global::COpto32View* view)
		{
			m_view = view;
		}

		private int Window => *(int*)((byte*)m_view + 32);

		private double Scale => (double)*(int*)((byte*)m_view + 263480) / *(int*)((byte*)m_view + 263484);

		/// <summary>The editor whose grid the view shows.</summary>
		internal void SetGridEditor(FormEditDistortionGrid editor)
		{
			m_gridEditor = editor;
		}

		public void Invalidate()
		{
			Module1.InvalidateRect(Window, 0, 1);
		}

		public void ShowGrid(bool show)
		{
			if (show)
			{
				s_gridShown[Window] = this;
			}
			else
			{
				s_gridShown.Remove(Window);
			}
		}

		private static DistortionGrid ShownGrid(int window, out COpto32View face)
		{
			if (s_gridShown.TryGetValue(window, out face) && face.m_gridEditor != null)
			{
				return face.m_gridEditor.GetGrid();
			}
			return null;
		}

		/// <summary>The grid shown over the view's window, drawn after its image on the device
		/// context of its paint.</summary>
		internal static void DrawGrid(int window, int hdc)
		{
			DistortionGrid grid = ShownGrid(window, out COpto32View face);
			Graphics graphics = Screen.GraphicsOf(hdc, out Point origin);
			if (grid != null && graphics != null)
			{
				grid.Draw(graphics, face.Scale, origin);
			}
		}

		/// <summary>A click at (x, y) of the view's window selects the grid point within 5 pixels of
		/// the screen, or none.</summary>
		internal static void SelectGridPoint(int window, int x, int y)
		{
			DistortionGrid grid = ShownGrid(window, out COpto32View face);
			if (grid != null)
			{
				double scale = face.Scale;
				grid.SelectPoint((x + Module1.GetScrollPos(window, 0)) / scale, (y + Module1.GetScrollPos(window, 1)) / scale, 5 / scale);
				face.Invalidate();
			}
		}
	}
}
