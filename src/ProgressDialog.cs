/*
 * A small topmost status window with a single label; callers set StatusText as work proceeds and
 * may place it with CenterOverParent.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ADONETUtilities
{
	/// <summary>
	/// Summary description for ProgressDialog.
	/// </summary>
	public class ProgressDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label m_lblStatus;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ProgressDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ProgressDialog));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_lblStatus = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.m_lblStatus});
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(272, 72);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Status";
			// 
			// m_lblStatus
			// 
			this.m_lblStatus.Location = new System.Drawing.Point(8, 16);
			this.m_lblStatus.Name = "m_lblStatus";
			this.m_lblStatus.Size = new System.Drawing.Size(256, 48);
			this.m_lblStatus.TabIndex = 0;
			// 
			// ProgressDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 88);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBox1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "ProgressDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Progress Dialog";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.ProgressDialog_Load);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void ProgressDialog_Load(object sender, EventArgs e)
		{
		}

		public string StatusText
		{
			get { return m_lblStatus.Text; }
			set 
			{ 
				m_lblStatus.Text = value;
				// Refresh repaints at once, so the new text shows even while the caller keeps the
				// UI thread busy with database work.
				Refresh();
			}
		}

		/// <summary>
		/// Centres this form on the parent's bounds; for example, a parent at Left 100 and Width
		/// 400 with a form 300 wide gives X = 100 + 200 - 150 = 150.
		/// </summary>
		public void CenterOverParent(Control parent)
		{
			Location = new Point(parent.Left + parent.Width/2 - Width/2,
				parent.Top + parent.Height/2 - Height/2);
		}
	}
}
