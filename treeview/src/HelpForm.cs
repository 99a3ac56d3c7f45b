/*
  Module Operations
  ================
  This module Provides browser for the client application.
  Public Interface
  ================
 HelpForm.maketreeview(H); new window to popoup with all files on selected machine to retreive requested file
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using UI;

namespace treeview
{
  /// <summary>
  /// Window that lists a hashtable of folders and their files as a two-level tree, and passes the
  /// chosen file's path back to the Messenger form it was built with.
  /// </summary>
  public class HelpForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.TreeView TreeDis;
    private System.Windows.Forms.Button button_Ok;
    private System.Windows.Forms.Button button_Cancel;
    /// <summary>
    /// Form that OK and Cancel both return to; the path chosen with OK is written into it.
    /// </summary>
    private Messenger MF;
    private System.ComponentModel.Container components = null;

    public HelpForm(Messenger MessengerForm)
    {
      InitializeComponent();
      MF = MessengerForm;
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
      this.TreeDis = new System.Windows.Forms.TreeView();
      this.button_Ok = new System.Windows.Forms.Button();
      this.button_Cancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // TreeDis
      // 
      this.TreeDis.ImageIndex = -1;
      this.TreeDis.Location = new System.Drawing.Point(16, 16);
      this.TreeDis.Name = "TreeDis";
      this.TreeDis.SelectedImageIndex = -1;
      this.TreeDis.Size = new System.Drawing.Size(256, 208);
      this.TreeDis.TabIndex = 0;
      this.TreeDis.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeDis_AfterSelect);
      // 
      // button_Ok
      // 
      this.button_Ok.Location = new System.Drawing.Point(32, 232);
      this.button_Ok.Name = "button_Ok";
      this.button_Ok.Size = new System.Drawing.Size(88, 32);
      this.button_Ok.TabIndex = 1;
      this.button_Ok.Text = "OK";
      this.button_Ok.Click += new System.EventHandler(this.button_Ok_Click);
      // 
      // button_Cancel
      // 
      this.button_Cancel.Location = new System.Drawing.Point(168, 232);
      this.button_Cancel.Name = "button_Cancel";
      this.button_Cancel.Size = new System.Drawing.Size(80, 32);
      this.button_Cancel.TabIndex = 2;
      this.button_Cancel.Text = "CANCEL";
      this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
      // 
      // HelpForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(292, 273);
      this.ControlBox = false;
      this.Controls.Add(this.button_Cancel);
      this.Controls.Add(this.button_Ok);
      this.Controls.Add(this.TreeDis);
      this.Name = "HelpForm";
      this.Text = "Remote Browser Form";
      this.ResumeLayout(false);

    }

    private void TreeDis_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
    {

    }

    /// <summary>
    /// Each key becomes a top-level folder node and each string in its list becomes a child file
    /// node, so the tree is never deeper than two levels.
    /// </summary>
    public void maketreeview(Hashtable H)
    {
      // Cleared first so that a repeat call does not duplicate folders.
      TreeDis.Nodes.Clear();
      IDictionaryEnumerator ide = H.GetEnumerator();
      while (ide.MoveNext())
      {
        TreeNode newnode = new TreeNode(ide.Key as string);
        // Blue marks a folder; button_Ok_Click tells folders from files only by this colour, so
        // changing it breaks that check.
        newnode.ForeColor = System.Drawing.Color.Blue;
        // Each value must be an ArrayList of strings; any other type makes the cast null and this
        // loop throw.
        foreach (string item in ide.Value as ArrayList)
        {
          newnode.Nodes.Add(item);
        }
        // Children are coloured after all are added, so every file node ends up red.
        foreach (TreeNode item in newnode.Nodes)
          item.ForeColor = System.Drawing.Color.Red;
        TreeDis.Nodes.Add(newnode);
      }
    }

    private void button_Ok_Click(object sender, System.EventArgs e)
    {
      // No selection and a folder selection each show a message and leave the form open.
      if (TreeDis.SelectedNode != null)
        if (TreeDis.SelectedNode.ForeColor == Color.Blue)
        {
          MessageBox.Show("You have selected a directory. Please select a file.");
        }

        else
        {
          {
            // FullPath joins folder and file with the tree's path separator, e.g. folder docs and
            // file a.txt give docs\a.txt.
            MF.SetReqestFileText = TreeDis.SelectedNode.FullPath;
            // The form is hidden, not closed, so it can be filled and shown again.
            this.Hide();
            MF.Show();
          }
        }
      else
        MessageBox.Show("Please select a file");
    }

    /// <summary>
    /// Returns to the Messenger form without changing its requested file text.
    /// </summary>
    private void button_Cancel_Click(object sender, System.EventArgs e)
    {
      this.Hide();
      MF.Show();
    }
  }
}
