/*
 * Shows a borderless, topmost splash window with a message line, a picture and a marquee progress
 * bar. Initialize stores the camera pointer and, if the pointer is not null, swaps in an embedded
 * PNG.
 */
using System.Drawing;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using System.IO;

namespace Opto32
{
	public class FormSplashScreen : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ProgressBar m_progressBarStatus;
		private System.Windows.Forms.GroupBox m_gbMain;
		private System.Windows.Forms.Label m_lbInfoMessage;
		private System.Windows.Forms.PictureBox m_pbImage;
		private System.ComponentModel.IContainer components;
		private unsafe Velsalor.StreakCamera* m_streakCamera = null;

		public FormSplashScreen()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Clears the designer's "INFO MESSAGE" placeholder text so the label starts empty.
			m_lbInfoMessage.Text = "";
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
		/// The designer image is kept if the camera pointer is null or if the embedded resource
		/// stream cannot be found.
		/// </summary>
		public unsafe void Initialize(Velsalor.StreakCamera* streakCamera)
		{
			this.m_streakCamera = streakCamera;

			if(streakCamera != null)
			{
				Stream stream;
				if(Module1.GetInterfaceType(streakCamera) != 0)
				{
					stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("OPTOSCOPE_1.png");
				}
				else
				{
					stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("OPTOSCOPE_1.png");
				}
				if(stream != null)
				{
					m_pbImage.Image = new Bitmap(stream);
				}
			}
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSplashScreen));
			this.m_progressBarStatus = new System.Windows.Forms.ProgressBar();
			this.m_gbMain = new System.Windows.Forms.GroupBox();
			this.m_pbImage = new System.Windows.Forms.PictureBox();
			this.m_lbInfoMessage = new System.Windows.Forms.Label();
			this.m_gbMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_pbImage)).BeginInit();
			this.SuspendLayout();
			// 
			// m_progressBarStatus
			// 
			this.m_progressBarStatus.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.m_progressBarStatus.Location = new System.Drawing.Point(6, 258);
			this.m_progressBarStatus.MarqueeAnimationSpeed = 5;
			this.m_progressBarStatus.Name = "m_progressBarStatus";
			this.m_progressBarStatus.Size = new System.Drawing.Size(358, 18);
			this.m_progressBarStatus.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.m_progressBarStatus.TabIndex = 0;
			// 
			// m_gbMain
			// 
			this.m_gbMain.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.m_gbMain.Controls.Add(this.m_pbImage);
			this.m_gbMain.Controls.Add(this.m_lbInfoMessage);
			this.m_gbMain.Controls.Add(this.m_progressBarStatus);
			this.m_gbMain.Location = new System.Drawing.Point(12, 12);
			this.m_gbMain.Name = "m_gbMain";
			this.m_gbMain.Size = new System.Drawing.Size(371, 286);
			this.m_gbMain.TabIndex = 1;
			this.m_gbMain.TabStop = false;
			// 
			// m_pbImage
			// 
			this.m_pbImage.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.m_pbImage.Image = ((System.Drawing.Image)(resources.GetObject("m_pbImage.Image")));
			this.m_pbImage.Location = new System.Drawing.Point(6, 40);
			this.m_pbImage.Name = "m_pbImage";
			this.m_pbImage.Size = new System.Drawing.Size(358, 212);
			this.m_pbImage.TabIndex = 2;
			this.m_pbImage.TabStop = false;
			// 
			// m_lbInfoMessage
			// 
			this.m_lbInfoMessage.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.m_lbInfoMessage.Location = new System.Drawing.Point(6, 16);
			this.m_lbInfoMessage.Name = "m_lbInfoMessage";
			this.m_lbInfoMessage.Size = new System.Drawing.Size(358, 18);
			this.m_lbInfoMessage.TabIndex = 1;
			this.m_lbInfoMessage.Text = "INFO MESSAGE";
			this.m_lbInfoMessage.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// FormSplashScreen
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(395, 310);
			this.Controls.Add(this.m_gbMain);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "FormSplashScreen";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "FormSplashScreen";
			this.TopMost = true;
			this.m_gbMain.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_pbImage)).EndInit();
			this.ResumeLayout(false);

		}
	}
}
