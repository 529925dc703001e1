using System;
using CbModel;
using BarInterface;

namespace CommunityBar
{

	public class CommunityBar : MainBar
	{
		private MainModel mainModel;
		private System.ComponentModel.IContainer components;
		private PlacesSection places;
		private ContactsSection contacts;
		private System.Windows.Forms.Button disconnectedButton;

		public CommunityBar()
		{
			InitializeComponent();

			// The sections must be built after InitializeComponent, because mainModel is only
			// created there and each section subscribes to its Started event.
			places = new PlacesSection(mainModel);
			contacts = new ContactsSection(mainModel);
			
			disconnectedButton = new System.Windows.Forms.Button();
			disconnectedButton.Dock = System.Windows.Forms.DockStyle.Bottom;
			disconnectedButton.Text = "Disconnected. Connect?";
			disconnectedButton.Click += new System.EventHandler(this.DisconnectedButton_Click);
			this.Controls.Add(disconnectedButton);
		}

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
			this.components = new System.ComponentModel.Container();
			mainModel = new MainModel(components);

			mainModel.SynchronizingObject = this;
			mainModel.Stopped += new EventHandler(mainModel_Stopped);
			mainModel.Started += new EventHandler(mainModel_Started);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Name = "CommunityBar";
			this.Text = "CB";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.CommunityBar_Closing);
			this.Load += new System.EventHandler(this.CommunityBar_Load);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			System.Windows.Forms.Application.Run(new CommunityBar());
		}

		private void CommunityBar_Load(object sender, System.EventArgs e)
		{
			// Any result other than OK exits the application without ever calling Start.
			if (System.Windows.Forms.DialogResult.OK != mainModel.PromptForLogin())
				System.Windows.Forms.Application.Exit();
			else
				Connect();
		}

		/// <summary>
		/// Started and Stopped come in pairs, so the sections are added again on every
		/// reconnect and removed on every drop.
		/// </summary>
		private void mainModel_Started(object sender, EventArgs e)
		{
			disconnectedButton.Visible = false;
			this.AddSection(places);
			this.AddSection(contacts);
		}

		private void CommunityBar_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			mainModel.Stop();
		}

		private void DisconnectedButton_Click(object sender, System.EventArgs e)
		{
			Connect();
		}

		private void Connect()
		{
			// The button stays disabled until Stopped re-enables it, so repeated clicks cannot
			// call Start again while connecting.
			disconnectedButton.Text = "Connecting";
			disconnectedButton.Enabled = false;
			mainModel.Start();
		}

		private void mainModel_Stopped(object sender, EventArgs e)
		{
			RemoveSection(places);
			RemoveSection(contacts);
			disconnectedButton.Text = "Disconnected. Connect?";
			disconnectedButton.Visible = true;
			disconnectedButton.Enabled = true;
		}

	}
}
