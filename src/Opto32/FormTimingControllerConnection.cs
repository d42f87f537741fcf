/*
 * Lets the user pick a timing controller type for one sweep unit and shows a matching
 * connection-data editor form inside a panel of this fixed dialog. setData stores the unit number,
 * ID, type and config file name, then fills the type list, loads unit data and builds the editor
 * view, so it must be called before the form is used. A committed choice in the type combo box
 * swaps the embedded view. Save calls saveData, and Close passes the unit number to
 * Module1.set_sweep_unit before closing.
 */
#pragma warning disable CA1416
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.Runtime.InteropServices;

namespace Opto32
{
	// FormTimingControllerConnection

	public partial class FormTimingControllerConnection : Form
	{

        private GroupBox m_gbSweepUnit;
		private TextBox m_tbSweepUnitName;
		private Label m_lbcSweepUnitName;
		private GroupBox m_gbConnectionData;
		private Button m_btnSave;
		private Button m_btnClose;
		private Panel m_panelTimingController;
		private GroupBox m_gbTimingController;
		private ComboBox m_cbType;
		private Label m_lbcType;

		/// <summary>
		/// Unit number passed back to Module1.set_sweep_unit on Close; the embedded views receive
		/// the unit ID instead.
		/// </summary>
		private int m_sweepUnitNo;
		private int m_sweepUnitID;
		private int m_sweepUnitType;

		/// <summary>
		/// Chosen timing controller type; after a committed selection it equals the combo box
		/// index, and it selects the view loadConnectionDataView builds.
		/// </summary>
		private int m_tcType;

		private string m_configFileName;

		/// <summary>
		/// The currently embedded editor form; it is replaced, not reused, each time the type
		/// changes.
		/// </summary>
		private Form m_viewConnectionData;

		private System.ComponentModel.Container components;


		public FormTimingControllerConnection()
		{
			m_sweepUnitNo = 0;
			m_sweepUnitID = 0;
			m_sweepUnitType = 0;

			m_tcType = 0;

			m_viewConnectionData = null;

			InitializeComponent();
		}

		/// <summary>
		/// The fields are set first because loadConnectionDataView reads m_sweepUnitID, m_tcType
		/// and m_configFileName.
		/// </summary>
		public void setData(int sweepUnitNo, int sweepUnitID, int sweepUnitType, string configFileName)
		{
            m_sweepUnitNo = sweepUnitNo;
			m_sweepUnitID = sweepUnitID;
			m_sweepUnitType = sweepUnitType;
			m_configFileName = configFileName;

			fillCBTimingController();
			loadSweepUnitData();
            loadConnectionDataView();
		}

        /// <summary>
        /// Returns name unchanged unless it is empty, then falls back to a label chosen by
        /// m_sweepUnitType: an empty name with type 16 gives "SSU11-10", and type 6 gives "Unknown
        /// Type". A null name throws on the Length check.
        /// </summary>
        private string getSweepUnitName(string name)
		{
            string sName;
            if (name.Length == 0)
            {
				switch (m_sweepUnitType)
				{
					case 0:
						sName = "TSU12-10";
						break;
					case 1:
						sName = "TSU11-10";
						break;
					case 2:
						sName = "TSU12-51";
						break;
					case 3:
						sName = "TSU11-51";
						break;
					case 4:
						sName = "TSU21-10";
						break;
					case 5:
						sName = "TSU22-10";
						break;
					case 16:
						sName = "SSU11-10";
						break;
					case 17:
						sName = "SSU11-10/H2";
						break;
					case 18:
						sName = "SBU21-10";
						break;
					default:
						sName = "Unknown Type";
						break;
				}
            }
            else
            {
                sName = name;
            }

			return sName;
		}

        private void loadConnectionDataView ()
        {
            // Closing and disposing the old view before creating the next keeps only one editor in
            // the panel at a time.
            if (m_viewConnectionData != null)
            {
                m_viewConnectionData.Close();
                m_viewConnectionData.Dispose(); 
                m_viewConnectionData = null;
            }

            switch (m_tcType)
			{
				case 0:
					m_viewConnectionData = new ViewTimingControllerConnectionNone();
					((ViewTimingControllerConnectionNone)m_viewConnectionData).setData(m_sweepUnitID, m_tcType, m_configFileName);
					break;
				case 1:
					m_viewConnectionData = new ViewTimingControllerConnectionTDC();
					((ViewTimingControllerConnectionTDC)m_viewConnectionData).setData(m_sweepUnitID, m_tcType, m_configFileName);
					break;
				case 2:
					m_viewConnectionData = new ViewTimingControllerConnectionDG645();
					((ViewTimingControllerConnectionDG645)m_viewConnectionData).setData(m_sweepUnitID, m_tcType, m_configFileName);
					break;
				case 3:
					m_viewConnectionData = new ViewTimingControllerConnectionInternalDelay();
					((ViewTimingControllerConnectionInternalDelay)m_viewConnectionData).setData(m_sweepUnitID, m_tcType, m_configFileName);
					break;
				// Any type outside 0 to 3, such as -1 when nothing is selected, gets the same view
				// as type 0.
				default:
					m_viewConnectionData = new ViewTimingControllerConnectionNone();
					((ViewTimingControllerConnectionNone)m_viewConnectionData).setData(m_sweepUnitID, m_tcType, m_configFileName);
					break;
			}

			if (m_viewConnectionData != null)
			{
				// A Form can be added to another control's Controls collection only once TopLevel
				// is false; otherwise Add throws.
				m_viewConnectionData.TopLevel = false;
				m_panelTimingController.Controls.Add(m_viewConnectionData);
				m_viewConnectionData.Show();
			} 
		}

        private void InitializeComponent()
		{
            this.m_gbSweepUnit = new System.Windows.Forms.GroupBox();
            this.m_tbSweepUnitName = new System.Windows.Forms.TextBox();
            this.m_lbcSweepUnitName = new System.Windows.Forms.Label();
            this.m_gbConnectionData = new System.Windows.Forms.GroupBox();
            this.m_panelTimingController = new System.Windows.Forms.Panel();
            this.m_btnSave = new System.Windows.Forms.Button();
            this.m_btnClose = new System.Windows.Forms.Button();
            this.m_gbTimingController = new System.Windows.Forms.GroupBox();
            this.m_cbType = new System.Windows.Forms.ComboBox();
            this.m_lbcType = new System.Windows.Forms.Label();
            this.m_gbSweepUnit.SuspendLayout();
            this.m_gbConnectionData.SuspendLayout();
            this.m_gbTimingController.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_gbSweepUnit
            // 
            this.m_gbSweepUnit.Controls.Add(this.m_tbSweepUnitName);
            this.m_gbSweepUnit.Controls.Add(this.m_lbcSweepUnitName);
            this.m_gbSweepUnit.Location = new System.Drawing.Point(12, 12);
            this.m_gbSweepUnit.Name = "m_gbSweepUnit";
            this.m_gbSweepUnit.Size = new System.Drawing.Size(200, 56);
            this.m_gbSweepUnit.TabIndex = 0;
            this.m_gbSweepUnit.TabStop = false;
            this.m_gbSweepUnit.Text = "Sweep Unit";
            // 
            // m_tbSweepUnitName
            // 
            this.m_tbSweepUnitName.Location = new System.Drawing.Point(46, 21);
            this.m_tbSweepUnitName.Name = "m_tbSweepUnitName";
            this.m_tbSweepUnitName.Size = new System.Drawing.Size(148, 20);
            this.m_tbSweepUnitName.TabIndex = 1;
            // 
            // m_lbcSweepUnitName
            // 
            this.m_lbcSweepUnitName.AutoSize = true;
            this.m_lbcSweepUnitName.Location = new System.Drawing.Point(6, 24);
            this.m_lbcSweepUnitName.Name = "m_lbcSweepUnitName";
            this.m_lbcSweepUnitName.Size = new System.Drawing.Size(38, 13);
            this.m_lbcSweepUnitName.TabIndex = 0;
            this.m_lbcSweepUnitName.Text = "Name:";
            // 
            // m_gbConnectionData
            // 
            this.m_gbConnectionData.Controls.Add(this.m_panelTimingController);
            this.m_gbConnectionData.Location = new System.Drawing.Point(13, 138);
            this.m_gbConnectionData.Name = "m_gbConnectionData";
            this.m_gbConnectionData.Size = new System.Drawing.Size(199, 97);
            this.m_gbConnectionData.TabIndex = 1;
            this.m_gbConnectionData.TabStop = false;
            this.m_gbConnectionData.Text = "Connection Data:";
            // 
            // m_panelTimingController
            // 
            this.m_panelTimingController.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_panelTimingController.Location = new System.Drawing.Point(3, 16);
            this.m_panelTimingController.Name = "m_panelTimingController";
            this.m_panelTimingController.Size = new System.Drawing.Size(193, 78);
            this.m_panelTimingController.TabIndex = 0;
            // 
            // m_btnSave
            // 
            this.m_btnSave.Location = new System.Drawing.Point(11, 242);
            this.m_btnSave.Name = "m_btnSave";
            this.m_btnSave.Size = new System.Drawing.Size(98, 27);
            this.m_btnSave.TabIndex = 2;
            this.m_btnSave.Text = "Save";
            this.m_btnSave.UseVisualStyleBackColor = true;
            this.m_btnSave.Click += new System.EventHandler(this.m_btnSave_Click);
            // 
            // m_btnClose
            // 
            this.m_btnClose.Location = new System.Drawing.Point(115, 242);
            this.m_btnClose.Name = "m_btnClose";
            this.m_btnClose.Size = new System.Drawing.Size(98, 27);
            this.m_btnClose.TabIndex = 3;
            this.m_btnClose.Text = "Close";
            this.m_btnClose.UseVisualStyleBackColor = true;
            this.m_btnClose.Click += new System.EventHandler(this.m_btnClose_Click);
            // 
            // m_gbTimingController
            // 
            this.m_gbTimingController.Controls.Add(this.m_cbType);
            this.m_gbTimingController.Controls.Add(this.m_lbcType);
            this.m_gbTimingController.Location = new System.Drawing.Point(12, 75);
            this.m_gbTimingController.Name = "m_gbTimingController";
            this.m_gbTimingController.Size = new System.Drawing.Size(200, 56);
            this.m_gbTimingController.TabIndex = 4;
            this.m_gbTimingController.TabStop = false;
            this.m_gbTimingController.Text = "Timing Controller";
            // 
            // m_cbType
            // 
            this.m_cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_cbType.FormattingEnabled = true;
            this.m_cbType.Location = new System.Drawing.Point(46, 21);
            this.m_cbType.Name = "m_cbType";
            this.m_cbType.Size = new System.Drawing.Size(148, 21);
            this.m_cbType.TabIndex = 1;
            this.m_cbType.SelectionChangeCommitted += new System.EventHandler(this.m_cbType_SelectionChangeCommitted);
            // 
            // m_lbcType
            // 
            this.m_lbcType.AutoSize = true;
            this.m_lbcType.Location = new System.Drawing.Point(6, 24);
            this.m_lbcType.Name = "m_lbcType";
            this.m_lbcType.Size = new System.Drawing.Size(34, 13);
            this.m_lbcType.TabIndex = 0;
            this.m_lbcType.Text = "Type:";
            // 
            // FormTimingControllerConnection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(224, 278);
            this.Controls.Add(this.m_gbTimingController);
            this.Controls.Add(this.m_btnClose);
            this.Controls.Add(this.m_btnSave);
            this.Controls.Add(this.m_gbConnectionData);
            this.Controls.Add(this.m_gbSweepUnit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormTimingControllerConnection";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Timing Controller Connection";
            this.TopMost = true;
            this.m_gbSweepUnit.ResumeLayout(false);
            this.m_gbSweepUnit.PerformLayout();
            this.m_gbConnectionData.ResumeLayout(false);
            this.m_gbTimingController.ResumeLayout(false);
            this.m_gbTimingController.PerformLayout();
            this.ResumeLayout(false);

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Copies text into a native ANSI buffer for Module1.AssignRecordText, then frees that buffer, so AssignRecordText
        /// must not keep the pointer after it returns.
        /// </summary>
        private unsafe void MarshalString(string text, RecordBuffer* record)
        {
            System.IntPtr buffer = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(text);
            sbyte* chars = (sbyte*)(void*)buffer;
            Module1.AssignRecordText(record, chars);
            // The pointer is turned back into an IntPtr only to hand the same address to
            // FreeHGlobal.
            System.IntPtr bufferToFree = new System.IntPtr(chars);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(bufferToFree);
        }

		unsafe private void m_btnClose_Click(object sender, EventArgs e)
		{
            // The first argument is an int read at byte offset 4 from the state returned by
            // AfxGetModuleState; m_sweepUnitNo is the value from setData, or 0 if setData was
            // never called.
            Module1.set_sweep_unit(*(int*)((byte*)Module1.AfxGetModuleState() + 4), m_sweepUnitNo);

			this.Close();
		}

		private void m_cbType_SelectionChangeCommitted(object sender, EventArgs e)
		{
			// SelectedIndex is used directly as the type, so the list order from
			// fillCBTimingController has to line up with the 0 to 3 cases in
			// loadConnectionDataView.
			m_tcType = m_cbType.SelectedIndex;
		
			loadConnectionDataView();
		}

		private void m_btnSave_Click(object sender, EventArgs e)
		{
			saveData();
		}

    }
}
