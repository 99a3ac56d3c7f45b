using System;
using System.Threading;

namespace ExecuteCommLib{
  public class Execute{
      CommLib.Receiver R=new CommLib.Receiver();
      public Execute(){}

      [STAThread]
      static void Main(string[] args)
      {
        System.Console.WriteLine("Enter the listening port");
        Execute e=new Execute();
        e.R.SetupServer(Console.ReadLine());
        System.Console.WriteLine("Pls enter yur dest port");
        string p=Console.ReadLine();
        // The listener runs on a foreground thread, so the process keeps running after Main
        // returns and the message has been queued.
        Thread listener=new Thread(new ThreadStart(e.print));
         listener.IsBackground=false;
         listener.Start();
         System.Console.WriteLine("file or message");
        string msg_type=Console.ReadLine();
        if(msg_type=="file"){
          System.Console.WriteLine("Enter the filename");
          CommLib.FileEncoder fe=new CommLib.FileEncoder();
          string filename=System.Console.ReadLine();
          string str_file=fe.ReadFile(filename);
        
         // The destination host and port travel as attributes of the msg element, so the payload
         // is free to hold any text.
         string hdrmsg=new Process.Process_Messenger().FileXmlencoder(str_file,"localhost",p,filename);
          CommLib.Sender S=new CommLib.Sender();
          S.EnqSendQ(hdrmsg);
          S.StartSendingThread();
          
        }
         if(msg_type=="message"){
           System.Console.WriteLine("enter the message");
          string str_msg=Console.ReadLine();
        
         string hdrmsg=new Process.Process_Messenger().Xmlencoder(str_msg,"localhost",p);
          CommLib.Sender S=new CommLib.Sender();
          S.EnqSendQ(hdrmsg);
          S.StartSendingThread();
        }
      }
  public void print()
  {
    // This loop never exits. It prints each received message, and the body of each file message
    // goes to the same file path, so the file holds the latest file received.
    while(true)
    {
    var msg=R.Extractqueue();
    var file_path="C:\\demo\\test.txt";
    System.Console.WriteLine(msg);
    System.Xml.XmlDocument doc=new System.Xml.XmlDocument();
    doc.LoadXml(msg);
    if(doc.DocumentElement.HasAttribute("filename")){
    CommLib.FileEncoder fe=new CommLib.FileEncoder();
          fe.WriteFile(file_path,doc.DocumentElement.InnerText);
    }
    
    }


  }
  }
}
