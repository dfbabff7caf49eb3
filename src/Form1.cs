using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web.Mail;
using System.Timers;

namespace MailCall
{ 
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TreeView treeView1;
		private int[] myOldArray;
		private int[] myNewArray;
		private string[] phoneArray;
		private System.Windows.Forms.Label cellular;
		private System.Windows.Forms.TextBox cellAddress;
		private System.Windows.Forms.Button cellUpdate;
		private System.Windows.Forms.Button start;
		private class myTreeNode: TreeNode
		{
			public string FilePath;
			public myTreeNode( string fp)
			{ 
				this.FilePath=fp;
				// Text is what follows the last '\' or '/' of the path.
				this.Text=fp.Substring(fp.LastIndexOfAny(new char[] {'\\', '/'}) + 1);
			}
		}

		private System.Windows.Forms.Label status;
		private System.Windows.Forms.Label diagnostics;
		private System.Windows.Forms.TextBox seconds;
		private System.Windows.Forms.Label secondsLabel;
		private System.Windows.Forms.TextBox server;
		private System.Windows.Forms.Label serverlabel;
		private System.Windows.Forms.Label fromLabel;
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.TextBox from;
		private System.Windows.Forms.Label subjectLabel;
		private System.Windows.Forms.TextBox subject;
		private System.Windows.Forms.TextBox message1;
		private int totalSent = 0;
		private System.Timers.Timer timerClock = new System.Timers.Timer();
		private int clockTime = 0;
		private System.Windows.Forms.Label pathLabel;
		private System.Windows.Forms.TextBox path;
		MailMessage Message = new MailMessage();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			InitializeTimer();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				timerClock.Dispose();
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
			this.label1 = new System.Windows.Forms.Label();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.cellular = new System.Windows.Forms.Label();
			this.cellAddress = new System.Windows.Forms.TextBox();
			this.cellUpdate = new System.Windows.Forms.Button();
			this.start = new System.Windows.Forms.Button();
			this.status = new System.Windows.Forms.Label();
			this.diagnostics = new System.Windows.Forms.Label();
			this.seconds = new System.Windows.Forms.TextBox();
			this.secondsLabel = new System.Windows.Forms.Label();
			this.server = new System.Windows.Forms.TextBox();
			this.serverlabel = new System.Windows.Forms.Label();
			this.fromLabel = new System.Windows.Forms.Label();
			this.messageLabel = new System.Windows.Forms.Label();
			this.from = new System.Windows.Forms.TextBox();
			this.message1 = new System.Windows.Forms.TextBox();
			this.subjectLabel = new System.Windows.Forms.Label();
			this.subject = new System.Windows.Forms.TextBox();
			this.pathLabel = new System.Windows.Forms.Label();
			this.path = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(152, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "label1";
			// 
			// treeView1
			// 
			this.treeView1.ImageIndex = -1;
			this.treeView1.Location = new System.Drawing.Point(296, 24);
			this.treeView1.Name = "treeView1";
			this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
																				  new System.Windows.Forms.TreeNode("Mail Boxes")});
			this.treeView1.SelectedImageIndex = -1;
			this.treeView1.Size = new System.Drawing.Size(168, 208);
			this.treeView1.TabIndex = 1;
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect_1);
			// 
			// cellular
			// 
			this.cellular.Location = new System.Drawing.Point(8, 48);
			this.cellular.Name = "cellular";
			this.cellular.Size = new System.Drawing.Size(152, 16);
			this.cellular.TabIndex = 2;
			this.cellular.Text = "Cellular SMS Address:";
			// 
			// cellAddress
			// 
			this.cellAddress.Location = new System.Drawing.Point(8, 64);
			this.cellAddress.Name = "cellAddress";
			this.cellAddress.Size = new System.Drawing.Size(184, 20);
			this.cellAddress.TabIndex = 3;
			this.cellAddress.Text = "1234567890@cell.com";
			// 
			// cellUpdate
			// 
			this.cellUpdate.Location = new System.Drawing.Point(192, 64);
			this.cellUpdate.Name = "cellUpdate";
			this.cellUpdate.TabIndex = 4;
			this.cellUpdate.Text = "apply";
			this.cellUpdate.Click += new System.EventHandler(this.cellUpdate_Click);
			// 
			// start
			// 
			this.start.Location = new System.Drawing.Point(40, 208);
			this.start.Name = "start";
			this.start.Size = new System.Drawing.Size(136, 24);
			this.start.TabIndex = 5;
			this.start.Text = "Start Monitoring";
			this.start.Click += new System.EventHandler(this.start_Click);
			// 
			// status
			// 
			this.status.Location = new System.Drawing.Point(40, 240);
			this.status.Name = "status";
			this.status.Size = new System.Drawing.Size(136, 16);
			this.status.TabIndex = 6;
			this.status.Text = "Checking in X seconds";
			// 
			// diagnostics
			// 
			this.diagnostics.Location = new System.Drawing.Point(16, 96);
			this.diagnostics.Name = "diagnostics";
			this.diagnostics.Size = new System.Drawing.Size(248, 96);
			this.diagnostics.TabIndex = 7;
			this.diagnostics.Text = "diagnostics";
			// 
			// seconds
			// 
			this.seconds.Location = new System.Drawing.Point(544, 198);
			this.seconds.Name = "seconds";
			this.seconds.Size = new System.Drawing.Size(144, 20);
			this.seconds.TabIndex = 8;
			this.seconds.Text = "10";
			// 
			// secondsLabel
			// 
			this.secondsLabel.Location = new System.Drawing.Point(480, 200);
			this.secondsLabel.Name = "secondsLabel";
			this.secondsLabel.Size = new System.Drawing.Size(56, 16);
			this.secondsLabel.TabIndex = 9;
			this.secondsLabel.Text = "Seconds:";
			this.secondsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// server
			// 
			this.server.Location = new System.Drawing.Point(544, 24);
			this.server.Name = "server";
			this.server.Size = new System.Drawing.Size(144, 20);
			this.server.TabIndex = 10;
			this.server.Text = "MAIN";
			// 
			// serverlabel
			// 
			this.serverlabel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.serverlabel.Location = new System.Drawing.Point(464, 26);
			this.serverlabel.Name = "serverlabel";
			this.serverlabel.Size = new System.Drawing.Size(72, 16);
			this.serverlabel.TabIndex = 11;
			this.serverlabel.Text = "Mail Server:";
			this.serverlabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// fromLabel
			// 
			this.fromLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.fromLabel.Location = new System.Drawing.Point(480, 56);
			this.fromLabel.Name = "fromLabel";
			this.fromLabel.Size = new System.Drawing.Size(56, 16);
			this.fromLabel.TabIndex = 12;
			this.fromLabel.Text = "From:";
			this.fromLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// messageLabel
			// 
			this.messageLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.messageLabel.Location = new System.Drawing.Point(480, 120);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(56, 16);
			this.messageLabel.TabIndex = 13;
			this.messageLabel.Text = "Message:";
			this.messageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// from
			// 
			this.from.Location = new System.Drawing.Point(544, 54);
			this.from.Name = "from";
			this.from.Size = new System.Drawing.Size(144, 20);
			this.from.TabIndex = 14;
			this.from.Text = "Server@MAIN";
			// 
			// message1
			// 
			this.message1.Location = new System.Drawing.Point(544, 120);
			this.message1.Multiline = true;
			this.message1.Name = "message1";
			this.message1.Size = new System.Drawing.Size(144, 72);
			this.message1.TabIndex = 15;
			this.message1.Text = "You\'ve Got Mail";
			// 
			// subjectLabel
			// 
			this.subjectLabel.Location = new System.Drawing.Point(480, 88);
			this.subjectLabel.Name = "subjectLabel";
			this.subjectLabel.Size = new System.Drawing.Size(56, 16);
			this.subjectLabel.TabIndex = 16;
			this.subjectLabel.Text = "Subject:";
			this.subjectLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// subject
			// 
			this.subject.Location = new System.Drawing.Point(544, 88);
			this.subject.Name = "subject";
			this.subject.Size = new System.Drawing.Size(144, 20);
			this.subject.TabIndex = 17;
			this.subject.Text = "5/25/2005 10:14:55 PM";
			// 
			// pathLabel
			// 
			this.pathLabel.Location = new System.Drawing.Point(376, 240);
			this.pathLabel.Name = "pathLabel";
			this.pathLabel.Size = new System.Drawing.Size(100, 16);
			this.pathLabel.TabIndex = 18;
			this.pathLabel.Text = "Path to MailRoot:";
			this.pathLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// path
			// 
			this.path.Location = new System.Drawing.Point(480, 238);
			this.path.Name = "path";
			this.path.Size = new System.Drawing.Size(208, 20);
			this.path.TabIndex = 19;
			this.path.Text = "C:\\Inetpub\\mailroot\\MailBox";
			this.path.TextChanged += new System.EventHandler(this.path_TextChanged);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(712, 266);
			this.Controls.Add(this.path);
			this.Controls.Add(this.pathLabel);
			this.Controls.Add(this.subject);
			this.Controls.Add(this.subjectLabel);
			this.Controls.Add(this.message1);
			this.Controls.Add(this.from);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.fromLabel);
			this.Controls.Add(this.serverlabel);
			this.Controls.Add(this.server);
			this.Controls.Add(this.secondsLabel);
			this.Controls.Add(this.seconds);
			this.Controls.Add(this.diagnostics);
			this.Controls.Add(this.status);
			this.Controls.Add(this.start);
			this.Controls.Add(this.cellUpdate);
			this.Controls.Add(this.cellAddress);
			this.Controls.Add(this.cellular);
			this.Controls.Add(this.treeView1);
			this.Controls.Add(this.label1);
			this.Name = "Form1";
			this.Text = "Mail Call E-mail Nofication";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.ResumeLayout(false);

		}
		#endregion



		[STAThread]
		static void Main()
		{
			Application.Run(new Form1());
		}
		public void Form1_Load(object sender, System.EventArgs e)
		{
			fixList();
		}


		#region GUI Functions
		private void treeView1_AfterSelect_1(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// A mailbox node's index among its siblings is its place in the arrays; the root
			// node "Mail Boxes" is no mailbox, nor is "No Mailboxes Found" (phoneArray null).
			if(treeView1.SelectedNode.Parent == null || phoneArray == null) return;
			int counter =  treeView1.SelectedNode.Index ;
			label1.Text = "Messages in MailBox - " + myOldArray[counter].ToString() ;
			cellAddress.Text = phoneArray[counter];
		}
		private void cellUpdate_Click(object sender, System.EventArgs e)
		{
			// phoneArray is rebuilt empty whenever the path changes, so addresses set here are
			// lost on a path change. Only a selected mailbox node takes an address.
			if(treeView1.SelectedNode == null || treeView1.SelectedNode.Parent == null || phoneArray == null) return;
			phoneArray[treeView1.SelectedNode.Index] = cellAddress.Text ;  // alters cellphone address
		}
		private void start_Click(object sender, System.EventArgs e)
		{

			if(timerClock.Enabled)
			{
				start.Text = "Start Timer";
				timerClock.Enabled = false;
			}
			else
			{
				// The timer starts only when the seconds box holds a number.
				if(!Int32.TryParse(seconds.Text, out clockTime)) return;
				start.Text = "Stop Timer";
				timerClock.Enabled = true;
			}			 
		}
		#endregion

		#region Core Functions
		/// <summary>
		/// Failures other than HttpException leave this method uncaught; the "Message Sent"
		/// line is appended, the send counted and true returned only when the send returned.
		/// </summary>
		private bool sendEmail(int ID)
		{
			MailMessage Message = new MailMessage();
			Message.To = phoneArray[ID] ;  
			Message.From = from.Text;
			Message.Subject = subject.Text;
			Message.Body = message1.Text;
			try 
			{
				SmtpMail.SmtpServer = server.Text;
				SmtpMail.Send(Message);
				totalSent ++;
				diagnostics.Text += "Message Sent to: " + phoneArray[ID] + "\n";  // diagnostic feedback
				return true;
			}
			catch (System.Web.HttpException error)  
			{
				diagnostics.Text = error.Message + "\n";
				diagnostics.Text = error.ToString() + "\n";
			}
			return false;
		}

		public void OnTimer(Object source, ElapsedEventArgs e)
		{
			// The timer ticks on a thread pool thread; the tick is handed to the UI thread, which
			// owns every label and text box read or written here.
			if(InvokeRequired)
			{
				Invoke(new ElapsedEventHandler(OnTimer), new object[] {source, e});
				return;
			}
			string[] directoryArray = System.IO.Directory.Exists(path.Text) ? System.IO.Directory.GetDirectories(path.Text) : new string[0];
			int counter = 0;
		
			// clockTime counts down once per one-second tick; the folder scan runs only when it
			// reaches zero (or below, for a seconds box of zero or less) and then reloads from the
			// seconds box. With "10", a scan happens every 10 ticks.
			if(clockTime <= 0)
			{
				diagnostics.Text = "";
				label1.Text = "Total Notifications Sent: " + totalSent + "\n";
				foreach(string dir in directoryArray)
				{
					// Index counter assumes GetDirectories returns the same folders in the same
					// order as when fixList or path_TextChanged sized the arrays; a mailbox folder
					// added since then, past the array end or with no list at all, is skipped.
					if(phoneArray != null && counter < phoneArray.Length && phoneArray[counter] != null)
						if( myOldArray[counter]  < System.IO.Directory.GetFiles(dir).Length && System.IO.Directory.GetFiles(dir).Length > 2)
						{
							// Records the new count only after a sent notification, so the same
							// count does not notify again on the next pass and a failed send is
							// tried again.
							if(sendEmail(counter))
								myOldArray[counter]  = System.IO.Directory.GetFiles(dir).Length;
						}
						else
						{
							diagnostics.Text += "HELLO";
							// Messages read or deleted lower the count, so the next new message notifies.
							myOldArray[counter] = Math.Min(myOldArray[counter], System.IO.Directory.GetFiles(dir).Length);
						}
					counter ++;
				}
				clockTime = Convert.ToInt32(seconds.Text); 
			}
			clockTime -- ;
			status.Text = "Checking in " + clockTime.ToString() + " seconds";
		}


		#endregion


		#region Initialize Functions

		private void fixList()
		{
			treeView1.Nodes[0].Nodes.Clear();

			if(System.IO.Directory.Exists(path.Text))
			{
				string[] directoryArray = System.IO.Directory.GetDirectories(path.Text);
				string tempDir = null;
				
				// myOldArray holds the last known file count per mailbox, in directory order, and
				// is the baseline for change detection.
				myOldArray = new int[directoryArray.Length];
				myNewArray = new int[directoryArray.Length];
				phoneArray = new string[directoryArray.Length]; 
				int counter = 0;

				foreach(string dir in directoryArray)
				{				
					tempDir=dir.Replace(".mbx","");
					tempDir=tempDir.Replace("P3_","");
					treeView1.Nodes[0].Nodes.Add(new myTreeNode(tempDir + "    " +  System.IO.Directory.GetFiles(dir).Length) );
					myOldArray[counter] = System.IO.Directory.GetFiles(dir).Length ;
					counter++;
				}
			}
			else
				treeView1.Nodes[0].Nodes.Add(new myTreeNode("\\No Mailboxes Found") );
		}
		#endregion

		private void path_TextChanged(object sender, System.EventArgs e)
		{
			treeView1.Nodes[0].Nodes.Clear();

			if(System.IO.Directory.Exists(path.Text))
			{
				string[] directoryArray = System.IO.Directory.GetDirectories(path.Text);
				string tempDir = null;
				
				myOldArray = new int[directoryArray.Length];
				myNewArray = new int[directoryArray.Length];
				phoneArray = new string[directoryArray.Length]; 
				int counter = 0;

				foreach(string dir in directoryArray)
				{				
					tempDir=dir.Replace(".mbx","");
					tempDir=tempDir.Replace("P3_","");
					treeView1.Nodes[0].Nodes.Add(new myTreeNode(tempDir + "    " +  System.IO.Directory.GetFiles(dir).Length) );
					myOldArray[counter] = System.IO.Directory.GetFiles(dir).Length ;
					counter++;
				}
			}
			else
			{
				phoneArray = null;  // the last path's mailboxes are no longer listed
				treeView1.Nodes[0].Nodes.Add(new myTreeNode("\\No Mailboxes Found") );
			}
		}
		public void InitializeTimer()
		{
			this.timerClock.Elapsed += new System.Timers.ElapsedEventHandler(OnTimer);

			// One-second ticks drive the clockTime countdown.
			this.timerClock.Interval = 1000;
			this.timerClock.Enabled = false;
		}
	}
}
