using System.Xml;
using System.IO;

namespace Navigator
{
  public class Navigate
    {
        /// <summary>
        /// There is one document per instance, and every call to go adds to it, so walking two
        /// trees with one instance lists both.
        /// </summary>
        XmlDocument doc = new XmlDocument();
        public Navigate()
        {
            doc.LoadXml("<Data></Data>");
            
        }

        /// <summary>
        /// This method is recursive. Each visit also sets the process current directory, so that is
        /// left at the last folder walked.
        /// </summary>
        public void go(string path)
        {
            XmlNode datanode = doc.GetElementsByTagName("Data")[0];
        
            XmlElement dirnd = doc.CreateElement("Directory");
            XmlElement namend = doc.CreateElement("Name");
            namend.InnerText = path;
            dirnd.AppendChild(namend);

            // path is the complete path of the directory
            Directory.SetCurrentDirectory(path);
            // get all the files in the directory
            string[] files = Directory.GetFiles(path, "*.*");

            // for each file the file name is added to the xml doc and the filename is set
            foreach (string file in files)
            {
            XmlElement filend = doc.CreateElement("Files");
            string name = Path.GetFileName(file);
            filend.InnerText = name;
            dirnd.AppendChild(filend);
            }
            
            // the complete path of the subdirectories
            string[] Dirs = Directory.GetDirectories(path);
            // recursion to repeat the process on each subdirectoy
            foreach (string deeper in Dirs)
            {
                go(deeper);
            } 
            
            // Appended only after recursion and always to the root, so the listing is flat and
            // each subfolder appears before its parent.
            datanode.AppendChild(dirnd);
        }// method functionality complete



        //functionality returns the file structure string
        public string extractxml() 
        {
            //XmlDocument written in a string
            return doc.OuterXml;
        }



    }
}
