/*
 * Shows a login dialog for e-mail address, display name, server location and server name,
 * prefilling each box from a value under a current-user registry key, or from a fixed default when
 * that value is missing. Clicking OK sets the OK flag and writes all four boxes back to the same
 * key, while Cancel only hides the form. Callers read Email, DisplayName and ServerName once the
 * dialog closes. The registry key is opened in the constructor and stays open until Dispose closes
 * it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CbModel
{
	/// <summary>
	/// Asks for e-mail, display name and server, prefilled from and saved to the current user's
	/// registry.
	/// </summary>
	public class PromptForLoginForm : System.Windows.Forms.Form
	{
		private const String registryRoot = "Software\\VB and VBA Program Settings\\PritavikCommunityBar\\UserProperties";

		private System.Windows.Forms.Label emailLbl;
		private System.Windows.Forms.TextBox emailText;
		private System.Windows.Forms.Label nameLbl;
		private System.Windows.Forms.GroupBox personalBox;
		private System.Windows.Forms.Label serverNameLbl;
		private System.Windows.Forms.Label machineLbl;
		private System.Windows.Forms.GroupBox serverBox;
		private System.Windows.Forms.TextBox nameText;
		private System.Windows.Forms.TextBox locationText;
		private System.Windows.Forms.TextBox serverNameText;
		private System.Windows.Forms.Button okBtn;
		private System.Windows.Forms.Button cancelBtn;

		private bool ok;
		/// <summary>
		/// Opened in the constructor and kept open, because okBtn_Click writes to this same key
		/// later.
		/// </summary>
		private Microsoft.Win32.RegistryKey rkey;
		private System.ComponentModel.Container components = null;

		public PromptForLoginForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			ok = false;
			rkey = Microsoft.Win32.Registry.CurrentUser;
			// CreateSubKey opens the key or creates it, so the first run gets an empty key instead
			// of null.
			rkey = rkey.CreateSubKey(registryRoot);

			String value = (String)rkey.GetValue("email");
			// A missing value falls back to a default; these override the designer's initial text.
			if (null == value)
				emailText.Text = "guest@anonymous.example";
			else
				emailText.Text = value;

			value = (String)rkey.GetValue("displayName");
			if (null == value)
				nameText.Text = "anonymous";
			else
				nameText.Text = value;

			value = (String)rkey.GetValue("serverLocation");
			if (null == value)
				locationText.Text = "presence-server.example";
			else
				locationText.Text = value;

			value = (String)rkey.GetValue("serverName");
			if (null == value)
				serverNameText.Text = "23";
			else
				serverNameText.Text = value;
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
				// Closes the key the constructor opened, and only when disposing, so a finalizer
				// pass never touches the managed registry handle.
				rkey.Close();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.emailLbl = new System.Windows.Forms.Label();
			this.emailText = new System.Windows.Forms.TextBox();
			this.nameLbl = new System.Windows.Forms.Label();
			this.serverNameLbl = new System.Windows.Forms.Label();
			this.personalBox = new System.Windows.Forms.GroupBox();
			this.nameText = new System.Windows.Forms.TextBox();
			this.machineLbl = new System.Windows.Forms.Label();
			this.serverBox = new System.Windows.Forms.GroupBox();
			this.serverNameText = new System.Windows.Forms.TextBox();
			this.locationText = new System.Windows.Forms.TextBox();
			this.okBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.personalBox.SuspendLayout();
			this.serverBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// emailLbl
			// 
			this.emailLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.emailLbl.Location = new System.Drawing.Point(8, 24);
			this.emailLbl.Name = "emailLbl";
			this.emailLbl.Size = new System.Drawing.Size(112, 24);
			this.emailLbl.TabIndex = 0;
			this.emailLbl.Text = "Email address";
			this.emailLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// emailText
			// 
			this.emailText.Location = new System.Drawing.Point(120, 24);
			this.emailText.Name = "emailText";
			this.emailText.Size = new System.Drawing.Size(160, 20);
			this.emailText.TabIndex = 1;
			this.emailText.Text = "user@mail.example";
			// 
			// nameLbl
			// 
			this.nameLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nameLbl.Location = new System.Drawing.Point(8, 64);
			this.nameLbl.Name = "nameLbl";
			this.nameLbl.Size = new System.Drawing.Size(104, 24);
			this.nameLbl.TabIndex = 2;
			this.nameLbl.Text = "Display Name";
			this.nameLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// serverNameLbl
			// 
			this.serverNameLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.serverNameLbl.Location = new System.Drawing.Point(8, 64);
			this.serverNameLbl.Name = "serverNameLbl";
			this.serverNameLbl.Size = new System.Drawing.Size(104, 24);
			this.serverNameLbl.TabIndex = 3;
			this.serverNameLbl.Text = "Server Name";
			this.serverNameLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// personalBox
			// 
			this.personalBox.Controls.Add(this.nameText);
			this.personalBox.Controls.Add(this.emailLbl);
			this.personalBox.Controls.Add(this.emailText);
			this.personalBox.Controls.Add(this.nameLbl);
			this.personalBox.Location = new System.Drawing.Point(0, 8);
			this.personalBox.Name = "personalBox";
			this.personalBox.Size = new System.Drawing.Size(288, 104);
			this.personalBox.TabIndex = 4;
			this.personalBox.TabStop = false;
			this.personalBox.Text = "Personal Details";
			// 
			// nameText
			// 
			this.nameText.Location = new System.Drawing.Point(120, 64);
			this.nameText.Name = "nameText";
			this.nameText.Size = new System.Drawing.Size(160, 20);
			this.nameText.TabIndex = 3;
			this.nameText.Text = "g";
			// 
			// machineLbl
			// 
			this.machineLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.machineLbl.Location = new System.Drawing.Point(8, 24);
			this.machineLbl.Name = "machineLbl";
			this.machineLbl.Size = new System.Drawing.Size(104, 24);
			this.machineLbl.TabIndex = 5;
			this.machineLbl.Text = "Server Location";
			this.machineLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// serverBox
			// 
			this.serverBox.Controls.Add(this.serverNameText);
			this.serverBox.Controls.Add(this.locationText);
			this.serverBox.Controls.Add(this.serverNameLbl);
			this.serverBox.Controls.Add(this.machineLbl);
			this.serverBox.Location = new System.Drawing.Point(0, 120);
			this.serverBox.Name = "serverBox";
			this.serverBox.Size = new System.Drawing.Size(288, 104);
			this.serverBox.TabIndex = 6;
			this.serverBox.TabStop = false;
			this.serverBox.Text = "Server Details";
			// 
			// serverNameText
			// 
			this.serverNameText.Location = new System.Drawing.Point(120, 64);
			this.serverNameText.Name = "serverNameText";
			this.serverNameText.Size = new System.Drawing.Size(160, 20);
			this.serverNameText.TabIndex = 7;
			this.serverNameText.Text = "23";
			// 
			// locationText
			// 
			this.locationText.Location = new System.Drawing.Point(120, 24);
			this.locationText.Name = "locationText";
			this.locationText.Size = new System.Drawing.Size(160, 20);
			this.locationText.TabIndex = 6;
			this.locationText.Text = "localhost";
			// 
			// okBtn
			// 
			this.okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okBtn.Location = new System.Drawing.Point(120, 240);
			this.okBtn.Name = "okBtn";
			this.okBtn.TabIndex = 7;
			this.okBtn.Text = "OK";
			this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
			// 
			// cancelBtn
			// 
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.Location = new System.Drawing.Point(208, 240);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.TabIndex = 8;
			this.cancelBtn.Text = "Cancel";
			this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
			// 
			// IntroForm
			// 
			this.AcceptButton = this.okBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(292, 277);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.serverBox);
			this.Controls.Add(this.personalBox);
			this.Name = "IntroForm";
			this.Text = "IntroForm";
			this.personalBox.ResumeLayout(false);
			this.serverBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void okBtn_Click(object sender, System.EventArgs e)
		{
			// Values are saved only on OK; Cancel leaves the stored settings unchanged.
			ok = true;
			rkey.SetValue("email", emailText.Text);
			rkey.SetValue("displayName", nameText.Text);
			rkey.SetValue("serverLocation", locationText.Text);
			rkey.SetValue("serverName", serverNameText.Text);
		}

		private void cancelBtn_Click(object sender, System.EventArgs e)
		{
			// DialogResult is already Cancel from the button, so hiding is the only extra step.
			Visible = false;
		}

		/// <summary>
		/// Becomes true once OK is clicked and is never reset, so it tells the caller whether the
		/// values were saved.
		/// </summary>
		public bool OK
		{
			get
			{
				return ok;
			}
		}

		public string Email
		{
			get
			{
				return this.emailText.Text;
			}
		}

		public string ServerName
		{
			get
			{
				return "tcp://" + this.locationText.Text + ":" + this.serverNameText.Text;
			}
		}

		public string DisplayName
		{
			get
			{
				return this.nameText.Text;
			}
		}
	}
}
