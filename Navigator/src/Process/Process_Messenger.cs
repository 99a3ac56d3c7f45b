using System.Diagnostics;
using System.Xml;

namespace Process
{
  /// <summary>
  /// This class has methods to encode messages into the required xml format before sending them across any platform.
  /// </summary>

    public class Process_Messenger
    {
        /// <summary>
        /// The class holds no state, and each encoder builds a fresh document, so one instance
        /// serves any number of calls.
        /// </summary>
        public Process_Messenger() { }

        

        /// <summary>
        /// WE are encoding data into xml format by taking a string and returning a xmlformat string which gets ready for transferion
        /// </summary>
        /// <param name="message"> simple string message</param>
        /// <param name="IP">Target IP</param>
        /// <param name="port">Target Port</param>
        /// <returns>xmlformattedstring</returns>
       public string Xmlencoder(string message, string IP, string port)
        {
            //An xml dcoument has been created
            XmlDocument doc = new XmlDocument();
            // Attaches a new element, here in this case MSG tag
            XmlElement ele = doc.CreateElement("msg");
            //IP details are set as attrbutes
            ele.SetAttribute("ip", IP);
            //port details set as attributes
            ele.SetAttribute("port", port);
            //The simple string comes in the body of the xml tags
            ele.InnerText = message;
            //We add up the complete xml document
            doc.AppendChild(ele);
            //Complete xml document is passed back in the string.
            // The output is the bare msg element with no XML declaration. Body text is escaped, so
            // "a&b" is sent as "a&amp;b".
            return doc.OuterXml;
        }




        /// <summary>
        /// AN Xml encoder designed to randle filenames and IP details as well
        /// </summary>
        /// <param name="message">Actual message or other details</param>
        /// <param name="IP"> Target ip</param>
        /// <param name="port">Target port</param>
        /// <param name="file">targetfilename</param>
        /// <returns>xmlformattedstring</returns>
        public string FileXmlencoder(string message, string IP, string port, string file)
        {
            //Similar method has been repeated to create an xml doc
            XmlDocument doc = new XmlDocument();
            //New xml tags are created
            XmlElement ele = doc.CreateElement("msg");
            //here the file name has been set as attribute
            ele.SetAttribute("filename",file);
            //IP details are set as attrbutes
            ele.SetAttribute("ip", IP);
            //Port details have been set as attributes
            ele.SetAttribute("port", port);
            //The actual message comes as in xml tags
            ele.InnerText = message;
            // The element becomes the document root. A document holds one root, so each call needs
            // its own document.
            doc.AppendChild(ele);
            //The complete document is returned as a string containing the message and all the atrributes defined for the file, IP and port
            // Attributes are written in the order they were set: filename, then ip, then port.
            return doc.OuterXml;
        }

        //This function is similar to the above but works for the requirment of handling reomte path request
        //The major difference that should be noted is the attribute name And source IPA and a variable of the source IP
        //has been taken


        public string RemotePathEncoder(string RemotePath, string IP, string port, string IP_Source, string SourcePort)
        {   
            string IP_portsource = IP_Source + ":" + SourcePort;

            XmlDocument doc = new XmlDocument();
            XmlElement ele = doc.CreateElement("msg");
            ele.SetAttribute("ip", IP);
            ele.SetAttribute("port", port);
            // All three remote encoders use root msg with the sender in the body, so only this
            // attribute name tells them apart.
            ele.SetAttribute("RemotePath",RemotePath);
            ele.InnerText = IP_portsource;
            doc.AppendChild(ele);
            return doc.OuterXml;
        }


        //This function is similar to the above but works for the requirment of requesting file 
        //The major difference that should be noted is the attribute name And source IPA and a variable of the source IP
        //has been taken
        public string RemotefileRequestEncoder(string RemotefileAddress, string IP, string port, string IP_Source, string SourcePort)
        {
            string IP_portsource = IP_Source + ":" + SourcePort;

            XmlDocument doc = new XmlDocument();
            XmlElement ele = doc.CreateElement("msg");
            ele.SetAttribute("ip", IP);
            ele.SetAttribute("port", port);
            ele.SetAttribute("RemotefileRequest", RemotefileAddress);
            ele.InnerText = IP_portsource;
            doc.AppendChild(ele);

            return doc.OuterXml;
        }

        //This function is similar to the above but works for the requirment of RemoteListback
        //The major difference that should be noted is the attribute name And source IPA and a variable of the source IP
        //has been taken
        public string RemoteListBack(string List, string IP, string port, string IP_Source, string SourcePort)
        {
            string IP_portsource = IP_Source + ":" + SourcePort;

            XmlDocument doc = new XmlDocument();
            XmlElement ele = doc.CreateElement("msg");
            ele.SetAttribute("ip", IP);
            ele.SetAttribute("port", port);
            // The listing travels in an attribute, so its markup is escaped rather than nested;
            // for example, < is written as &lt;.
            ele.SetAttribute("RemoteListBack", List);
            ele.InnerText =  IP_portsource;
            doc.AppendChild(ele);

            return doc.OuterXml;
        }



    }
}
