/*
 * Drives a real Messenger in-process that listens on and sends to the same port, so each message
 * comes back to itself. One test runs chat, file sending, remote browsing and fetching in order.
 * It waits on the log box or the form's visibility, because replies arrive on the receiving
 * thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using UI;
using Xunit;

namespace Tests
{
    public class MessengerTests
    {
        static Control Find(Control form, string name)
        {
            // Searches nested controls too; [0] throws when no control has the name.
            return form.Controls.Find(name, true)[0];
        }

        static void Click(Control form, string name)
        {
            ((Button)Find(form, name)).PerformClick();
        }

        /// <summary>
        /// Polls every 20 ms for up to 20 s. DoEvents lets the UI thread run the Invoke calls from
        /// the receiving thread, which would otherwise wait forever.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(sw.Elapsed.TotalSeconds < 20, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        // The only test that sets a Receiver up: a process holds the "receiver" channel once.
        [Fact]
        public void MessengerTalkingToItselfChatsSendsBrowsesAndGetsFiles()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string start = Path.Combine(root, "start"), share = Path.Combine(root, "share"), sub = Path.Combine(share, "sub");
            Directory.CreateDirectory(start);
            Directory.CreateDirectory(sub);
            byte[] data = new byte[5000];
            new Random(2).NextBytes(data);
            File.WriteAllBytes(Path.Combine(share, "sent.bin"), data);
            File.WriteAllText(Path.Combine(sub, "b.txt"), "picked");
            string cwd = Directory.GetCurrentDirectory();
            // Set before the Messenger is built, so its startFolder, where received files land, is
            // start.
            Directory.SetCurrentDirectory(start);
            Messenger m = new Messenger();
            try
            {
                m.Show();
                Find(m, "textBox_MyPort").Text = "9401";
                // The same port as the listener, so every message is delivered back to this form.
                Find(m, "textBox_RemotePort").Text = "9401";
                Click(m, "button_Listen");
                TextBox log = (TextBox)Find(m, "textBox_Log");

                Find(m, "textBox_Message").Text = "hello me";
                Click(m, "button_Send");
                WaitFor(() => log.Text.Contains("hello me"));

                Find(m, "textBox_File").Text = Path.Combine(share, "sent.bin");
                Click(m, "button_SendFile");
                WaitFor(() => log.Text.Contains("sent.bin"));
                // The file sent under its full share path is saved in start under its name alone.
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(start, "sent.bin")));

                // A request that fails on the peer leaves its receiving loop running.
                Find(m, "textBox_RemoteFolder").Text = Path.Combine(root, "missing");
                // This listing fails on the receiving side, and the second Browse shows that the
                // receiving loop still answers.
                Click(m, "button_Browse");
                Find(m, "textBox_RemoteFolder").Text = share;
                Click(m, "button_Browse");
                // The form hides once the listing has been turned into the browser's tree.
                WaitFor(() => !m.Visible);
                Form browser = Application.OpenForms["HelpForm"];
                TreeView tree = (TreeView)Find(browser, "TreeDis");
                // The folders come from a Hashtable, so their order is not fixed.
                TreeNode subNode = tree.Nodes[0].Text == sub ? tree.Nodes[0] : tree.Nodes[1];
                TreeNode shareNode = tree.Nodes[0].Text == sub ? tree.Nodes[1] : tree.Nodes[0];
                // Each folder node holds only its own files, so sub appears as its own node, not
                // under share.
                Assert.Equal(new[] { sub, "b.txt", share, "sent.bin" },
                    new[] { subNode.Text, subNode.Nodes[0].Text, shareNode.Text, shareNode.Nodes[0].Text });
                tree.SelectedNode = subNode.Nodes[0];
                Click(browser, "button_Ok");
                Assert.True(m.Visible);
                // The picked file comes back as folder + "\" + name.
                Assert.Equal(sub + "\\b.txt", Find(m, "textBox_RequestFile").Text);

                Click(m, "button_GetFile");
                WaitFor(() => log.Text.Contains("b.txt"));
                // The fetched file is saved in start, the Messenger's startFolder.
                Assert.Equal("picked", File.ReadAllText(Path.Combine(start, "b.txt")));
            }
            finally
            {
                m.Close();
                // Navigate.go and the SetCurrentDirectory call above both move the directory, so
                // it is put back here.
                Directory.SetCurrentDirectory(cwd);
            }
        }
    }
}
