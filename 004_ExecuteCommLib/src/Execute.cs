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
        System.Console.WriteLine("Pls enter yur dest port");
        string p=Console.ReadLine();
        // The listener runs on a foreground thread, so the process keeps running after Main
        // returns and the message has been queued.
        Thread understand=new Thread(new ThreadStart(e.print));
         understand.IsBackground=false;
         understand.Start();
         System.Console.WriteLine("file or message");
        string msg_type=Console.ReadLine();
        if(msg_type=="file"){
          System.Console.WriteLine("Enter the filename");
          CommLib.FileEncoder fe=new CommLib.FileEncoder();
          string str_file=fe.ReadFile(System.Console.ReadLine());
        
         // The header is host, then port, then payload, split by colons, so the payload itself may
         // contain colons.
         string hdrmsg="localhost:"+p +":"+str_file;
          CommLib.Sender S=new CommLib.Sender();
          S.EnqSendQ(hdrmsg);
          
        }
         if(msg_type=="message"){
           System.Console.WriteLine("enter the message");
          string str_file=Console.ReadLine();
        
         string hdrmsg="localhost:"+p +":"+str_file;
          CommLib.Sender S=new CommLib.Sender();
          S.EnqSendQ(hdrmsg);
        }
      }
  public void print()
  {
    // This loop never exits, and each received message goes to the same file path, so the file
    // holds whatever WriteFile leaves after the latest message.
    while(true)
    {
    var x=R.Extractqueue();
    var file_path="C:\\demo\\test.txt";
    System.Console.WriteLine(x);
    CommLib.FileEncoder fe=new CommLib.FileEncoder();
          fe.WriteFile(file_path,x);
    
    }


  }
  }
}
