/*
 * Exercises the MailCall form through xUnit by setting its controls' text, clicking its buttons
 * and calling its OnTimer handler directly instead of waiting for its timer. Each test gets a new
 * form, shown before the test runs, and a temporary MailRoot with mailbox folders holding .eml
 * files: alice has 3 and bob has 1. Dispose removes both. Small helpers find controls by name,
 * read the mailbox nodes under the tree's root, select a mailbox and apply an address to it. The
 * notification tests start a local aiosmtpd on port 25 and count the files it writes into a
 * maildir.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using MailCall;
using Xunit;

namespace MailCall.Tests
{
	// One class, so that the tests run one after another: they share port 25 and SmtpMail's server.
	public class FormTests : IDisposable
	{
		/// <summary>
		/// A fresh GUID gives each test its own empty folder, which Dispose deletes with everything
		/// in it.
		/// </summary>
		private readonly string root = Path.Combine(Path.GetTempPath(), "mailcall-" + Guid.NewGuid().ToString("N"));
		private readonly Form1 form = new Form1();

		public FormTests()
		{
			AddMessages("alice", 3);
			AddMessages("bob", 1);
			form.Show();
			// Processes the window messages that showing the form queued, before any test reads or
			// sets its controls.
			Application.DoEvents();
		}

		public void Dispose()
		{
			form.Dispose();
			Directory.Delete(root, true);
		}

		private void AddMessages(string mailbox, int count)
		{
			// The tree is expected to list this folder as the mailbox name, four spaces and its
			// file count, for example "alice    3".
			string dir = Path.Combine(root, "P3_" + mailbox + ".mbx");
			Directory.CreateDirectory(dir);
			for (int i = 0; i < count; i++)
				File.WriteAllText(Path.Combine(dir, Guid.NewGuid().ToString("N") + ".eml"), "message");
		}

		private Control Find(string name) { return form.Controls[name]; }
		private TreeView Tree { get { return (TreeView)Find("treeView1"); } }
		/// <summary>
		/// Sorting keeps the assertions independent of the order the form adds nodes in.
		/// </summary>
		private string[] Mailboxes() { return Tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t).ToArray(); }
		private void Click(string button) { ((Button)Find(button)).PerformClick(); }

		private void Select(string mailbox)
		{
			// Adding a space to the prefix stops a name from matching longer names that begin with
			// it, and Single throws unless exactly one node matches.
			Tree.SelectedNode = Tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text.StartsWith(mailbox + " "));
		}

		private void Apply(string mailbox, string address)
		{
			Select(mailbox);
			Find("cellAddress").Text = address;
			Click("cellUpdate");
		}

		// Points the form at the MailRoot with alice's address applied, and stops the form's own timer
		// so that the test drives OnTimer; the countdown ends on the second call.
		private void Monitor()
		{
			Find("path").Text = root;
			Apply("alice", "5550001@sms.test");
			Find("server").Text = "127.0.0.1";
			Find("seconds").Text = "1";
			// The first click starts the countdown and the second stops it, leaving the countdown
			// set for the test's own OnTimer calls.
			Click("start");
			Click("start");
		}

		private static Process StartSmtp(string maildir)
		{
			// With the Mailbox handler, aiosmtpd files each message it receives under the
			// maildir's new subfolder.
			var smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox " + maildir) { UseShellExecute = false });
			// Polls up to 100 times, 100 ms apart (about ten seconds), until a TCP connection
			// succeeds. Otherwise it kills the process and fails the test.
			for (int i = 0; i < 100; i++)
			{
				try { new TcpClient("127.0.0.1", 25).Close(); return smtp; }
				catch (SocketException) { Thread.Sleep(100); }
			}
			smtp.Kill();
			throw new Exception("aiosmtpd did not listen on 127.0.0.1:25");
		}

		[Fact]
		public void StartListsNoMailboxesForTheDefaultPath()
		{
			Assert.Equal("Mail Boxes", Tree.Nodes[0].Text);
			// Until a path is set, the form's default path yields only the placeholder child.
			Assert.Equal(new[] { "No Mailboxes Found" }, Mailboxes());
		}

		[Fact]
		public void PathListsEachMailboxWithItsCount()
		{
			Find("path").Text = root;
			Assert.Equal(new[] { "alice    3", "bob    1" }, Mailboxes());

			Find("path").Text = Path.Combine(root, "missing");
			Assert.Equal(new[] { "No Mailboxes Found" }, Mailboxes());
		}

		[Fact]
		public void SelectShowsCountAndApplyStoresAddress()
		{
			Find("path").Text = root;
			Select("alice");
			Assert.Equal("Messages in MailBox - 3", Find("label1").Text);

			Apply("alice", "5550001@sms.test");
			Select("bob");
			Assert.Equal("", Find("cellAddress").Text);
			Select("alice");
			Assert.Equal("5550001@sms.test", Find("cellAddress").Text);

			// Apply stores nothing for the root or for no selection.
			Tree.SelectedNode = Tree.Nodes[0];
			Find("cellAddress").Text = "5550009@sms.test";
			Click("cellUpdate");
			Tree.SelectedNode = null;
			Click("cellUpdate");
			Select("bob");
			Assert.Equal("", Find("cellAddress").Text);
			Select("alice");
			Assert.Equal("5550001@sms.test", Find("cellAddress").Text);

			// "No Mailboxes Found" is no mailbox either, after a listed path too.
			Find("path").Text = Path.Combine(root, "missing");
			Find("cellAddress").Text = "x";
			// After the missing path, the first child is the placeholder node.
			Tree.SelectedNode = Tree.Nodes[0].Nodes[0];
			Click("cellUpdate");
			Assert.Equal("x", Find("cellAddress").Text);
		}

		[Fact]
		public void StartButtonTogglesTheCountdown()
		{
			Find("path").Text = root;
			Find("seconds").Text = "abc";
			Click("start");
			// Non-numeric seconds leave the button unchanged, so no countdown starts.
			Assert.Equal("Start Monitoring", Find("start").Text);

			// The ticks must reach the labels on this, the UI thread.
			int uiThread = Thread.CurrentThread.ManagedThreadId, statusThread = uiThread;
			Find("status").TextChanged += (s, a) => statusThread = Thread.CurrentThread.ManagedThreadId;
			Find("seconds").Text = "3";
			Click("start");
			Assert.Equal("Stop Timer", Find("start").Text);
			var watch = Stopwatch.StartNew();
			// Ticks arrive through the message loop, so the test pumps messages for up to five
			// seconds. Starting from 3, the first tick shows 2.
			while (Find("status").Text != "Checking in 2 seconds" && watch.ElapsedMilliseconds < 5000)
			{
				Application.DoEvents();
				Thread.Sleep(50);
			}
			Click("start");
			Assert.Equal("Start Timer", Find("start").Text);
			Assert.Equal("Checking in 2 seconds", Find("status").Text);
			Assert.Equal(uiThread, statusThread);

			// A direct call carries the countdown on from 2 to 1 without the timer.
			form.OnTimer(null, null);
			Assert.Equal("Checking in 1 seconds", Find("status").Text);

			// A missing path counts down too, and a mailbox folder added after the list was built
			// does not stop the scan.
			Find("path").Text = Path.Combine(root, "missing");
			form.OnTimer(null, null);
			Assert.Equal("Checking in 0 seconds", Find("status").Text);
			Find("path").Text = root;
			AddMessages("dave", 1);
			form.OnTimer(null, null);
			// With 3 seconds, the countdown runs 2, 1, 0, and the next call scans and starts again
			// at 2.
			Assert.Equal("Checking in 2 seconds", Find("status").Text);
		}

		[Fact]
		public void NotifiesOnceWhenAMailboxWithAnAddressGainsMessages()
		{
			AddMessages("carol", 1);
			string maildir = Path.Combine(root, "smtp");
			Process smtp = StartSmtp(maildir);
			try
			{
				Monitor();
				Apply("carol", "5550003@sms.test");
				Find("from").Text = "alerts@mailcall.test";
				Find("subject").Text = "New mail";
				Find("message1").Text = "You have mail";
				AddMessages("alice", 1);
				AddMessages("carol", 1);
				// With one second, a scan takes two calls. alice gained a file and has an address,
				// so her address is notified.
				form.OnTimer(null, null);
				form.OnTimer(null, null);
				Assert.Contains("Message Sent to: 5550001@sms.test", Find("diagnostics").Text);

				form.OnTimer(null, null);
				form.OnTimer(null, null);
				// A scan with no new files leaves the total at one.
				Assert.StartsWith("Total Notifications Sent: 1", Find("label1").Text);

				string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(maildir, "new")).Single());

				// A message read or deleted is no new mail; the next one is.
				File.Delete(Directory.GetFiles(Path.Combine(root, "P3_alice.mbx")).First());
				// These two calls make a full scan after the deletion. It must send nothing, so
				// the maildir still holds one file.
				form.OnTimer(null, null);
				form.OnTimer(null, null);
				Assert.Single(Directory.GetFiles(Path.Combine(maildir, "new")));
				AddMessages("alice", 1);
				form.OnTimer(null, null);
				form.OnTimer(null, null);
				Assert.Equal(2, Directory.GetFiles(Path.Combine(maildir, "new")).Length);
				Assert.Contains("To: 5550001@sms.test", mail);
				Assert.Contains("From: alerts@mailcall.test", mail);
				Assert.Contains("Subject: New mail", mail);
				Assert.Contains("You have mail", mail);
			}
			finally
			{
				// Killing and waiting frees port 25 for the next test.
				smtp.Kill();
				smtp.WaitForExit();
			}
		}

		[Fact]
		public void FailedSendShowsTheErrorAndNotSent()
		{
			Monitor();
			AddMessages("alice", 1);
			// No SMTP server is started here, so the send is expected to fail, with the
			// exception's type shown in diagnostics.
			form.OnTimer(null, null);
			form.OnTimer(null, null);
			Assert.Contains("System.Web.HttpException", Find("diagnostics").Text);
			Assert.DoesNotContain("Message Sent to", Find("diagnostics").Text);
		}
	}
}
