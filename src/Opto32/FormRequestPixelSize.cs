/*
 * Shows a fixed, topmost dialog that asks for the sensor pixel size along the horizontal and
 * vertical axes, in µm. Each key typed into either box first goes through ValidateInput on
 * KeyPress, which can drop the character. After each KeyUp or TextChanged, IsPixelSizeValid
 * re-checks both boxes and turns the OK button on or off. The caller reads PixelSizeHorizontal and
 * PixelSizeVertical once the dialog returns OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace Opto32
{
	public class FormRequestPixelSize : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button m_btnOK;
		private System.Windows.Forms.GroupBox m_gbPixelSize;
		private System.Windows.Forms.Label m_lbInformation;
		private System.Windows.Forms.Label m_lbCCDAxisVerticalUnit;
		private System.Windows.Forms.Label m_lbCCDAxisHorizontalUnit;
		private System.Windows.Forms.Label m_lbCCDAxisVertical;
		private System.Windows.Forms.Label m_lbCCDAxisHorizontal;
		private System.Windows.Forms.TextBox m_tbPixelSizeVertical;
		private System.Windows.Forms.TextBox m_tbPixelSizeHorizontal;
		private System.Windows.Forms.Label label1;
		private System.ComponentModel.Container components;

		public FormRequestPixelSize()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Both boxes start at "0.0", which parses to zero and fails the positive check, so OK
			// stays off until an edit makes both values valid.
			m_btnOK.Enabled = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					if (components != null)
						components.Dispose();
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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_gbPixelSize = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.m_tbPixelSizeVertical = new System.Windows.Forms.TextBox();
			this.m_tbPixelSizeHorizontal = new System.Windows.Forms.TextBox();
			this.m_lbCCDAxisVerticalUnit = new System.Windows.Forms.Label();
			this.m_lbCCDAxisHorizontalUnit = new System.Windows.Forms.Label();
			this.m_lbCCDAxisVertical = new System.Windows.Forms.Label();
			this.m_lbCCDAxisHorizontal = new System.Windows.Forms.Label();
			this.m_lbInformation = new System.Windows.Forms.Label();
			this.m_gbPixelSize.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_btnOK
			// 
			this.m_btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.m_btnOK.Location = new System.Drawing.Point(84, 150);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(98, 27);
			this.m_btnOK.TabIndex = 0;
			this.m_btnOK.Text = "OK";
			this.m_btnOK.UseVisualStyleBackColor = true;
			this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
			// 
			// m_gbPixelSize
			// 
			this.m_gbPixelSize.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.m_gbPixelSize.Controls.Add(this.label1);
			this.m_gbPixelSize.Controls.Add(this.m_tbPixelSizeVertical);
			this.m_gbPixelSize.Controls.Add(this.m_tbPixelSizeHorizontal);
			this.m_gbPixelSize.Controls.Add(this.m_lbCCDAxisVerticalUnit);
			this.m_gbPixelSize.Controls.Add(this.m_lbCCDAxisHorizontalUnit);
			this.m_gbPixelSize.Controls.Add(this.m_lbCCDAxisVertical);
			this.m_gbPixelSize.Controls.Add(this.m_lbCCDAxisHorizontal);
			this.m_gbPixelSize.Controls.Add(this.m_lbInformation);
			this.m_gbPixelSize.Location = new System.Drawing.Point(12, 12);
			this.m_gbPixelSize.Name = "m_gbPixelSize";
			this.m_gbPixelSize.Size = new System.Drawing.Size(242, 132);
			this.m_gbPixelSize.TabIndex = 2;
			this.m_gbPixelSize.TabStop = false;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(5, 33);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(230, 30);
			this.label1.TabIndex = 6;
			this.label1.Text = "You can find the pixel size on the test sheet provided with the readout camera.";
			// 
			// m_tbPixelSizeVertical
			// 
			this.m_tbPixelSizeVertical.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.m_tbPixelSizeVertical.Location = new System.Drawing.Point(123, 100);
			this.m_tbPixelSizeVertical.Name = "m_tbPixelSizeVertical";
			this.m_tbPixelSizeVertical.Size = new System.Drawing.Size(85, 20);
			this.m_tbPixelSizeVertical.TabIndex = 1;
			this.m_tbPixelSizeVertical.Text = "0.0";
			this.m_tbPixelSizeVertical.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.m_tbPixelSizeVertical.KeyUp += new System.Windows.Forms.KeyEventHandler(this.m_tbPixelSizeVertical_KeyUp);
			this.m_tbPixelSizeVertical.TextChanged += (sender, e) => this.m_tbPixelSizeVertical_KeyUp(sender, null);
			this.m_tbPixelSizeVertical.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.m_tbPixelSizeVertical_KeyPress);
			// 
			// m_tbPixelSizeHorizontal
			// 
			this.m_tbPixelSizeHorizontal.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.m_tbPixelSizeHorizontal.Location = new System.Drawing.Point(123, 74);
			this.m_tbPixelSizeHorizontal.Name = "m_tbPixelSizeHorizontal";
			this.m_tbPixelSizeHorizontal.Size = new System.Drawing.Size(85, 20);
			this.m_tbPixelSizeHorizontal.TabIndex = 0;
			this.m_tbPixelSizeHorizontal.Text = "0.0";
			this.m_tbPixelSizeHorizontal.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.m_tbPixelSizeHorizontal.KeyUp += new System.Windows.Forms.KeyEventHandler(this.m_tbPixelSizeHorizontal_KeyUp);
			this.m_tbPixelSizeHorizontal.TextChanged += (sender, e) => this.m_tbPixelSizeHorizontal_KeyUp(sender, null);
			this.m_tbPixelSizeHorizontal.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.m_tbPixelSizeHorizontal_KeyPress);
			// 
			// m_lbCCDAxisVerticalUnit
			// 
			this.m_lbCCDAxisVerticalUnit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.m_lbCCDAxisVerticalUnit.AutoSize = true;
			this.m_lbCCDAxisVerticalUnit.Location = new System.Drawing.Point(214, 103);
			this.m_lbCCDAxisVerticalUnit.Name = "m_lbCCDAxisVerticalUnit";
			this.m_lbCCDAxisVerticalUnit.Size = new System.Drawing.Size(21, 13);
			this.m_lbCCDAxisVerticalUnit.TabIndex = 5;
			this.m_lbCCDAxisVerticalUnit.Text = "µm";
			// 
			// m_lbCCDAxisHorizontalUnit
			// 
			this.m_lbCCDAxisHorizontalUnit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.m_lbCCDAxisHorizontalUnit.AutoSize = true;
			this.m_lbCCDAxisHorizontalUnit.Location = new System.Drawing.Point(214, 77);
			this.m_lbCCDAxisHorizontalUnit.Name = "m_lbCCDAxisHorizontalUnit";
			this.m_lbCCDAxisHorizontalUnit.Size = new System.Drawing.Size(21, 13);
			this.m_lbCCDAxisHorizontalUnit.TabIndex = 3;
			this.m_lbCCDAxisHorizontalUnit.Text = "µm";
			// 
			// m_lbCCDAxisVertical
			// 
			this.m_lbCCDAxisVertical.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.m_lbCCDAxisVertical.AutoSize = true;
			this.m_lbCCDAxisVertical.Location = new System.Drawing.Point(6, 103);
			this.m_lbCCDAxisVertical.Name = "m_lbCCDAxisVertical";
			this.m_lbCCDAxisVertical.Size = new System.Drawing.Size(100, 13);
			this.m_lbCCDAxisVertical.TabIndex = 2;
			this.m_lbCCDAxisVertical.Text = "Vertical sensor axis:";
			// 
			// m_lbCCDAxisHorizontal
			// 
			this.m_lbCCDAxisHorizontal.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.m_lbCCDAxisHorizontal.AutoSize = true;
			this.m_lbCCDAxisHorizontal.Location = new System.Drawing.Point(6, 77);
			this.m_lbCCDAxisHorizontal.Name = "m_lbCCDAxisHorizontal";
			this.m_lbCCDAxisHorizontal.Size = new System.Drawing.Size(112, 13);
			this.m_lbCCDAxisHorizontal.TabIndex = 1;
			this.m_lbCCDAxisHorizontal.Text = "Horizontal sensor axis:";
			// 
			// m_lbInformation
			// 
			this.m_lbInformation.Location = new System.Drawing.Point(6, 16);
			this.m_lbInformation.Name = "m_lbInformation";
			this.m_lbInformation.Size = new System.Drawing.Size(230, 17);
			this.m_lbInformation.TabIndex = 0;
			this.m_lbInformation.Text = "Please insert pixel size.";
			// 
			// FormRequestPixelSize
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(266, 189);
			this.ControlBox = false;
			this.Controls.Add(this.m_gbPixelSize);
			this.Controls.Add(this.m_btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormRequestPixelSize";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Pixel Size - Setup";
			this.TopMost = true;
			this.m_gbPixelSize.ResumeLayout(false);
			this.m_gbPixelSize.PerformLayout();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Returns true when the typed character must be rejected; the KeyPress handlers store that
		/// in e.Handled so the box drops the key. Control characters such as Backspace always pass,
		/// and digits pass.
		/// </summary>
		private bool ValidateInput(char asciiCode, string text)
		{
			bool abort = false;

			if (!Char.IsControl(asciiCode))
			{
				if(!Char.IsDigit(asciiCode))
				{
					if(asciiCode != ',' && asciiCode != '.')
					{
						abort = true;
					}
				}
			}

			// check for mor then one separator
			if(asciiCode == ',' || asciiCode == '.')
			{
				// The text is read before the new key is added, so with "1.5" already in the box a
				// further ',' or '.' is refused.
				if(text.IndexOf('.') != -1 ||
					text.IndexOf(',') != -1)
				{
					abort = true;
				}
			}
			if(asciiCode == ',' || asciiCode == '.')
			{
				if(text.IndexOf(',') != -1 ||
					text.IndexOf('.') != -1)
				{
					abort = true;
				}
			}

			return abort;
		}

		private void m_btnOK_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult to OK is what makes ShowDialog return OK to the caller.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
		private void m_btnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		/// <summary>The sizes entered (µm), read as IsPixelSizeValid reads them.</summary>
		public double PixelSizeHorizontal => Double.Parse(m_tbPixelSizeHorizontal.Text.Replace(',', '.'), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
		/// <summary>
		/// Parse throws on text that TryParse would reject, so read these only after an OK result,
		/// since OK can be clicked only while it is enabled.
		/// </summary>
		public double PixelSizeVertical => Double.Parse(m_tbPixelSizeVertical.Text.Replace(',', '.'), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);

		/// <summary>
		/// Both boxes must be non-empty, must parse after ',' is replaced by '.', and must be
		/// greater than zero. For example "5,6" becomes 5.6 and passes, while "0.0" or "." fails.
		/// </summary>
		private bool IsPixelSizeValid()
		{
			bool valid = false;
			string str;

			if(m_tbPixelSizeHorizontal.Text.Length > 0 && m_tbPixelSizeVertical.Text.Length > 0)
			{
				str = m_tbPixelSizeHorizontal.Text;
				str = str.Replace(',', '.');
				double width;
				bool widthParsed = Double.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out width);

				str = m_tbPixelSizeVertical.Text;
				str = str.Replace(',', '.');
				double height;
				bool heightParsed = Double.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out height);

				if(widthParsed && heightParsed && width > 0 && height > 0)
				{
					valid = true;
				}
			}

			return valid;
		}

		private void m_tbPixelSizeHorizontal_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Passing the current text lets ValidateInput refuse a second separator.
			e.Handled = ValidateInput(e.KeyChar, m_tbPixelSizeHorizontal.Text);
		}
		private void m_tbPixelSizeVertical_KeyPress(object sender, KeyPressEventArgs e)
		{
			e.Handled = ValidateInput(e.KeyChar, m_tbPixelSizeVertical.Text);
		}

		/// <summary>
		/// This check runs on KeyUp because during KeyPress the Text property does not yet include
		/// the new character, and on TextChanged for edits made without a key (the context menu's
		/// cut, delete and paste).
		/// </summary>
		private void m_tbPixelSizeHorizontal_KeyUp(object sender, KeyEventArgs e)
		{
			if(IsPixelSizeValid())
			{
				m_btnOK.Enabled = true;
			}
			else
			{
				m_btnOK.Enabled = false;
			}
		}
		/// <summary>
		/// Like the horizontal handler, this checks both boxes, so an edit in either one updates
		/// the OK button.
		/// </summary>
		private void m_tbPixelSizeVertical_KeyUp(object sender, KeyEventArgs e)
		{
			if(IsPixelSizeValid())
			{
				m_btnOK.Enabled = true;
			}
			else
			{
				m_btnOK.Enabled = false;
			}
		}
	}
}
