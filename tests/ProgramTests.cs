/*
 * Runs the project's console programs under mono as child processes and checks what they print.
 * Run feeds them standard input, collects output on another thread, and kills them once the test's
 * condition holds or 30 s pass. The file test also compares the written file with cmp.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    public class ProgramTests
    {
        // Runs a program of the project under mono in dir, feeds it input and ends it once done
        // holds for its output (or after 30 s); returns what it printed.
        static string Run(string exe, string input, string dir, Func<string, bool> done)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe);
            // The path is quoted so that a folder with spaces stays one argument.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + path + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.WorkingDirectory = dir;
            // The child runs without the variable, so it uses the file names it is given exactly
            // as written.
            psi.EnvironmentVariables.Remove("MONO_IOMAP");
            StringBuilder output = new StringBuilder();
            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
            {
                // Output arrives on another thread, hence the lock; the final null line at end of
                // stream adds an empty line.
                p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                p.BeginOutputReadLine();
                p.StandardInput.Write(input);
                p.StandardInput.Flush();
                Stopwatch sw = Stopwatch.StartNew();
                while (!p.HasExited && sw.Elapsed.TotalSeconds < 30)
                {
                    // done sees a snapshot taken under the lock, so it never reads a half-appended
                    // line.
                    lock (output) if (done(output.ToString())) break;
                    Thread.Sleep(100);
                }
                // Killed once done holds or time runs out; WaitForExit then waits until it has
                // really ended.
                if (!p.HasExited) p.Kill();
                p.WaitForExit();
            }
            return output.ToString();
        }

        // The tests run with MONO_IOMAP=all, which reads C:\demo\test.txt as C:/demo/test.txt, so cmp
        // compares the file under the name that the program wrote.
        static bool SameBytes(string dir, string a, string b)
        {
            ProcessStartInfo psi = new ProcessStartInfo("cmp", "-s '" + a + "' '" + b + "'");
            psi.UseShellExecute = false;
            psi.WorkingDirectory = dir;
            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
            {
                // cmp -s prints nothing and exits with 0 only when the two files are identical.
                p.WaitForExit();
                return p.ExitCode == 0;
            }
        }

        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void XmlEncodingDemoPrintsTheEncodedMessage()
        {
            // done is always false, so this runs until the program exits by itself or 30 s pass.
            string output = Run("Process.exe", "", NewFolder(), s => false);
            Assert.Equal("<msg ip=\"localhost\" port=\"2025\">hi sam</msg>", output.Trim());
        }

        [Fact]
        public void ExecuteCommLibDeliversAMessageToItself()
        {
            // The same port twice makes the program send to itself; the run ends once a closing
            // tag is printed.
            string output = Run("ExecuteCommLib.exe", "9011\n9011\nmessage\nhello there\n", NewFolder(), s => s.Contains("</msg>"));
            Assert.Contains("<msg Message=\"messagee\">hello there</msg>", output);
        }

        [Fact]
        public void ExecuteCommLibDeliversAFileToItself()
        {
            string dir = NewFolder();
            byte[] data = new byte[3000];
            new Random(1).NextBytes(data);
            File.WriteAllBytes(Path.Combine(dir, "in.bin"), data);
            bool same = false;
            string output = Run("ExecuteCommLib.exe", "9012\n9012\nfile\nin.bin\n", dir,
                s => s.Contains("</msg>") && (same = SameBytes(dir, "in.bin", "C:\\demo\\test.txt")));
            // The printed body is the Base64 of the file's bytes.
            Assert.Contains("<msg filename=\"in.bin\">" + Convert.ToBase64String(data) + "</msg>", output);
            Assert.True(same);
        }
    }
}
