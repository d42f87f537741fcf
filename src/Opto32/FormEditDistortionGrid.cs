/*
 * A fixed-size, always-on-top dialog for editing a distortion grid: loading, saving and clearing
 * it, adding or deleting rows and columns, and showing the selected point's X and Y. Each button
 * handler calls a helper that changes m_grid, recomputes which add and delete buttons are enabled,
 * and invalidates m_pView so it repaints. The static flag m_formClosed is shared by every
 * instance. It starts true, the constructor clears it, and FormClosing sets it again. On close,
 * the grid is hidden, stripped of points and lines and disposed, and Dispose later releases the
 * selected point and the designer components.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace Opto32
{
	public partial class FormEditDistortionGrid
		: System.Windows.Forms.Form
	{
		/// <summary>
		/// Sets the row and column minimum of 5 and a selected point at (0, 0) before building the
		/// controls, then marks the dialog as open in the shared static flag.
		/// </summary>
		public FormEditDistortionGrid()
		{
			//
			// Required for Windows Form Designer support
			//
                        m_minNumberOfRows = 5;
                        m_minNumberOfCols = 5;
                        m_selectedPoint = new GridPoint(0, 0);
			InitializeComponent();
                        m_formClosed = false;
		}
		
		/// <summary>
		/// Only requests a repaint; with no view attached it does nothing.
		/// </summary>
		public void ActualizeClient()
		{
			if (!(m_pView==null))
			{
				m_pView.Invalidate();
			}
		}
		public void EnableRowAddDeleteButton()
		{
			if (!(m_grid==null))
			{
				int currentRow = m_grid.GetCurrentRow();
				int rows = m_grid.GetNumberOfRows();
				// Delete is allowed only for an inner row (neither first nor last) and only while
				// rows exceed the minimum. With 5 rows and minimum 5 it stays off; with 6 rows,
				// rows 1 to 4 qualify, but rows 0 and 5 do not.
				if (((currentRow>0) && (currentRow<(rows-1))) && (rows>m_minNumberOfRows))
				{
					this.m_btnDeleteRow.Enabled = true;
				}
				else
				{
					this.m_btnDeleteRow.Enabled = false;
				}
				// Add is allowed for rows 0 through rows-2, so not for the last row and not when
				// no row is current (-1). With 6 rows, rows 0 to 4 qualify.
				if (((currentRow>-1) && (currentRow<(rows-1))))
				{
					this.m_btnAddRow.Enabled = true;
				}
				else
				{
					this.m_btnAddRow.Enabled = false;
				}
			}
			else
			{
				this.m_btnDeleteRow.Enabled = false;
				this.m_btnAddRow.Enabled = false;
			}
		}
		/// <summary>
		/// Same rules as the row version, applied to columns and m_minNumberOfCols.
		/// </summary>
		public void EnableColumnAddDeleteButton()
		{
			if (!(m_grid==null))
			{
				int currentColumn = m_grid.GetCurrentColumn();
				int columns = m_grid.GetNumberOfColumns();
				if (((currentColumn>0) && (currentColumn<(columns-1))) && (columns>m_minNumberOfCols))
				{
					this.m_btnDeleteColumn.Enabled = true;
				}
				else
				{
					this.m_btnDeleteColumn.Enabled = false;
				}
				if (((currentColumn>-1) && (currentColumn<(columns-1))))
				{
					this.m_btnAddColumn.Enabled = true;
				}
				else
				{
					this.m_btnAddColumn.Enabled = false;
				}
			}
			else
			{
				this.m_btnDeleteColumn.Enabled = false;
				this.m_btnAddColumn.Enabled = false;
			}
		}
		public DistortionGrid GetGrid()
		{
			return m_grid;
		}
		/// <summary>
		/// Returns false while no grid is attached, for example after the form has closed.
		/// </summary>
		public bool IsPointSelected()
		{
			bool isSelected = false;
                        if (m_grid!=null)
			{
				isSelected = m_grid.IsPointSelected();
			}
			return isSelected;
		}
		// return true if the dialog is closed
		public static bool IsFormClosed()
		{
			// Static, so it reflects the most recent open or close of any instance of this dialog.
			return m_formClosed;
		}
		/// Clean up any resources being used.
		protected override void Dispose(bool disposing)
		{
                        // On the disposing path, base.Dispose runs even if Cleanup throws.
                        if (disposing)
                        {
                                try
                                {
                                        Cleanup();
                                }
                                finally
                                {
					base.Dispose(true);
                                }
                        }
                        else
                        {
                                base.Dispose(false);
                        }
		}
		
		#region Windows Form Designer generated code
                private Opto32.GridPoint m_selectedPoint; // The point of the grid that is selected and that will be changed with the changes of the position
		private int m_minNumberOfRows; // The minimal number of row of the grid;
		private int m_minNumberOfCols; // The minimal number of columns of the grid
		private System.Windows.Forms.CheckBox m_chkShowGrid;
		private System.Windows.Forms.Button m_btnAddColumn;
		private System.Windows.Forms.Button m_btnAddRow;
		private System.Windows.Forms.Button m_btnClearGrid;
		private System.Windows.Forms.Button m_btnDeleteColumn;
		private System.Windows.Forms.Button m_btnDeleteRow;
		private System.Windows.Forms.Button m_btnDown;
		private System.Windows.Forms.Button m_btnLeft;
		private System.Windows.Forms.Button m_btnLoadGrid;
		private System.Windows.Forms.Button m_btnOk;
		private System.Windows.Forms.Button m_btnRight;
		private System.Windows.Forms.Button m_btnSaveGrid;
		private System.Windows.Forms.Button m_btnUp;
		private System.Windows.Forms.GroupBox m_grpConfiguration;
		private System.Windows.Forms.GroupBox m_grpGrid;
		private System.Windows.Forms.GroupBox m_grpSelectedPoint;
		private System.Windows.Forms.Label m_lbcColumn;
		private System.Windows.Forms.Label m_lbcFile;
		private System.Windows.Forms.Label m_lbcPositionY;
		private System.Windows.Forms.Label m_lbcResolution;
		private System.Windows.Forms.Label m_lbcRow;
		private System.Windows.Forms.Label m_lbcUnitPositionX;
		private System.Windows.Forms.Label m_lbcUnitPositionY;
		private System.Windows.Forms.Label m_lbResolution;
		private System.Windows.Forms.TextBox m_tbFileName;
		private System.Windows.Forms.TextBox m_tbPositionX;
		private System.Windows.Forms.TextBox m_tbPositionY;
                private Opto32.DistortionGrid m_grid;
		private double m_resX;
		private double m_resY;
                private static bool m_formClosed = true; // true if the form 'FormEditDistortionGrid' is closed, false if not
		private System.Windows.Forms.Timer m_timerActualize;
		private System.ComponentModel.IContainer components;
                private Opto32.COpto32View m_pView;
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// 
                void InitializeComponent()
                {
                        this.components = new System.ComponentModel.Container();
                        System.Drawing.Size size;
                        System.Drawing.SizeF sizeF;
                        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormEditDistortionGrid));
                        System.Drawing.Point point;
                        System.Drawing.Size size2;
                        System.Windows.Forms.Label lbcPositionX;
                        lbcPositionX = new System.Windows.Forms.Label();
                        this.m_chkShowGrid = new System.Windows.Forms.CheckBox();
                        this.m_lbcResolution = new System.Windows.Forms.Label();
                        this.m_lbResolution = new System.Windows.Forms.Label();
                        this.m_grpGrid = new System.Windows.Forms.GroupBox();
                        this.m_btnLoadGrid = new System.Windows.Forms.Button();
                        this.m_btnClearGrid = new System.Windows.Forms.Button();
                        this.m_btnSaveGrid = new System.Windows.Forms.Button();
                        this.m_tbFileName = new System.Windows.Forms.TextBox();
                        this.m_lbcFile = new System.Windows.Forms.Label();
                        this.m_btnOk = new System.Windows.Forms.Button();
                        this.m_grpConfiguration = new System.Windows.Forms.GroupBox();
                        this.m_btnDeleteRow = new System.Windows.Forms.Button();
                        this.m_btnAddRow = new System.Windows.Forms.Button();
                        this.m_lbcColumn = new System.Windows.Forms.Label();
                        this.m_btnDeleteColumn = new System.Windows.Forms.Button();
                        this.m_btnAddColumn = new System.Windows.Forms.Button();
                        this.m_lbcRow = new System.Windows.Forms.Label();
                        this.m_grpSelectedPoint = new System.Windows.Forms.GroupBox();
                        this.m_lbcUnitPositionY = new System.Windows.Forms.Label();
                        this.m_lbcUnitPositionX = new System.Windows.Forms.Label();
                        this.m_tbPositionY = new System.Windows.Forms.TextBox();
                        this.m_tbPositionX = new System.Windows.Forms.TextBox();
                        this.m_lbcPositionY = new System.Windows.Forms.Label();
                        this.m_btnRight = new System.Windows.Forms.Button();
                        this.m_btnLeft = new System.Windows.Forms.Button();
                        this.m_btnDown = new System.Windows.Forms.Button();
                        this.m_btnUp = new System.Windows.Forms.Button();
                        this.m_timerActualize = new System.Windows.Forms.Timer(this.components);
                        this.m_grpGrid.SuspendLayout();
                        this.m_grpConfiguration.SuspendLayout();
                        this.m_grpSelectedPoint.SuspendLayout();
                        this.SuspendLayout();
                        //
                        // m_lbcPositionX
                        //
                        lbcPositionX.AutoSize = true;
                        point = new System.Drawing.Point(6, 138);
                        lbcPositionX.Location = point;
                        lbcPositionX.Name = "m_lbcPositionX";
                        size2 = new System.Drawing.Size(57, 13);
                        lbcPositionX.Size = size2;
                        lbcPositionX.TabIndex = 6;
                        lbcPositionX.Text = "Position X:";
                        //
                        // m_chkShowGrid
                        //
                        this.m_chkShowGrid.AutoSize = true;
                        point = new System.Drawing.Point(9, 84);
                        this.m_chkShowGrid.Location = point;
                        this.m_chkShowGrid.Name = "m_chkShowGrid";
                        size = new System.Drawing.Size(75, 17);
                        this.m_chkShowGrid.Size = size;
                        this.m_chkShowGrid.TabIndex = 0;
                        this.m_chkShowGrid.Text = "Show Grid";
                        this.m_chkShowGrid.UseVisualStyleBackColor = true;
                        this.m_chkShowGrid.CheckedChanged += new System.EventHandler(this.m_chkShowGrid_CheckedChanged);
                        //
                        // m_lbcResolution
                        //
                        this.m_lbcResolution.AutoSize = true;
                        point = new System.Drawing.Point(6, 113);
                        this.m_lbcResolution.Location = point;
                        this.m_lbcResolution.Name = "m_lbcResolution";
                        size = new System.Drawing.Size(60, 13);
                        this.m_lbcResolution.Size = size;
                        this.m_lbcResolution.TabIndex = 1;
                        this.m_lbcResolution.Text = "Resolution:";
                        //
                        // m_lbResolution
                        //
                        this.m_lbResolution.AutoSize = true;
                        point = new System.Drawing.Point(72, 113);
                        this.m_lbResolution.Location = point;
                        this.m_lbResolution.Name = "m_lbResolution";
                        size = new System.Drawing.Size(54, 13);
                        this.m_lbResolution.Size = size;
                        this.m_lbResolution.TabIndex = 2;
                        this.m_lbResolution.Text = "640 x 480";
                        //
                        // m_grpGrid
                        //
                        this.m_grpGrid.Controls.Add(this.m_lbResolution);
                        this.m_grpGrid.Controls.Add(this.m_btnLoadGrid);
                        this.m_grpGrid.Controls.Add(this.m_lbcResolution);
                        this.m_grpGrid.Controls.Add(this.m_btnClearGrid);
                        this.m_grpGrid.Controls.Add(this.m_chkShowGrid);
                        this.m_grpGrid.Controls.Add(this.m_btnSaveGrid);
                        this.m_grpGrid.Controls.Add(this.m_tbFileName);
                        this.m_grpGrid.Controls.Add(this.m_lbcFile);
                        point = new System.Drawing.Point(9, 12);
                        this.m_grpGrid.Location = point;
                        this.m_grpGrid.Name = "m_grpGrid";
                        size = new System.Drawing.Size(233, 137);
                        this.m_grpGrid.Size = size;
                        this.m_grpGrid.TabIndex = 3;
                        this.m_grpGrid.TabStop = false;
                        this.m_grpGrid.Text = "Grid";
                        //
                        // m_btnLoadGrid
                        //
                        point = new System.Drawing.Point(25, 46);
                        this.m_btnLoadGrid.Location = point;
                        this.m_btnLoadGrid.Name = "m_btnLoadGrid";
                        size = new System.Drawing.Size(57, 23);
                        this.m_btnLoadGrid.Size = size;
                        this.m_btnLoadGrid.TabIndex = 3;
                        this.m_btnLoadGrid.Text = "Load";
                        this.m_btnLoadGrid.UseVisualStyleBackColor = true;
                        this.m_btnLoadGrid.Click += new System.EventHandler(this.m_btnLoadGrid_Click);
                        //
                        // m_btnClearGrid
                        //
                        point = new System.Drawing.Point(151, 46);
                        this.m_btnClearGrid.Location = point;
                        this.m_btnClearGrid.Name = "m_btnClearGrid";
                        size = new System.Drawing.Size(57, 23);
                        this.m_btnClearGrid.Size = size;
                        this.m_btnClearGrid.TabIndex = 5;
                        this.m_btnClearGrid.Text = "Clear";
                        this.m_btnClearGrid.UseVisualStyleBackColor = true;
                        this.m_btnClearGrid.Click += new System.EventHandler(this.m_btnClearGrid_Click);
                        //
                        // m_btnSaveGrid
                        //
                        point = new System.Drawing.Point(88, 46);
                        this.m_btnSaveGrid.Location = point;
                        this.m_btnSaveGrid.Name = "m_btnSaveGrid";
                        size = new System.Drawing.Size(57, 23);
                        this.m_btnSaveGrid.Size = size;
                        this.m_btnSaveGrid.TabIndex = 4;
                        this.m_btnSaveGrid.Text = "Save";
                        this.m_btnSaveGrid.UseVisualStyleBackColor = true;
                        this.m_btnSaveGrid.Click += new System.EventHandler(this.m_btnSaveGrid_Click);
                        //
                        // m_tbFileName
                        //
                        this.m_tbFileName.ImeMode = System.Windows.Forms.ImeMode.NoControl;
                        point = new System.Drawing.Point(38, 19);
                        this.m_tbFileName.Location = point;
                        this.m_tbFileName.Name = "m_tbFileName";
                        size = new System.Drawing.Size(189, 20);
                        this.m_tbFileName.Size = size;
                        this.m_tbFileName.TabIndex = 1;
                        //
                        // m_lbcFile
                        //
                        this.m_lbcFile.AutoSize = true;
                        point = new System.Drawing.Point(6, 22);
                        this.m_lbcFile.Location = point;
                        this.m_lbcFile.Name = "m_lbcFile";
                        size = new System.Drawing.Size(26, 13);
                        this.m_lbcFile.Size = size;
                        this.m_lbcFile.TabIndex = 0;
                        this.m_lbcFile.Text = "File:";
                        //
                        // m_btnOk
                        //
                        point = new System.Drawing.Point(147, 453);
                        this.m_btnOk.Location = point;
                        this.m_btnOk.Name = "m_btnOk";
                        size = new System.Drawing.Size(98, 27);
                        this.m_btnOk.Size = size;
                        this.m_btnOk.TabIndex = 6;
                        this.m_btnOk.Text = "Ok";
                        this.m_btnOk.UseVisualStyleBackColor = true;
                        this.m_btnOk.Click += new System.EventHandler(this.m_btnOk_Click);
                        //
                        // m_grpConfiguration
                        //
                        this.m_grpConfiguration.Controls.Add(this.m_btnDeleteRow);
                        this.m_grpConfiguration.Controls.Add(this.m_btnAddRow);
                        this.m_grpConfiguration.Controls.Add(this.m_lbcColumn);
                        this.m_grpConfiguration.Controls.Add(this.m_btnDeleteColumn);
                        this.m_grpConfiguration.Controls.Add(this.m_btnAddColumn);
                        this.m_grpConfiguration.Controls.Add(this.m_lbcRow);
                        point = new System.Drawing.Point(9, 155);
                        this.m_grpConfiguration.Location = point;
                        this.m_grpConfiguration.Name = "m_grpConfiguration";
                        size = new System.Drawing.Size(233, 87);
                        this.m_grpConfiguration.Size = size;
                        this.m_grpConfiguration.TabIndex = 7;
                        this.m_grpConfiguration.TabStop = false;
                        this.m_grpConfiguration.Text = "Configuration";
                        //
                        // m_btnDeleteRow
                        //
                        point = new System.Drawing.Point(145, 22);
                        this.m_btnDeleteRow.Location = point;
                        this.m_btnDeleteRow.Name = "m_btnDeleteRow";
                        size = new System.Drawing.Size(82, 23);
                        this.m_btnDeleteRow.Size = size;
                        this.m_btnDeleteRow.TabIndex = 5;
                        this.m_btnDeleteRow.Text = "Delete";
                        this.m_btnDeleteRow.UseVisualStyleBackColor = true;
                        this.m_btnDeleteRow.Click += new System.EventHandler(this.m_btnDeleteRow_Click);
                        //
                        // m_btnAddRow
                        //
                        point = new System.Drawing.Point(57, 22);
                        this.m_btnAddRow.Location = point;
                        this.m_btnAddRow.Name = "m_btnAddRow";
                        size = new System.Drawing.Size(82, 23);
                        this.m_btnAddRow.Size = size;
                        this.m_btnAddRow.TabIndex = 4;
                        this.m_btnAddRow.Text = "Add";
                        this.m_btnAddRow.UseVisualStyleBackColor = true;
                        this.m_btnAddRow.Click += new System.EventHandler(this.m_btnAddRow_Click);
                        //
                        // m_lbcColumn
                        //
                        this.m_lbcColumn.AutoSize = true;
                        point = new System.Drawing.Point(6, 57);
                        this.m_lbcColumn.Location = point;
                        this.m_lbcColumn.Name = "m_lbcColumn";
                        size = new System.Drawing.Size(45, 13);
                        this.m_lbcColumn.Size = size;
                        this.m_lbcColumn.TabIndex = 3;
                        this.m_lbcColumn.Text = "Column:";
                        //
                        // m_btnDeleteColumn
                        //
                        point = new System.Drawing.Point(145, 52);
                        this.m_btnDeleteColumn.Location = point;
                        this.m_btnDeleteColumn.Name = "m_btnDeleteColumn";
                        size = new System.Drawing.Size(82, 23);
                        this.m_btnDeleteColumn.Size = size;
                        this.m_btnDeleteColumn.TabIndex = 2;
                        this.m_btnDeleteColumn.Text = "Delete";
                        this.m_btnDeleteColumn.UseVisualStyleBackColor = true;
                        this.m_btnDeleteColumn.Click += new System.EventHandler(this.m_btnDeleteColumn_Click);
                        //
                        // m_btnAddColumn
                        //
                        point = new System.Drawing.Point(57, 52);
                        this.m_btnAddColumn.Location = point;
                        this.m_btnAddColumn.Name = "m_btnAddColumn";
                        size = new System.Drawing.Size(82, 23);
                        this.m_btnAddColumn.Size = size;
                        this.m_btnAddColumn.TabIndex = 1;
                        this.m_btnAddColumn.Text = "Add";
                        this.m_btnAddColumn.UseVisualStyleBackColor = true;
                        this.m_btnAddColumn.Click += new System.EventHandler(this.m_btnAddColumn_Click);
                        //
                        // m_lbcRow
                        //
                        this.m_lbcRow.AutoSize = true;
                        point = new System.Drawing.Point(6, 27);
                        this.m_lbcRow.Location = point;
                        this.m_lbcRow.Name = "m_lbcRow";
                        size = new System.Drawing.Size(32, 13);
                        this.m_lbcRow.Size = size;
                        this.m_lbcRow.TabIndex = 0;
                        this.m_lbcRow.Text = "Row:";
                        //
                        // m_grpSelectedPoint
                        //
                        this.m_grpSelectedPoint.Controls.Add(this.m_lbcUnitPositionY);
                        this.m_grpSelectedPoint.Controls.Add(this.m_lbcUnitPositionX);
                        this.m_grpSelectedPoint.Controls.Add(this.m_tbPositionY);
                        this.m_grpSelectedPoint.Controls.Add(this.m_tbPositionX);
                        this.m_grpSelectedPoint.Controls.Add(this.m_lbcPositionY);
                        this.m_grpSelectedPoint.Controls.Add(lbcPositionX);
                        this.m_grpSelectedPoint.Controls.Add(this.m_btnRight);
                        this.m_grpSelectedPoint.Controls.Add(this.m_btnLeft);
                        this.m_grpSelectedPoint.Controls.Add(this.m_btnDown);
                        this.m_grpSelectedPoint.Controls.Add(this.m_btnUp);
                        point = new System.Drawing.Point(9, 250);
                        this.m_grpSelectedPoint.Location = point;
                        this.m_grpSelectedPoint.Name = "m_grpSelectedPoint";
                        size = new System.Drawing.Size(232, 197);
                        this.m_grpSelectedPoint.Size = size;
                        this.m_grpSelectedPoint.TabIndex = 8;
                        this.m_grpSelectedPoint.TabStop = false;
                        this.m_grpSelectedPoint.Text = "Position";
                        //
                        // m_lbcUnitPositionY
                        //
                        this.m_lbcUnitPositionY.AutoSize = true;
                        point = new System.Drawing.Point(162, 164);
                        this.m_lbcUnitPositionY.Location = point;
                        this.m_lbcUnitPositionY.Name = "m_lbcUnitPositionY";
                        size = new System.Drawing.Size(29, 13);
                        this.m_lbcUnitPositionY.Size = size;
                        this.m_lbcUnitPositionY.TabIndex = 11;
                        this.m_lbcUnitPositionY.Text = "Pixel";
                        //
                        // m_lbcUnitPositionX
                        //
                        this.m_lbcUnitPositionX.AutoSize = true;
                        point = new System.Drawing.Point(162, 138);
                        this.m_lbcUnitPositionX.Location = point;
                        this.m_lbcUnitPositionX.Name = "m_lbcUnitPositionX";
                        size = new System.Drawing.Size(29, 13);
                        this.m_lbcUnitPositionX.Size = size;
                        this.m_lbcUnitPositionX.TabIndex = 10;
                        this.m_lbcUnitPositionX.Text = "Pixel";
                        //
                        // m_tbPositionY
                        //
                        point = new System.Drawing.Point(69, 161);
                        this.m_tbPositionY.Location = point;
                        this.m_tbPositionY.Name = "m_tbPositionY";
                        size = new System.Drawing.Size(87, 20);
                        this.m_tbPositionY.Size = size;
                        this.m_tbPositionY.TabIndex = 9;
                        this.m_tbPositionY.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
                        this.m_tbPositionY.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.m_tbPositionY_KeyPress);
                        //
                        // m_tbPositionX
                        //
                        point = new System.Drawing.Point(69, 135);
                        this.m_tbPositionX.Location = point;
                        this.m_tbPositionX.Name = "m_tbPositionX";
                        size = new System.Drawing.Size(87, 20);
                        this.m_tbPositionX.Size = size;
                        this.m_tbPositionX.TabIndex = 8;
                        this.m_tbPositionX.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
                        this.m_tbPositionX.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.m_tbPositionX_KeyPress);
                        //
                        // m_lbcPositionY
                        //
                        this.m_lbcPositionY.AutoSize = true;
                        point = new System.Drawing.Point(6, 164);
                        this.m_lbcPositionY.Location = point;
                        this.m_lbcPositionY.Name = "m_lbcPositionY";
                        size = new System.Drawing.Size(57, 13);
                        this.m_lbcPositionY.Size = size;
                        this.m_lbcPositionY.TabIndex = 7;
                        this.m_lbcPositionY.Text = "Position Y:";
                        //
                        // m_btnRight
                        //
                        this.m_btnRight.Image = ((System.Drawing.Image)(resources.GetObject("m_btnRight.Image")));
                        point = new System.Drawing.Point(133, 56);
                        this.m_btnRight.Location = point;
                        this.m_btnRight.Name = "m_btnRight";
                        size = new System.Drawing.Size(30, 30);
                        this.m_btnRight.Size = size;
                        this.m_btnRight.TabIndex = 5;
                        this.m_btnRight.UseVisualStyleBackColor = true;
                        this.m_btnRight.Click += new System.EventHandler(this.m_btnRight_Click);
                        //
                        // m_btnLeft
                        //
                        this.m_btnLeft.Image = ((System.Drawing.Image)(resources.GetObject("m_btnLeft.Image")));
                        point = new System.Drawing.Point(69, 56);
                        this.m_btnLeft.Location = point;
                        this.m_btnLeft.Name = "m_btnLeft";
                        size = new System.Drawing.Size(30, 30);
                        this.m_btnLeft.Size = size;
                        this.m_btnLeft.TabIndex = 4;
                        this.m_btnLeft.UseVisualStyleBackColor = true;
                        this.m_btnLeft.Click += new System.EventHandler(this.m_btnLeft_Click);
                        //
                        // m_btnDown
                        //
                        this.m_btnDown.Image = ((System.Drawing.Image)(resources.GetObject("m_btnDown.Image")));
                        point = new System.Drawing.Point(101, 89);
                        this.m_btnDown.Location = point;
                        this.m_btnDown.Name = "m_btnDown";
                        size = new System.Drawing.Size(30, 30);
                        this.m_btnDown.Size = size;
                        this.m_btnDown.TabIndex = 3;
                        this.m_btnDown.UseVisualStyleBackColor = true;
                        this.m_btnDown.Click += new System.EventHandler(this.m_btnDown_Click);
                        //
                        // m_btnUp
                        //
                        this.m_btnUp.Image = ((System.Drawing.Image)(resources.GetObject("m_btnUp.Image")));
                        point = new System.Drawing.Point(101, 23);
                        this.m_btnUp.Location = point;
                        this.m_btnUp.Name = "m_btnUp";
                        size = new System.Drawing.Size(30, 30);
                        this.m_btnUp.Size = size;
                        this.m_btnUp.TabIndex = 2;
                        this.m_btnUp.UseVisualStyleBackColor = true;
                        this.m_btnUp.Click += new System.EventHandler(this.m_btnUp_Click);
                        //
                        // m_timerActualize
                        //
                        this.m_timerActualize.Enabled = true;
                        this.m_timerActualize.Tick += new System.EventHandler(this.m_timerActualize_Tick);
                        //
                        // FormEditDistortionGrid
                        //
                        sizeF = new System.Drawing.SizeF(6F, 13F);
                        this.AutoScaleDimensions = sizeF;
                        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                        size = new System.Drawing.Size(251, 485);
                        this.ClientSize = size;
                        this.Controls.Add(this.m_grpSelectedPoint);
                        this.Controls.Add(this.m_grpConfiguration);
                        this.Controls.Add(this.m_btnOk);
                        this.Controls.Add(this.m_grpGrid);
                        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                        this.MaximizeBox = false;
                        this.MinimizeBox = false;
                        this.Name = "FormEditDistortionGrid";
                        this.ShowIcon = false;
                        this.ShowInTaskbar = false;
                        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                        this.Text = "Edit Distortion Grid";
                        this.TopMost = true;
                        this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormEditDistortionGrid_FormClosed);
                        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormEditDistortionGrid_FormClosing);
                        this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormEditDistortionGrid_MouseMove);
                        this.m_grpGrid.ResumeLayout(false);
                        this.m_grpGrid.PerformLayout();
                        this.m_grpConfiguration.ResumeLayout(false);
                        this.m_grpConfiguration.PerformLayout();
                        this.m_grpSelectedPoint.ResumeLayout(false);
                        this.m_grpSelectedPoint.PerformLayout();
                        this.ResumeLayout(false);
                }
                #endregion

                #region Window Handlers
                /// <summary>
                /// Shows an open-file dialog filtered to .txt files. Only OK copies the chosen path
                /// into the file-name box. On cancel the box keeps its old text, and the result
                /// tells the caller which happened.
                /// </summary>
                private bool BrowseFile()
                {
			// Configure open file dialog box
			System.Windows.Forms.OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
			dlg.FilterIndex = 1;
			dlg.RestoreDirectory = true;
			
			// Show open file dialog box
			bool userPressedOk =  dlg.ShowDialog()==System.Windows.Forms.DialogResult.OK;
			
			// Process open file dialog box results
			if (userPressedOk)
			{
				m_tbFileName.Text = dlg.FileName;
			}
			
			return userPressedOk;
		}
		
		/// <summary>
		/// The button state is recomputed after HandleSelection, so it reads the current column as
		/// the grid leaves it. Only the column buttons are refreshed here.
		/// </summary>
		private void DeleteColumn()
		{
			int column = m_grid.GetCurrentColumn();
			m_grid.DeleteColumn(column);
	                m_grid.HandleSelection();
	                EnableColumnAddDeleteButton();
	                ActualizeClient();
		}
		
		/// <summary>
		/// Row counterpart of DeleteColumn: delete, let the grid update its selection, refresh only
		/// the row buttons, then repaint.
		/// </summary>
		private void DeleteRow()
		{
			int row = m_grid.GetCurrentRow();
			m_grid.DeleteRow(row);
		        m_grid.HandleSelection();
		        EnableRowAddDeleteButton();
		        ActualizeClient();
		}
		
		// Show an Error-Messagebox with the message 'message'
		private void ShowError(string message)
		{
			MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		
                // show or hide the grid
                private void ShowGrid(bool enabled)
                {
                        // Without a view, the show or hide request is skipped, but a repaint is
                        // still requested (which also does nothing then).
                        if (!(this.m_pView==null))
                                this.m_pView.ShowGrid(enabled);
                        ActualizeClient();
                }

		/// <summary>
		/// Writes the selected point's coordinates with the default ToString formatting of the
		/// current culture.
		/// </summary>
		private void ActualisePosition()
		{
			double x = m_selectedPoint.GetX();
			m_tbPositionX.Text = x.ToString();
			double y = m_selectedPoint.GetY();
			m_tbPositionY.Text = y.ToString();
		}
		/// <summary>
		/// Copies the text as ANSI into unmanaged memory, hands the pointer to Assign, and frees
		/// the buffer immediately after Assign returns.
		/// </summary>
		private unsafe void MarshalString(string text, std.basic_string* destination)
		{
			IntPtr buffer = Marshal.StringToHGlobalAnsi(text);
			sbyte* chars = (sbyte*)buffer.ToPointer();
			std.basic_string.Assign(destination, chars);
			IntPtr bufferToFree = new IntPtr((void*)chars);
			Marshal.FreeHGlobal(bufferToFree);
		}
		#endregion
		
                #region Form handlers
		private void m_chkShowGrid_CheckedChanged(object sender, System.EventArgs e)
		{
			ShowGrid(m_chkShowGrid.Checked);
		}
		private void m_btnOk_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		
		/// <summary>
		/// Points are removed only when a grid exists, but the file name is always emptied and
		/// BuildGrid always runs before the repaint.
		/// </summary>
		private void m_btnClearGrid_Click(object sender, System.EventArgs e)
		{
			if (!(m_grid==null))
			{
				m_grid.DeleteAllPoints();
			}
			m_tbFileName.Text = "";
			BuildGrid();
	                ActualizeClient();
		}


		private void m_btnSaveGrid_Click(object sender, System.EventArgs e)
		{
			SaveGrid();
		}
		
		private void m_btnLoadGrid_Click(object sender, System.EventArgs e)
		{
			// The timer is switched off for the load and repaint and switched back on only after
			// both finish.
			m_timerActualize.Enabled = false;
			LoadGrid();
			ActualizeClient();
			m_timerActualize.Enabled = true;
		}
		
		private void FormEditDistortionGrid_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			// The grid is hidden in the view first. The timer is stopped before the grid is torn
			// down.
			ShowGrid(false);
			m_timerActualize.Enabled = false;
			m_timerActualize.Stop();
			if (!(m_grid==null))
			{
				m_grid.DeleteAllPoints();
				if (!(m_grid==null))
				{
					m_grid.DeleteAllLines();
					m_grid.Dispose();
				}
				// Setting m_grid to null sends later calls such as IsPointSelected and the
				// button-enabling methods down their null paths.
				m_grid = null;
			}
		}
		private void m_btnAddRow_Click(object sender, System.EventArgs e)
		{
			AddRow();
		}
		
		private void m_btnAddColumn_Click(object sender, System.EventArgs e)
		{
			AddColumn();
		}
		
		private void m_btnDeleteRow_Click(object sender, System.EventArgs e)
		{
			DeleteRow();
		}
		
		private void m_btnDeleteColumn_Click(object sender, System.EventArgs e)
		{
			DeleteColumn();
		}
		
		private void FormEditDistortionGrid_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// FormClosing fires before FormClosed, so the static flag reads true before the grid
			// is torn down.
			m_formClosed = true;
		}

                private void FormEditDistortionGrid_MouseMove(object sender,
                                                              System.Windows.Forms.MouseEventArgs e)
                {
                        // Takes focus on mouse movement only when the application has no active
                        // form.
                        if (System.Windows.Forms.Form.ActiveForm == null)
                        { // focus this window when the application has no active form
                                this.Focus();
                        }
                }
                #endregion
                #region Destructor and Cleanup
                /// <summary>
                /// Detaches the selected point from its grid line before disposing it. Nulling the
                /// field makes a second call skip that step.
                /// </summary>
                private void Cleanup()
                {
                        if (m_selectedPoint != null)
                        {
                                GridPoint sp = m_selectedPoint;
                                sp.ClearConnectedGridLine();
                                sp.Dispose();
                                m_selectedPoint = null;
                        }
                        if (components != null)
                        {
                                components.Dispose();
                        }
                }
                #endregion
	}
}
