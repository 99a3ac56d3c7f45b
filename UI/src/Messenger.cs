/*
  Module Operations
  ================
  This module is the main window of the messenger. It listens on a port, sends chat lines and
  files to a remote peer, browses a folder of the peer through the Remote Browser Form and
  fetches the file picked there.
  Public Interface
  ================
 Messenger.SetReqestFileText = path; the Remote Browser Form hands the picked file back
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CommLib;
using Navigator;
using Process;
using treeview;

namespace UI
{
  /// <summary>
  /// Every button encodes the text boxes into one XML message and hands it to messageSender, and a
  /// background thread drains messageReceiver and dispatches each message by its kind attribute.
  /// Some messages are answered on the spot by enqueuing a reply to the requester.
  /// </summary>
  public class Messenger : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Label label_My;
    private System.Windows.Forms.TextBox textBox_MyIP;
    private System.Windows.Forms.TextBox textBox_MyPort;
    private System.Windows.Forms.Button button_Listen;
    private System.Windows.Forms.Label label_Remote;
    private System.Windows.Forms.TextBox textBox_RemoteIP;
    private System.Windows.Forms.TextBox textBox_RemotePort;
    private System.Windows.Forms.Label label_Message;
    private System.Windows.Forms.TextBox textBox_Message;
    private System.Windows.Forms.Button button_Send;
    private System.Windows.Forms.Label label_File;
    private System.Windows.Forms.TextBox textBox_File;
    private System.Windows.Forms.Button button_SendFile;
    private System.Windows.Forms.Label label_Folder;
    private System.Windows.Forms.TextBox textBox_RemoteFolder;
    private System.Windows.Forms.Button button_Browse;
    private System.Windows.Forms.Label label_Request;
    private System.Windows.Forms.TextBox textBox_RequestFile;
    private System.Windows.Forms.Button button_GetFile;
    private System.Windows.Forms.TextBox textBox_Log;
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// All outgoing messages, including replies built in HandleMessage, go through this one
    /// Sender's queue. A message for a port with no listener is moved to DeadletterQ rather than
    /// delivered.
    /// </summary>
    private Sender messageSender = new Sender();
    private Receiver messageReceiver = new Receiver();
    private Process_Messenger encoder = new Process_Messenger();
    /// <summary>
    /// Given this form so that the picked file can come back through SetReqestFileText.
    /// </summary>
    private HelpForm browser;
    // Navigate.go moves the current directory, so files are saved where the program started.
    private string startFolder = Directory.GetCurrentDirectory();

    /// <summary>
    /// The sending thread is started once, here, and stopped only in Messenger_Closed; messages
    /// enqueued before any Listen still go out.
    /// </summary>
    public Messenger()
    {
      InitializeComponent();
      browser = new HelpForm(this);
      messageSender.StartSendingThread();
    }

    /// <summary>
    /// Write-only; it fills the box that button_GetFile reads, for example "/share/sub\b.txt", a
    /// folder and a name joined by a backslash.
    /// </summary>
    public string SetReqestFileText
    {
      set { textBox_RequestFile.Text = value; }
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing )
        if (components != null)
          components.Dispose();
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      this.label_My = new System.Windows.Forms.Label();
      this.textBox_MyIP = new System.Windows.Forms.TextBox();
      this.textBox_MyPort = new System.Windows.Forms.TextBox();
      this.button_Listen = new System.Windows.Forms.Button();
      this.label_Remote = new System.Windows.Forms.Label();
      this.textBox_RemoteIP = new System.Windows.Forms.TextBox();
      this.textBox_RemotePort = new System.Windows.Forms.TextBox();
      this.label_Message = new System.Windows.Forms.Label();
      this.textBox_Message = new System.Windows.Forms.TextBox();
      this.button_Send = new System.Windows.Forms.Button();
      this.label_File = new System.Windows.Forms.Label();
      this.textBox_File = new System.Windows.Forms.TextBox();
      this.button_SendFile = new System.Windows.Forms.Button();
      this.label_Folder = new System.Windows.Forms.Label();
      this.textBox_RemoteFolder = new System.Windows.Forms.TextBox();
      this.button_Browse = new System.Windows.Forms.Button();
      this.label_Request = new System.Windows.Forms.Label();
      this.textBox_RequestFile = new System.Windows.Forms.TextBox();
      this.button_GetFile = new System.Windows.Forms.Button();
      this.textBox_Log = new System.Windows.Forms.TextBox();
      this.SuspendLayout();
      // 
      // label_My
      // 
      this.label_My.Location = new System.Drawing.Point(16, 16);
      this.label_My.Name = "label_My";
      this.label_My.Size = new System.Drawing.Size(96, 20);
      this.label_My.Text = "My IP / Port";
      // 
      // textBox_MyIP
      // 
      this.textBox_MyIP.Location = new System.Drawing.Point(112, 16);
      this.textBox_MyIP.Name = "textBox_MyIP";
      this.textBox_MyIP.Size = new System.Drawing.Size(120, 20);
      this.textBox_MyIP.TabIndex = 0;
      this.textBox_MyIP.Text = "localhost";
      // 
      // textBox_MyPort
      // 
      this.textBox_MyPort.Location = new System.Drawing.Point(240, 16);
      this.textBox_MyPort.Name = "textBox_MyPort";
      this.textBox_MyPort.Size = new System.Drawing.Size(64, 20);
      this.textBox_MyPort.TabIndex = 1;
      // 
      // button_Listen
      // 
      this.button_Listen.Location = new System.Drawing.Point(312, 14);
      this.button_Listen.Name = "button_Listen";
      this.button_Listen.Size = new System.Drawing.Size(80, 24);
      this.button_Listen.TabIndex = 2;
      this.button_Listen.Text = "Listen";
      this.button_Listen.Click += new System.EventHandler(this.button_Listen_Click);
      // 
      // label_Remote
      // 
      this.label_Remote.Location = new System.Drawing.Point(16, 48);
      this.label_Remote.Name = "label_Remote";
      this.label_Remote.Size = new System.Drawing.Size(96, 20);
      this.label_Remote.Text = "Remote IP / Port";
      // 
      // textBox_RemoteIP
      // 
      this.textBox_RemoteIP.Location = new System.Drawing.Point(112, 48);
      this.textBox_RemoteIP.Name = "textBox_RemoteIP";
      this.textBox_RemoteIP.Size = new System.Drawing.Size(120, 20);
      this.textBox_RemoteIP.TabIndex = 3;
      this.textBox_RemoteIP.Text = "localhost";
      // 
      // textBox_RemotePort
      // 
      this.textBox_RemotePort.Location = new System.Drawing.Point(240, 48);
      this.textBox_RemotePort.Name = "textBox_RemotePort";
      this.textBox_RemotePort.Size = new System.Drawing.Size(64, 20);
      this.textBox_RemotePort.TabIndex = 4;
      // 
      // label_Message
      // 
      this.label_Message.Location = new System.Drawing.Point(16, 80);
      this.label_Message.Name = "label_Message";
      this.label_Message.Size = new System.Drawing.Size(96, 20);
      this.label_Message.Text = "Message";
      // 
      // textBox_Message
      // 
      this.textBox_Message.Location = new System.Drawing.Point(112, 80);
      this.textBox_Message.Name = "textBox_Message";
      this.textBox_Message.Size = new System.Drawing.Size(192, 20);
      this.textBox_Message.TabIndex = 5;
      // 
      // button_Send
      // 
      this.button_Send.Location = new System.Drawing.Point(312, 78);
      this.button_Send.Name = "button_Send";
      this.button_Send.Size = new System.Drawing.Size(80, 24);
      this.button_Send.TabIndex = 6;
      this.button_Send.Text = "Send";
      this.button_Send.Click += new System.EventHandler(this.button_Send_Click);
      // 
      // label_File
      // 
      this.label_File.Location = new System.Drawing.Point(16, 112);
      this.label_File.Name = "label_File";
      this.label_File.Size = new System.Drawing.Size(96, 20);
      this.label_File.Text = "File";
      // 
      // textBox_File
      // 
      this.textBox_File.Location = new System.Drawing.Point(112, 112);
      this.textBox_File.Name = "textBox_File";
      this.textBox_File.Size = new System.Drawing.Size(192, 20);
      this.textBox_File.TabIndex = 7;
      // 
      // button_SendFile
      // 
      this.button_SendFile.Location = new System.Drawing.Point(312, 110);
      this.button_SendFile.Name = "button_SendFile";
      this.button_SendFile.Size = new System.Drawing.Size(80, 24);
      this.button_SendFile.TabIndex = 8;
      this.button_SendFile.Text = "Send File";
      this.button_SendFile.Click += new System.EventHandler(this.button_SendFile_Click);
      // 
      // label_Folder
      // 
      this.label_Folder.Location = new System.Drawing.Point(16, 144);
      this.label_Folder.Name = "label_Folder";
      this.label_Folder.Size = new System.Drawing.Size(96, 20);
      this.label_Folder.Text = "Remote folder";
      // 
      // textBox_RemoteFolder
      // 
      this.textBox_RemoteFolder.Location = new System.Drawing.Point(112, 144);
      this.textBox_RemoteFolder.Name = "textBox_RemoteFolder";
      this.textBox_RemoteFolder.Size = new System.Drawing.Size(192, 20);
      this.textBox_RemoteFolder.TabIndex = 9;
      // 
      // button_Browse
      // 
      this.button_Browse.Location = new System.Drawing.Point(312, 142);
      this.button_Browse.Name = "button_Browse";
      this.button_Browse.Size = new System.Drawing.Size(80, 24);
      this.button_Browse.TabIndex = 10;
      this.button_Browse.Text = "Browse";
      this.button_Browse.Click += new System.EventHandler(this.button_Browse_Click);
      // 
      // label_Request
      // 
      this.label_Request.Location = new System.Drawing.Point(16, 176);
      this.label_Request.Name = "label_Request";
      this.label_Request.Size = new System.Drawing.Size(96, 20);
      this.label_Request.Text = "Requested file";
      // 
      // textBox_RequestFile
      // 
      this.textBox_RequestFile.Location = new System.Drawing.Point(112, 176);
      this.textBox_RequestFile.Name = "textBox_RequestFile";
      this.textBox_RequestFile.Size = new System.Drawing.Size(192, 20);
      this.textBox_RequestFile.TabIndex = 11;
      // 
      // button_GetFile
      // 
      this.button_GetFile.Location = new System.Drawing.Point(312, 174);
      this.button_GetFile.Name = "button_GetFile";
      this.button_GetFile.Size = new System.Drawing.Size(80, 24);
      this.button_GetFile.TabIndex = 12;
      this.button_GetFile.Text = "Get File";
      this.button_GetFile.Click += new System.EventHandler(this.button_GetFile_Click);
      // 
      // textBox_Log
      // 
      this.textBox_Log.Location = new System.Drawing.Point(16, 208);
      this.textBox_Log.Multiline = true;
      this.textBox_Log.Name = "textBox_Log";
      this.textBox_Log.ReadOnly = true;
      this.textBox_Log.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.textBox_Log.Size = new System.Drawing.Size(376, 160);
      this.textBox_Log.TabIndex = 13;
      // 
      // Messenger
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(408, 384);
      this.Controls.Add(this.textBox_Log);
      this.Controls.Add(this.button_GetFile);
      this.Controls.Add(this.textBox_RequestFile);
      this.Controls.Add(this.label_Request);
      this.Controls.Add(this.button_Browse);
      this.Controls.Add(this.textBox_RemoteFolder);
      this.Controls.Add(this.label_Folder);
      this.Controls.Add(this.button_SendFile);
      this.Controls.Add(this.textBox_File);
      this.Controls.Add(this.label_File);
      this.Controls.Add(this.button_Send);
      this.Controls.Add(this.textBox_Message);
      this.Controls.Add(this.label_Message);
      this.Controls.Add(this.textBox_RemotePort);
      this.Controls.Add(this.textBox_RemoteIP);
      this.Controls.Add(this.label_Remote);
      this.Controls.Add(this.button_Listen);
      this.Controls.Add(this.textBox_MyPort);
      this.Controls.Add(this.textBox_MyIP);
      this.Controls.Add(this.label_My);
      this.Name = "Messenger";
      this.Text = "Messenger";
      this.Closed += new System.EventHandler(this.Messenger_Closed);
      this.ResumeLayout(false);

    }

    [STAThread]
    static void Main()
    {
      Application.Run(new Messenger());
    }

    private void button_Listen_Click(object sender, System.EventArgs e)
    {
      // If SetupServer throws, the message is shown and no receiving thread starts, so nothing is
      // received until a later click succeeds.
      try
      {
        messageReceiver.SetupServer(textBox_MyPort.Text);
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
        return;
      }
      Thread listening = new Thread(new ThreadStart(Receiving));
      // Receiving never returns, so a background thread keeps it from holding the process open
      // after the form closes.
      listening.IsBackground = true;
      listening.Start();
    }

    private void button_Send_Click(object sender, System.EventArgs e)
    {
      messageSender.EnqSendQ(encoder.Xmlencoder(textBox_Message.Text, textBox_RemoteIP.Text, textBox_RemotePort.Text));
    }

    private void button_SendFile_Click(object sender, System.EventArgs e)
    {
      // ReadFile gives the file's bytes as Base64 text, or "" when the file is missing, in which
      // case a message with an empty body is still sent.
      string encoded = new FileEncoder().ReadFile(textBox_File.Text);
      // The full local path goes in the filename attribute; the receiving side keeps only its last
      // segment.
      messageSender.EnqSendQ(encoder.FileXmlencoder(encoded, textBox_RemoteIP.Text, textBox_RemotePort.Text, textBox_File.Text));
    }

    private void button_Browse_Click(object sender, System.EventArgs e)
    {
      // My IP and port go along so that the peer knows where to send the folder listing, which
      // comes back as a RemoteListBack message.
      messageSender.EnqSendQ(encoder.RemotePathEncoder(textBox_RemoteFolder.Text, textBox_RemoteIP.Text, textBox_RemotePort.Text, textBox_MyIP.Text, textBox_MyPort.Text));
    }

    private void button_GetFile_Click(object sender, System.EventArgs e)
    {
      // The peer reads the named file and sends it back as a file message, which is saved in
      // startFolder.
      messageSender.EnqSendQ(encoder.RemotefileRequestEncoder(textBox_RequestFile.Text, textBox_RemoteIP.Text, textBox_RemotePort.Text, textBox_MyIP.Text, textBox_MyPort.Text));
    }

    // The sending thread is a foreground thread; the process ends only once it is aborted.
    private void Messenger_Closed(object sender, System.EventArgs e)
    {
      Sender.AbortThread();
    }

    private void Receiving()
    {
      while (true)
      {
        // Runs on the receiving thread, so HandleMessage must reach the controls through Invoke.
        string msg = messageReceiver.Extractqueue();
        // A message that fails, such as bad XML, a body without a colon or a folder that cannot be
        // listed, is only written to the console, and the loop goes on with the next one.
        try
        {
          HandleMessage(msg);
        }
        catch (Exception ex)
        {
          System.Console.WriteLine(ex.Message);
        }
      }
    }

    // Each message arrives as <msg Kind="value">body</msg>; for the remote kinds the body is the
    // requester's ip:port.
    private void HandleMessage(string msg)
    {
      XmlDocument doc = new XmlDocument();
      // With no resolver, LoadXml fetches no external DTD or entity.
      doc.XmlResolver = null;
      doc.LoadXml(msg);
      XmlElement ele = doc.DocumentElement;
      // Only the presence of an attribute decides the kind, tested in this order, so a message
      // carrying two kind attributes is handled as the first.
      if (ele.HasAttribute("Message"))
        Log(ele.InnerText);
      else if (ele.HasAttribute("filename"))
      {
        string file = ele.GetAttribute("filename");
        // For "C:\demo\in.bin" the last separator is the backslash, leaving "in.bin" under
        // startFolder; a name with no separator gives -1 + 1 = 0 and is kept whole.
        string path = Path.Combine(startFolder, file.Substring(file.LastIndexOfAny(new char[] { '\\', '/' }) + 1));
        // WriteFile returns false when the file cannot be written, so nothing is logged, and it
        // throws on a body that is not Base64, which Receiving catches.
        if (new FileEncoder().WriteFile(path, ele.InnerText))
          Log("File saved: " + path);
      }
      else if (ele.HasAttribute("RemotePath"))
      {
        // A body of "me:2" gives { "me", "2" }; with no colon, requester[1] throws and no reply is
        // sent.
        string[] requester = ele.InnerText.Split(':');
        Navigate nav = new Navigate();
        // If go throws, as for a folder that does not exist, no reply is sent and the requesting
        // side never hears back.
        nav.go(ele.GetAttribute("RemotePath"));
        messageSender.EnqSendQ(encoder.RemoteListBack(nav.extractxml(), requester[0], requester[1], textBox_MyIP.Text, textBox_MyPort.Text));
      }
      else if (ele.HasAttribute("RemotefileRequest"))
      {
        string[] requester = ele.InnerText.Split(':');
        string file = ele.GetAttribute("RemotefileRequest");
        // file is a full path on this machine; ReadFile turns a missing file into "", which is
        // still sent back.
        messageSender.EnqSendQ(encoder.FileXmlencoder(new FileEncoder().ReadFile(file), requester[0], requester[1], file));
      }
      else if (ele.HasAttribute("RemoteListBack"))
      {
        // The attribute holds a listing such as
        // <Data><Directory><Name>/d</Name><Files>a.txt</Files></Directory></Data>.
        XmlDocument list = new XmlDocument();
        list.LoadXml(ele.GetAttribute("RemoteListBack"));
        Hashtable H = new Hashtable();
        foreach (XmlNode dir in list.DocumentElement.ChildNodes)
        {
          ArrayList files = new ArrayList();
          foreach (XmlNode name in dir.SelectNodes("Files"))
            files.Add(name.InnerText);
          // Maps each folder's full path to its file names; a repeated folder name overwrites the
          // earlier entry, and a Hashtable keeps no order.
          H[dir["Name"].InnerText] = files;
        }
        // The tree and the form swap are done on the UI thread, and this form stays hidden until
        // the browser hands a file back.
        Invoke((MethodInvoker)delegate
        {
          browser.maketreeview(H);
          Hide();
          browser.Show();
        });
      }
    }

    private void Log(string text)
    {
      // Invoke blocks the receiving thread until the UI thread has appended the line.
      Invoke((MethodInvoker)delegate { textBox_Log.AppendText(text + Environment.NewLine); });
    }
  }
}
