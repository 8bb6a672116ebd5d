/*
 * Drives the configuration tool's MainForm through its named controls, checks the WebService
 * streaming client and StringWriterWithEncoding, and launches the wizard as a separate Mono
 * process to see that it starts the config tool. Each form test first builds a Fixture, so the INI
 * settings point at a fresh SolritraServer on a loopback port, and then opens and shows the form.
 * The helpers open, find and click chain together: click presses a button found by name and
 * returns the text of the label named status, which every form assertion checks. Reads of the
 * server's collections happen under lock (server), the same lock Fixture.waitFor takes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using solritra.legacy.troller.common.configuration;
using solritra.legacy.troller.common.rest;
using solritra.legacy.troller.config;
using Xunit;

namespace solritra.legacy.troller.tests
{
    /// <summary>
    /// The config tool's window (under Xvfb), its helpers, and the launcher.
    /// </summary>
    public class ConfigToolTests
    {
        /// <summary>
        /// Shows the form before any test touches it, because Button.PerformClick raises Click only
        /// when the button can be selected; callers dispose the form through using, which closes
        /// the window.
        /// </summary>
        private static MainForm open()
        {
            MainForm form = new MainForm();
            form.Show();
            return form;
        }

        /// <summary>
        /// Searches the whole control tree, since the true argument includes children, and casts
        /// the first match; a missing name throws IndexOutOfRangeException and a wrong control type
        /// throws InvalidCastException, so either fails the test right here.
        /// </summary>
        private static T find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// PerformClick runs the Click handler on this thread before returning, so the status label
        /// already holds the handler's outcome when it is read.
        /// </summary>
        private static string click(Form form, string button)
        {
            find<Button>(form, button).PerformClick();
            return find<Label>(form, "status").Text;
        }

        [Fact]
        public void PublishSavesPickedRowsAndDeletesUnpickedOnes()
        {
            using (Fixture f = new Fixture())
            using (MainForm form = open())
            {
                DataGridView grid = find<DataGridView>(form, "profiles");
                // The first cell is the pick checkbox, and the second is the externalId the server
                // and the profiles file end up holding.
                grid.Rows.Add(true, "R1", "Room 1");
                grid.Rows.Add(true, "R2", "Room 2");
                Assert.Equal("Published 2 resource profile(s), deleted 0.", click(form, "Publish"));
                // Publish also writes the local profiles file; pairing externalId with id in the
                // server's order shows that the file carries the ids the server holds.
                resourceProfiles written = Fixture.readProfiles();
                lock (f.server)
                {
                    Assert.Equal(f.server.profiles.Select(p => p.Value.externalId + p.Value.id), written.Select(p => p.externalId + p.id));
                    Assert.Equal(2, written.Count);
                }

                // Unticking the second row makes the next Publish send R1 again and delete R2 on
                // the server and from the file.
                grid.Rows[1].Cells[0].Value = false;
                Assert.Equal("Published 1 resource profile(s), deleted 1.", click(form, "Publish"));
                lock (f.server)
                {
                    Assert.Equal(new[] { "R1" }, f.server.profiles.Select(p => p.Value.externalId));
                }
                Assert.Equal(new[] { "R1" }, Fixture.readProfiles().Select(p => p.externalId));
            }
        }

        [Fact]
        public void HeaderCheckBoxPicksAllRows()
        {
            using (new Fixture())
            using (MainForm form = open())
            {
                DataGridView grid = find<DataGridView>(form, "profiles");
                grid.Rows.Add(false, "R1", "Room 1");
                grid.Rows.Add(false, "R2", "Room 2");
                // What the grid does on a click of the first column's header.
                typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(grid, new object[] { new DataGridViewCellMouseEventArgs(0, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) });
                // The row index -1 in the event arguments stands for the header row; the check
                // skips the grid's new-row placeholder, which has no value in its cell.
                Assert.All(grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow), r => Assert.Equal(true, r.Cells[0].Value));
            }
        }

        [Fact]
        public void SaveStoresSettingsTheTrollerReads()
        {
            using (Fixture f = new Fixture())
            using (MainForm form = open())
            {
                find<TextBox>(form, "troller").Text = "T2";
                find<TextBox>(form, "password").Text = "secret";
                Assert.Equal("Saved; troller T2 is recorded on the server.", click(form, "Save"));
                // Save stores the password in encrypted form, as Fixture does with
                // Encryption.Encrypt, so the typed text must not be the stored value.
                Assert.NotEqual("secret", new INIFile(INIFile.configFile).GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_PASSWORD));
                // A client built after Save must initialize and fetch server info, which shows
                // that the saved URL, user and password connect.
                SOLRITRARestClient client = new SOLRITRARestClient();
                Assert.True(client.Initialize());
                Assert.NotNull(client.getServerInfo());
                lock (f.server)
                {
                    // Saving also records the troller id from the form, T2 here, with the server.
                    Assert.Contains("T2", f.server.trollers);
                }
            }
        }

        [Fact]
        public void TestReportsAWrongPassword()
        {
            using (new Fixture())
            using (MainForm form = open())
            {
                Assert.StartsWith("Connected to SOLRITRA", click(form, "Test"));
                find<TextBox>(form, "password").Text = "wrong";
                // Only the password box changed while the INI still holds the right one, so the
                // failure shows Test uses the text in the form.
                Assert.Equal("The connection test failed.", click(form, "Test"));
                find<TextBox>(form, "password").Text = "secret";
                // The troller box was never edited, so the form shows T1, the id Fixture wrote
                // into the INI.
                Assert.Equal("Saved; troller T1 is recorded on the server.", click(form, "Save"));
            }
        }

        [Fact]
        public void RegisterRecordsThePluginByName()
        {
            using (new Fixture())
            using (MainForm form = open())
            {
                find<ComboBox>(form, "plugin").Text = "SOLRITRAStubPlugin";
                // Register finds the plugin by the combo box's text and reports its display name
                // and version.
                Assert.Equal("Registered SOLRITRA calendar file stand-in plugin 1.0", click(form, "Register"));
                Assert.Equal("SOLRITRAStubPlugin", new INIFile(INIFile.configFile).GetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "Name"));
                find<ComboBox>(form, "plugin").Text = "NoSuchPlugin";
                Assert.Equal("Unable to register the plugin NoSuchPlugin", click(form, "Register"));
            }
        }

        /// <summary>
        /// Collects every OnReceiveData event of one request and blocks until the last arrives or
        /// 20 seconds pass. Each stored chunk is a new array holding only the first
        /// CurrentByteCount characters of the buffer the event passed, so later events cannot
        /// change what was collected. The events list is filled on the event's thread and read only
        /// after the signal.
        /// </summary>
        private static List<WebService.OnReceiveDataEventArgs> receive(WebService service, string session)
        {
            List<WebService.OnReceiveDataEventArgs> events = new List<WebService.OnReceiveDataEventArgs>();
            StringBuilder body = new StringBuilder();
            ManualResetEvent finished = new ManualResetEvent(false);
            service.OnReceiveData += (sender, e) =>
            {
                events.Add(new WebService.OnReceiveDataEventArgs { CurrentChunk = new string(e.CurrentChunk, 0, e.CurrentByteCount).ToCharArray(), Done = e.Done, StatusCode = e.StatusCode, NumberOfReads = e.NumberOfReads });
                // A failed request delivers a single event with Done false, as the error case
                // below asserts, so waiting on Done alone would hang until the timeout.
                if (e.Done || e.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    finished.Set();
                }
            };
            service.createRequest(session);
            // sendRequest gets 64 here; the streaming test expects the server-info reply to come
            // back in more than two events.
            service.sendRequest(64);
            // WaitOne returns false after 20 seconds, which fails the test instead of letting it
            // hang.
            Assert.True(finished.WaitOne(20000));
            return events;
        }

        [Fact]
        public void WebServiceStreamsAResponseAndReportsErrors()
        {
            using (Fixture f = new Fixture())
            {
                List<WebService.OnReceiveDataEventArgs> events = receive(new WebService(f.url, "troller", "secret"), "api/v2/server/");
                Assert.True(events.Last().Done);
                Assert.True(events.Count > 2);
                // Joining the chunks in arrival order rebuilds the whole XML body, which must
                // deserialize into ServerInfo.
                string body = string.Concat(events.Select(e => new string(e.CurrentChunk)));
                ServerInfo info = solritra.legacy.troller.common.misc.XMLFileSerializer.XmlDeserializeFromString<ServerInfo>(body);
                Assert.Equal("stand-in 1.0", info.applicationVersion);

                // Nothing normally listens on loopback port 1, so the connection fails; WebService
                // must report that as one event with InternalServerError and Done false.
                WebService.OnReceiveDataEventArgs error = receive(new WebService("http://127.0.0.1:1", "troller", "secret"), "api/v2/server/").Single();
                Assert.Equal(System.Net.HttpStatusCode.InternalServerError, error.StatusCode);
                Assert.False(error.Done);

                // exchange captures the raw head and body of the POST that WebService sends.
                string request = Fixture.exchange(u =>
                {
                    WebService poster = new WebService(u, "troller", "secret") { Method = WebMethods.POST };
                    poster.createRequest("api/v2/trollers/T1/messages");
                    poster.sendRequest("<m>Café</m>", 64);
                }, "ok");
                // The body has 11 characters, but é takes two bytes in UTF-8, so 12 proves
                // Content-Length counts encoded bytes, not characters.
                Assert.Contains("Content-Length: 12\r\n", request);
                // exchange drops the blank line after the head, so the body directly follows the
                // last header's CRLF, decoded back from UTF-8 intact.
                Assert.EndsWith("\r\n<m>Café</m>", request);
            }
        }

        [Fact]
        public void StringWriterWithEncodingDeclaresIt()
        {
            StringWriterWithEncoding writer = new StringWriterWithEncoding(Encoding.UTF8);
            using (XmlWriter xml = XmlWriter.Create(writer))
            {
                xml.WriteElementString("a", "b");
            }
            // A plain StringWriter reports UTF-16, which XmlWriter would declare; the declared
            // utf-8 shows the writer reports the encoding it was given.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", writer.ToString());
        }

        /// <summary>
        /// Scans /proc every 200 ms for up to 15 seconds for a process whose command line names the
        /// config tool's executable, then kills it by its pid, the name of its /proc folder, and
        /// returns true. A process can exit between the listing and the read, so a failed read
        /// counts as an empty command line. Killing the match keeps the tool from outliving the
        /// test.
        /// </summary>
        private static bool configToolRuns()
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(15); DateTime.UtcNow < end; Thread.Sleep(200))
            {
                foreach (string process in Directory.GetDirectories("/proc").Where(d => File.Exists(Path.Combine(d, "cmdline"))))
                {
                    string commandLine = "";
                    try
                    {
                        commandLine = File.ReadAllText(Path.Combine(process, "cmdline"));
                    }
                    catch (Exception) { }
                    if (commandLine.Contains("solritra.legacy.troller.config.exe"))
                    {
                        Process.Start("kill", Path.GetFileName(process)).WaitForExit();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The installation folder, bin/ at the root, that holds the wizard and the config tool.
        /// </summary>
        private static readonly string installation = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin")) + "/";

        /// <summary>
        /// Runs the wizard in the folder. The config tool it starts writes to the wizard's output,
        /// so the caller keeps the returned process, and its pipes, open while it looks.
        /// </summary>
        private static Process runWizard(string folder)
        {
            // The exe always comes from the installation folder, while the working directory
            // varies, so the two runs in WizardStartsTheConfigTool differ only in where the wizard
            // starts.
            ProcessStartInfo start = new ProcessStartInfo("mono", installation + "BelteRixWizard.exe");
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            // The wizard joins Windows-style paths; Mono maps them with MONO_IOMAP.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process wizard = Process.Start(start);
            // The wizard itself must exit within 20 seconds; the config tool it started keeps
            // running, and configToolRuns looks for it afterwards.
            Assert.True(wizard.WaitForExit(20000));
            return wizard;
        }

        [Fact]
        public void WizardStartsTheConfigTool()
        {
            // Mono keeps the registry in files; this folder stands for HKLM, for this process and
            // the wizard.
            string registry = Path.Combine(Path.GetTempPath(), "legacytroller-registry");
            if (Directory.Exists(registry))
            {
                Directory.Delete(registry, true);
            }
            // EnvironmentVariables in runWizard is filled from this process's environment after
            // this call, so the wizard inherits the same registry folder as this process's
            // Registry calls.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);

            // First run: the wizard starts inside the installation folder, and the registry folder
            // is empty.
            using (runWizard(installation))
            {
                Assert.True(configToolRuns());
            }

            // Second run: the Installation Path value under HKLM lets the wizard, started from the
            // temp folder, still find and start the config tool.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CALLABEX Corp.\SOLRITRA"))
            {
                key.SetValue("Installation Path", installation);
            }
            using (runWizard(Path.GetTempPath()))
            {
                Assert.True(configToolRuns());
            }
        }
    }
}
