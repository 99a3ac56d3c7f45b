/*
 * Carries XML message strings between processes over .NET Remoting TCP channels and converts files
 * to and from Base64 text. Sender callers put messages on a static send queue, and a sender thread
 * drains it. That thread reads the root element's attributes, rebuilds a single-attribute "msg"
 * element and calls enQ on a remote receive queue. Receiver publishes the receive queue type as a
 * singleton service named "BlockingQueue" on a listen port, and Extractqueue drains what remote
 * callers have put there. A message whose remote call throws goes to a static dead-letter queue.
 * Every queue is a static field, so all instances of a queue class share one queue.
 */
using System;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Threading;
using System.Collections;
using System.Xml;
using System.IO;
namespace CommLib
  {
     /// <summary>
     /// Derives from MarshalByRefObject, so a proxy's enQ runs in the receiving process; the static
     /// queue lets the remoting singleton and the local static deQ share the same messages.
     /// </summary>
     public class BlockingQueue_Receive: MarshalByRefObject
      {
        private static Queue ReceiveQ = new Queue();

        /// <summary>
        /// Called remotely by Sender.Activateobject; returns false only if Enqueue throws.
        /// </summary>
        public bool enQ(string Msg)
        {
            lock (ReceiveQ)
            {
                try
                {
                    ReceiveQ.Enqueue(Msg);
                    return (true);
                }
                catch { return (false); }
            }
        }

        /// <summary>
        /// Blocks by polling: while empty it sleeps 100 ms, then dequeues under the lock; if
        /// Dequeue throws, null is returned instead of waiting again, so callers must handle null.
        /// </summary>
        public static string deQ()
        {

            string Msg;
            while (true)
            {
                if (ReceiveQ.Count == 0) { Thread.Sleep(100); }
                else
                {
                    lock (ReceiveQ)
                    {
                        try
                        {
                            Msg = (string)ReceiveQ.Dequeue();
                            break;
                        }
                        catch { Msg = null; break; }
                    }
                }
            }
            return (Msg);
        }
    }
  }
  namespace CommLib
  {
    /// <summary>
    /// Not marshalled, so it is used only in-process; enQ on any instance feeds the static queue
    /// that Sender's thread drains through deQ.
    /// </summary>
    public class BlockingQueue_Send
    {
        private static Queue SendQ = new Queue();
        public bool enQ(string Msg)
        {
            lock (SendQ)
            {
                try
                {
                    SendQ.Enqueue(Msg);
                    return (true);
                }
                catch { return (false); }
            }
        }

        public static string deQ()
        {
            string Msg;
            while (true)
            {
                if (SendQ.Count == 0) { Thread.Sleep(100); }
                else
                {
                    lock (SendQ)
                    {
                        try
                        {
                            Msg = (string)SendQ.Dequeue();
                            break;
                        }
                        catch { Msg = null; break; }
                    }
                }  
                }
                return (Msg);
            }

        /// <summary>
        /// Returns a snapshot of the count taken under the lock; it may change as soon as the lock
        /// is released.
        /// </summary>
        public static int size()
        {
            int s;
            lock (SendQ)
            {
                s = SendQ.Count;
            }
            return (s);
          }
    }
}

namespace CommLib
  {
      public class Receiver
      {

         private BlockingQueue_Receive bq = new BlockingQueue_Receive();

          public Receiver()
          {
          }
          
          /// <summary>
          /// Convert.ToInt32 throws for a non-numeric port; the channel name "receiver" must be
          /// unique per process, so a second call fails at RegisterChannel and the exception is
          /// rethrown to the caller.
          /// </summary>
          public void SetupServer(string Listenport)
          {
              try
              {
              TcpServerChannel channel = new TcpServerChannel("receiver", Convert.ToInt32(Listenport));
              ChannelServices.RegisterChannel(channel);
              // Singleton mode means one server-side instance serves every client at the URI
              // "BlockingQueue", the path Sender builds in Activateobject.
              RemotingConfiguration.RegisterWellKnownServiceType(typeof(BlockingQueue_Receive), "BlockingQueue", WellKnownObjectMode.Singleton);

              }
              catch (Exception ex)
              {
                  throw (ex);
              }
          }

          /// <summary>
          /// Blocks until a remote sender has delivered a message; see the null case in deQ.
          /// </summary>
          public String Extractqueue()
          {
              return BlockingQueue_Receive.deQ();
          }
      }
  }
namespace CommLib
  {
      
      public class Sender
      {
        /// <summary>
        /// Holds the original XML of messages whose delivery threw; nothing in Sender reads it
        /// back.
        /// </summary>
        private static DeadletterQ dq = new DeadletterQ();
        private static BlockingQueue_Send SendQ = new BlockingQueue_Send();
        string port,machine;
        /// <summary>
        /// Makes each client channel name unique: the first Sender registers "Sender1", the second
        /// "Sender2", because registering a duplicate name fails.
        /// </summary>
        private static int Count=0;
        BlockingQueue_Receive proxy = new BlockingQueue_Receive();
        /// <summary>
        /// Static, so only the most recently started thread is kept; AbortThread aborts that one.
        /// </summary>
        static Thread t;

          public Sender()
          {
              SetupChannelToServer();
          }
          public void StartSendingThread()
          {
              t = new Thread(new ThreadStart(Sending));
              // A foreground thread keeps the process alive until it is aborted, since Sending
              // never returns.
              t.IsBackground = false;
              t.Start();
          }


          public static void AbortThread()
          {
              t.Abort();
          }

          /// <summary>
          /// Registration errors are printed, not thrown, so a constructor never fails here.
          /// </summary>
          public void SetupChannelToServer()
          {
              Count++;
              try
              {
                  TcpClientChannel channel = new TcpClientChannel("Sender" + Count, new BinaryClientFormatterSinkProvider());
                  ChannelServices.RegisterChannel(channel);
              }
              catch (Exception se)
              {
                  System.Console.WriteLine(se.Message);
              }
          }

        /// <summary>
        /// The string should be XML whose first node is an element carrying ip and port attributes,
        /// because Sending reads routing from there.
        /// </summary>
        public void EnqSendQ(string IPPORTmsg)
        {
            try
            {
                SendQ.enQ(IPPORTmsg);
            }
            catch (Exception se)
            {
                System.Console.WriteLine(se.Message);
            }
           
        }
          
        private void Activateobject(string xmltext, string element, string pt,string mach)
        {
            port = pt;
            machine = mach;
            string portobject = "tcp://" + machine + ":" + port + "/BlockingQueue";

            try
            {
                proxy = (BlockingQueue_Receive)Activator.GetObject(typeof(BlockingQueue_Receive), portobject);
                if (proxy == null) { System.Console.WriteLine("Cant Activate Object"); }
                else proxy.enQ(element);
            }
            catch (Exception se)
            {
                dq.enQ(xmltext);
                System.Console.WriteLine(se.Message);
            }
        }

        private void Sending()
        {

            while (true)
            {
                 
                string ip = null;
                string sport = null;
                bool file = false;
                bool Remote = false;
                string filename = null;
                string RemotePath = null;
                bool RemoteListBack = false;
                bool RemotefileRequest = false;
                string BackRemoteList = null;
                string RemotefileRequestPath = null;

                // Blocks here until EnqSendQ has supplied a message.
                string xmltext = BlockingQueue_Send.deQ();
                

                XmlDocument doc = new XmlDocument(); 
                // With no resolver, external DTDs and entities are not fetched while loading.
                doc.XmlResolver = null;
                // Malformed XML throws here, outside any catch in the loop, which ends the sending
                // thread.
                doc.LoadXml(xmltext);


                // Attribute names match case-sensitively; for <msg ip="h" port="8085"
                // filename="a.txt">data</msg> this sets file, filename, ip and sport.
                for (int i = 0; i < doc.FirstChild.Attributes.Count; i++)
                {
                    if (doc.FirstChild.Attributes[i].Name == "filename") { file = true; filename = doc.FirstChild.Attributes[i].Value; };
                    if (doc.FirstChild.Attributes[i].Name == "RemotePath") { Remote = true; RemotePath = doc.FirstChild.Attributes[i].Value; }
                    if (doc.FirstChild.Attributes[i].Name == "RemoteListBack") { RemoteListBack = true; BackRemoteList = doc.FirstChild.Attributes[i].Value; }
                    if (doc.FirstChild.Attributes[i].Name == "RemotefileRequest") { RemotefileRequest = true; RemotefileRequestPath = doc.FirstChild.Attributes[i].Value; }
                    if (doc.FirstChild.Attributes[i].Name =="ip")ip = doc.FirstChild.Attributes[i].Value;
                    if (doc.FirstChild.Attributes[i].Name=="port") sport = doc.FirstChild.Attributes[i].Value;
                }
                // InnerText joins the text of all descendants, so nested markup in the payload is
                // flattened.
                string ContentsInnerText = doc.FirstChild.InnerText;
                Helper_Sending(RemotefileRequest, RemotefileRequestPath, ContentsInnerText, xmltext, sport, ip, Remote, RemotePath, RemoteListBack, BackRemoteList, file, filename);
            }//end of while
           
        }

        /// <summary>
        /// Only one type is honoured, in the order RemotefileRequest, RemotePath, RemoteListBack,
        /// filename, then plain chat; a message with both filename and RemotePath is sent as a
        /// RemotePath message only.
        /// </summary>
        private void Helper_Sending(bool RemotefileRequestFlag, string RemotefileAddress, string InnerText, string xmltext, string PORT, string IP, bool Remoteflag, string RemotePath, bool RemoteListBackFlag, string RemoteListBack, bool fileflag, string file)
        {
            if (RemotefileRequestFlag) { ifRemotefileRequestFlag(RemotefileAddress, InnerText, xmltext, PORT, IP ); }
            else
                if (Remoteflag) { ifRemoteflag(RemotePath, InnerText, xmltext, PORT, IP); }
            else
                    if (RemoteListBackFlag) { ifRemoteListBackFlag(RemoteListBack, InnerText, xmltext, PORT, IP); }
            else
                        if (fileflag) { iffileflag(file, InnerText, xmltext, PORT, IP); }
            else
           { elseifforChatmessages(InnerText, xmltext, PORT, IP); }
        }

        /// <summary>
        /// Each builder copies just its one type attribute and the text, so ip, port and any other
        /// attributes are dropped before delivery.
        /// </summary>
        private void ifRemotefileRequestFlag(string RemotefileAddress, string ContentsInnerChild,string xmltext,string PORT, string IP)
        {
            XmlDocument xdoc = new XmlDocument();

             XmlElement element = xdoc.CreateElement("msg");

             element.SetAttribute("RemotefileRequest", RemotefileAddress);
             element.InnerText = ContentsInnerChild;
             xdoc.AppendChild(element);

             Activateobject(xmltext, xdoc.OuterXml,PORT,IP);
        }

        private void ifRemoteflag(string RemotePath, string ContentsInnerText, string xmltext,string PORT,string IP)
        {
            XmlDocument xdoc = new XmlDocument();
            XmlElement element = xdoc.CreateElement("msg");

            element.SetAttribute("RemotePath", RemotePath);
            element.InnerText = ContentsInnerText;
            xdoc.AppendChild(element);
            
            Activateobject(xmltext, xdoc.OuterXml,PORT,IP);
        }

        private void ifRemoteListBackFlag(string RemoteListBack, string ContentsInnerText,string xmltext,string PORT,string IP)
        {
            XmlDocument xdoc = new XmlDocument(); 
            XmlElement element = xdoc.CreateElement("msg");

            element.SetAttribute("RemoteListBack", RemoteListBack);
            element.InnerText = ContentsInnerText;
            xdoc.AppendChild(element);

            Activateobject(xmltext, xdoc.OuterXml,PORT,IP);
        }

        private void iffileflag(string file, string ContentsInnerText,string xmltext,string PORT,string IP)
        {
            XmlDocument xdoc = new XmlDocument();
            XmlElement element = xdoc.CreateElement("msg");

            element.SetAttribute("filename", file);
            element.InnerText = ContentsInnerText;
            xdoc.AppendChild(element);

            Activateobject(xmltext, xdoc.OuterXml,PORT,IP);
      
        }

        private void elseifforChatmessages(string ContentsInnerText,string xmltext,string PORT,string IP)
        {
            XmlDocument xdoc = new XmlDocument();

            XmlElement element = xdoc.CreateElement("msg");
            // Chat messages are marked by the attribute name Message; its value is always the
            // fixed string "messagee".
            element.SetAttribute("Message", "messagee");
            element.InnerText = ContentsInnerText;
            xdoc.AppendChild(element);

            Activateobject(xmltext, xdoc.OuterXml,PORT,IP);
        }
      }
  }


namespace CommLib
{
       /// <summary>
       /// Filled by Sender when a remote enQ throws; its static deQ and size let other code drain
       /// or inspect failures.
       /// </summary>
       public class DeadletterQ
      {
        private static Queue DeadQ = new Queue();

        public bool enQ(string Msg)
        {
            lock (DeadQ)
            {
                try
                {
                    DeadQ.Enqueue(Msg);
                    return (true);
                }
                catch { return (false); }
            }
        }
        /// <summary>
        /// Polls every 100 ms like the other queues and returns null if Dequeue throws.
        /// </summary>
        public static string deQ()
        {
            string Msg;
            while (true)
            {
                if (DeadQ.Count == 0) { Thread.Sleep(100); }
                else
                {
                    lock (DeadQ)
                    {
                        try
                        {
                            Msg = (string)DeadQ.Dequeue();
                            break;
                        }
                        catch { Msg = null; break; }
                    }
                }
            }
            return (Msg);
        }
        public static int size()
        {
            int s;
            lock (DeadQ)
            {
                s = DeadQ.Count;
            }
            return (s);
        }
    }
}

namespace CommLib
{

   /// <summary>
   /// The open methods and the read and write methods share the fs field, so one instance should
   /// not serve two files at once.
   /// </summary>
   public class FileEncoder
    {
     private FileStream fs = null;
     public bool OpenForRead(String fileName)
     {
      try{
          fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
          return true; 
      }
      catch (Exception) { return false;}
     }
     /// <summary>
     /// Reads the whole file in one call and encodes it; a 3-byte file yields 4 Base64 characters.
     /// An empty string is returned both for an empty file and when the file cannot be opened.
     /// </summary>
     public String ReadFile(String fileName)
     {
         if (OpenForRead(fileName))
         {
             byte[] Sendbuffer = new byte[fs.Length];
             fs.Read(Sendbuffer, 0, (int)fs.Length);
             string EncodedBinary = Convert.ToBase64String(Sendbuffer, 0,(int) fs.Length);
             fs.Close();
             return EncodedBinary;   /* our return value */
         }
         return "";
     }
     public bool OpenForWrite(String fileName) 
     {
      try{
          fs = File.Open(fileName, FileMode.Create, FileAccess.Write);
      }
    catch (Exception) { return false;}
      return true;
     }
     /// <summary>
     /// Decoding happens before the file is opened, so bad Base64 throws FormatException and leaves
     /// the file untouched; a null input returns false without creating a file. FileMode.Create
     /// truncates an existing file.
     /// </summary>
     public bool WriteFile(String fileName, String EncodedBinary)
     {
      bool result = false;
      byte[] DecodedBinary = EncodedBinary == null ? null : Convert.FromBase64String(EncodedBinary);
      if(EncodedBinary != null && OpenForWrite(fileName))
      {
       fs.Write(DecodedBinary, 0, DecodedBinary.Length);
       result = true; 
      }
      // Closes whichever stream fs last held, including one left from an earlier open on this
      // instance.
      if (fs != null) fs.Close();
      return result;
     }

    }
     
  }
