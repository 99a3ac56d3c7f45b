/*
 * Pins two formats: the XML that Navigate builds for a folder tree, and the messages that
 * Process_Messenger's encoders build. HandleMessage relies on both shapes.
 */
using System.IO;
using System.Xml;
using Navigator;
using Process;
using Xunit;

namespace Tests
{
    public class NavigatorTests
    {
        [Fact]
        public void GoListsEachFolderWithItsFilesSubfoldersFirst()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string sub = Path.Combine(root, "sub");
            Directory.CreateDirectory(sub);
            File.WriteAllText(Path.Combine(root, "a.txt"), "a");
            File.WriteAllText(Path.Combine(sub, "b.txt"), "b");
            string cwd = Directory.GetCurrentDirectory();
            Navigate nav = new Navigate();
            // go changes the current directory, so it is restored even if go throws.
            try { nav.go(root); }
            finally { Directory.SetCurrentDirectory(cwd); }

            // Subfolders come before their parent; Name is a full path and Files holds a bare file
            // name.
            Assert.Equal("<Data><Directory><Name>" + sub + "</Name><Files>b.txt</Files></Directory>"
                + "<Directory><Name>" + root + "</Name><Files>a.txt</Files></Directory></Data>", nav.extractxml());
        }

        [Fact]
        public void EncodersPutTheKindAndAddressInAttributesAndEscapeText()
        {
            Process_Messenger pm = new Process_Messenger();
            // The chat encoder adds only ip and port attributes and escapes & in the body.
            Assert.Equal("<msg ip=\"h\" port=\"1\">a&amp;b</msg>", pm.Xmlencoder("a&b", "h", "1"));
            Assert.Equal("<msg filename=\"f.txt\" ip=\"h\" port=\"1\">QQ==</msg>", pm.FileXmlencoder("QQ==", "h", "1", "f.txt"));
            // The kind attribute holds the path, and the body holds the requester's address as
            // "me:2".
            Assert.Equal("<msg ip=\"h\" port=\"1\" RemotePath=\"/d\">me:2</msg>", pm.RemotePathEncoder("/d", "h", "1", "me", "2"));
            Assert.Equal("<msg ip=\"h\" port=\"1\" RemotefileRequest=\"/d\\f\">me:2</msg>", pm.RemotefileRequestEncoder("/d\\f", "h", "1", "me", "2"));
            string back = pm.RemoteListBack("<Data></Data>", "h", "1", "me", "2");
            // The listing's markup is escaped inside the attribute, and parsing gives it back
            // unchanged, which lets HandleMessage load it with LoadXml.
            Assert.Equal("<msg ip=\"h\" port=\"1\" RemoteListBack=\"&lt;Data&gt;&lt;/Data&gt;\">me:2</msg>", back);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(back);
            Assert.Equal("<Data></Data>", doc.DocumentElement.GetAttribute("RemoteListBack"));
        }
    }
}
