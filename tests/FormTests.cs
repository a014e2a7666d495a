using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenbeRel.Tests
{
    /// <summary>
    /// Drives Frm_bootloader through its own controls, with the device stand-in or a far end the
    /// test holds on a socat cable. Mono reads MONO_REGISTRY_PATH once a process, so the run gets
    /// a fresh registry folder and each test empties the keys the form uses before making it.
    /// </summary>
    public class FormTests : IDisposable
    {
        /// <summary>
        /// The form keeps its port index, file name and protocol characters here, and tests seed
        /// values before ShowForm to change what it uses.
        /// </summary>
        const string SETTINGS = "HKEY_LOCAL_MACHINE\\Software\\SysaRen\\Bootloader";
        const string SERIALCOMM = "HKEY_LOCAL_MACHINE\\hardware\\devicemap\\serialcomm";
        /// <summary>
        /// 16 data bytes at address 0000: 0x10 + (0 + 1 + … + 15) = 0x88, and 0x88 + 0x78 = 0x100,
        /// so the checksum test passes.
        /// </summary>
        const string R1 = ":10000000000102030405060708090A0B0C0D0E0F78";
        /// <summary>
        /// 4 data bytes at 0020: 0x04 + 0x20 + 0xAA + 0x55 + 0x01 + 0x02 = 0x126, and 0x126 + 0xDA
        /// = 0x200, which is 0 mod 256.
        /// </summary>
        const string R2 = ":04002000AA550102DA";
        /// <summary>
        /// An error box's caption followed by the ": " that the dialogs list puts between caption
        /// and text.
        /// </summary>
        const string ERROR = "Software Uploader Tool Error!: ";

        /// <summary>
        /// Folder for this test's hex files and cable link names; Dispose deletes it with its
        /// contents.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly List<Process> processes = new List<Process>();
        /// <summary>
        /// Far ends opened by Peer; closing them makes the reading thread's next read throw and
        /// end.
        /// </summary>
        readonly List<SerialPort> peers = new List<SerialPort>();
        /// <summary>"caption: text" of each message box the form showed, in order.</summary>
        readonly List<string> dialogs = new List<string>();
        Frm_bootloader form;
        /// <summary>
        /// Ticks come through the UI message loop, so they still fire while a click waits in a
        /// modal dialog.
        /// </summary>
        System.Windows.Forms.Timer timer;
        /// <summary>
        /// Path the timer types into any file dialog the form opens.
        /// </summary>
        string chosenFile;
        /// <summary>
        /// Extra step a test runs on each tick; it may set itself to null to run once.
        /// </summary>
        Action onTick;

        static FormTests()
        {
            // This has to happen before the first Registry call in the process, and the fresh
            // folder keeps settings saved by an earlier run out.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N")));
            // A bare Xvfb refuses connections for a moment after its last client leaves (as the
            // program that the start test runs does), so the run holds one connection throughout.
            new Control().Dispose();
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test.
        /// </summary>
        public FormTests()
        {
            Directory.CreateDirectory(dir);
            // Removing both trees drops ports an earlier test registered and settings it saved, so
            // the form starts from its defaults; false keeps a missing tree from throwing.
            Registry.LocalMachine.DeleteSubKeyTree("hardware", false);
            Registry.LocalMachine.DeleteSubKeyTree("Software\\SysaRen", false);
        }

        public void Dispose()
        {
            // The timer goes first so no tick reaches a closed form.
            timer?.Dispose();
            // Closing the form also saves its settings, as the settings test shows.
            form?.Close();
            peers.ForEach(p => p.Close());
            foreach (Process p in Enumerable.Reverse(processes))
            {
                if (p.StartInfo.RedirectStandardInput)
                {
                    p.StandardInput.Close();
                    p.WaitForExit(10000);
                }
                if (!p.HasExited)
                {
                    p.Kill();
                }
            }
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Makes and shows the form with a timer that closes each message box, chooses
        /// chosenFile in a file dialog, and presses Cancel on an upload still running after 30 s.
        /// </summary>
        void ShowForm()
        {
            // A second ShowForm in one test replaces the timer, so the old one stops firing at the
            // closed form.
            timer?.Dispose();
            form = new Frm_bootloader();
            DateTime deadline = DateTime.Now.AddSeconds(30);
            timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                onTick?.Invoke();
                // Past the deadline Cancel is pressed on every tick, so a stalled upload cannot
                // hang the test.
                if (DateTime.Now > deadline)
                {
                    Find<Button>("btn_cancel").PerformClick();
                }
                // Every other open form is a dialog over the uploader; ToArray snapshots the list
                // because closing a form changes OpenForms.
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form).ToArray())
                {
                    // A message box form has a private msgbox_text field; an open form without one
                    // is handled as the file dialog.
                    FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text == null)
                    {
                        // The file dialog's editable name box is the plain ComboBox in DropDown
                        // style; typing the path there and pressing Open picks it.
                        open.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = chosenFile;
                        open.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                        continue;
                    }
                    // Recorded before closing, so tests read the messages in the order shown.
                    dialogs.Add(open.Text + ": " + text.GetValue(open));
                    open.Close();
                }
            };
            timer.Start();
            form.Show();
        }

        T Find<T>(string name) where T : Control
        {
            // Searches all nested controls by Name and takes the first match; with none, the [0]
            // throws.
            return (T)form.Controls.Find(name, true)[0];
        }

        void Click(string button)
        {
            Find<Button>(button).PerformClick();
        }

        static void Until(Func<bool> done)
        {
            // Polls up to 100 times at 100 ms, about 10 s, and returns either way; the assertions
            // after it report a timeout.
            for (int i = 0; i < 100 && !done(); i++)
            {
                Thread.Sleep(100);
            }
        }

        string Hex(params string[] records)
        {
            string path = Path.Combine(dir, "firmware.hex");
            // The form takes only a file whose first line is this header, as the browse test
            // checks; WriteAllLines ends the last record with a newline too.
            File.WriteAllLines(path, new[] { "Combined Uploader Hexfile FW" }.Concat(records));
            return path;
        }

        Process Start(string file, string arguments, bool redirect)
        {
            Process p = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardInput = redirect, RedirectStandardOutput = redirect });
            processes.Add(p);
            return p;
        }

        /// <summary>A socat cable: the form's end, then the far end.</summary>
        string[] Cable()
        {
            string[] ends = { Path.Combine(dir, "ttyVCP0"), Path.Combine(dir, "device") };
            // socat joins two raw pseudo-terminals without echo and links them at these paths; the
            // form opens the first, the far end the second.
            Start("socat", "pty,raw,echo=0,link=" + ends[0] + " pty,raw,echo=0,link=" + ends[1], false);
            // The links appear only once socat is running, so the far end must not open them
            // before.
            Until(() => ends.All(File.Exists));
            return ends;
        }

        /// <summary>Starts the device stand-in on a cable; returns the lines it prints.</summary>
        List<string> Device()
        {
            string[] ends = Cable();
            List<string> output = new List<string>();
            Process p = Start("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Bootloader.exe") + "\" " + ends[0] + " " + ends[1], true);
            // Lines arrive on another thread, hence the lock that tests also take.
            p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            p.BeginOutputReadLine();
            Until(() => { lock (output) return output.Count > 0; });
            return output;
        }

        /// <summary>
        /// Holds a registered cable's far end: each burst the form sends (what arrives before a
        /// short quiet) is recorded and answered with reply(burst) where that is not null.
        /// </summary>
        List<string> Peer(Func<string, string> reply)
        {
            string[] ends = Cable();
            Registry.SetValue(SERIALCOMM, "\\Device\\VCP0", ends[0]);
            SerialPort port = new SerialPort(ends[1]);
            port.Open();
            peers.Add(port);
            List<string> bursts = new List<string>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        string burst = "";
                        // Gathers until a 150 ms poll finds nothing more, so a record sent with no
                        // line ending arrives as one burst; the empty check waits for the first
                        // byte.
                        while (burst == "" || port.BytesToRead > 0)
                        {
                            Thread.Sleep(150);
                            burst += port.ReadExisting();
                        }
                        lock (bursts) bursts.Add(burst);
                        // The reply is computed on this thread, so a handler that blocks holds up
                        // the reading.
                        string answer = reply(burst);
                        if (answer != null)
                        {
                            port.Write(answer);
                        }
                    }
                }
                catch (Exception)
                {
                    // The test closed the port.
                }
            }) { IsBackground = true }.Start();
            return bursts;
        }

        /// <summary>A far end that answers the handshake as the bootloader does and each record with onRecord.</summary>
        List<string> Bootloader(Func<string, string> onRecord)
        {
            // '$\n' gets '^', '@&$\n' gets '?', a burst starting with ':' goes to onRecord, and
            // anything else gets no answer.
            return Peer(b => b == "$\n" ? "^" : b == "@&$\n" ? "?" : b.StartsWith(":") ? onRecord(b) : null);
        }

        /// <summary>The X server's window tree, with each window's title in quotes.</summary>
        static string Windows()
        {
            Process p = Process.Start(new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true });
            string tree = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return tree;
        }

        [Fact]
        public void Start_PutsTheVersionInTheTitle()
        {
            // The title comes from the entry assembly, so the program itself is started.
            Start("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FenbeRel.exe") + "\"", false);
            // The title puts the entry assembly's version after "Ver: ", and xwininfo prints
            // titles in quotes.
            string title = "\"SysaRen --- Software Uploader    Ver: " + typeof(Frm_bootloader).Assembly.GetName().Version + "\"";
            Until(() => Windows().Contains(title));
            Assert.Contains(title, Windows());
        }

        [Fact]
        public void Browse_TakesOnlyAFileWithTheHeader()
        {
            string other = Path.Combine(dir, "other.hex");
            // No header line, so the form must reject this file.
            File.WriteAllLines(other, new[] { R1 });
            string good = Hex(R1);
            ShowForm();
            chosenFile = good;
            Click("btn_BrowseApp");
            Assert.Equal(good, Find<TextBox>("txt_FileName").Text);
            chosenFile = other;
            Click("btn_BrowseApp");
            // A rejected file leaves the earlier choice in place.
            Assert.Equal(good, Find<TextBox>("txt_FileName").Text);
            Assert.Equal(ERROR + "File not a software file for SysaRen Uploader ", dialogs.Last());
        }

        [Fact]
        public void Settings_DefaultsAreWritten_SavedOnesShown_AndClosingSaves()
        {
            ShowForm();
            // Pairs of value name and default, hence the step of 2 below.
            string[] defaults = { "COMPortIndex", "0", "FileName", "hexfile.hex", "BLJumpChar", "$", "BLActiveChar", "^",
                "EEPROMWriteChar", "*", "FileDoneNoErrs", "@", "FileDoneWithErrs", "#", "StartDLSeq", "@&$", "BLReady", "?",
                "LineCompleteChar", "~", "PageErrorChar", "%", "ChecksumErrorChar", "-" };
            for (int i = 0; i < defaults.Length; i += 2)
            {
                Assert.Equal(defaults[i + 1], Registry.GetValue(SETTINGS, defaults[i], null));
            }
            form.Close();

            Registry.SetValue(SERIALCOMM, "\\Device\\VCP0", "COM3");
            Registry.SetValue(SERIALCOMM, "\\Device\\VCP1", "COM4");
            // Index 1 selects the second registered port, COM4.
            Registry.SetValue(SETTINGS, "COMPortIndex", "1");
            Registry.SetValue(SETTINGS, "FileName", "saved.hex");
            ShowForm();
            ComboBox ports = Find<ComboBox>("Combo_ComPorts");
            Assert.Equal("COM4", ports.SelectedItem);
            Assert.Equal("saved.hex", Find<TextBox>("txt_FileName").Text);
            ports.SelectedIndex = 0;
            Find<TextBox>("txt_FileName").Text = "other.hex";
            // Closing writes the current selection and text back to SETTINGS.
            form.Close();
            Assert.Equal("0", Registry.GetValue(SETTINGS, "COMPortIndex", null));
            Assert.Equal("other.hex", Registry.GetValue(SETTINGS, "FileName", null));
        }

        [Fact]
        public void Ports_SaysNoneIsFound_ThenRefreshListsTheStandIn()
        {
            ShowForm();
            // With nothing under serialcomm, showing the form raises this error.
            Assert.Equal(new[] { ERROR + "No available Software Uploader is found!" }, dialogs);
            Device();
            Click("btn_RefreshCOMPorts");
            ComboBox ports = Find<ComboBox>("Combo_ComPorts");
            // The combo shows the registered form end, the socat link path.
            Assert.Equal(new object[] { Path.Combine(dir, "ttyVCP0") }, ports.Items.Cast<object>());
            Assert.Equal(0, ports.SelectedIndex);
        }

        [Fact]
        public void Upload_SendsEveryRecordToTheStandIn()
        {
            // firmware.hex ends with a blank line, as an editor may leave it.
            List<string> device = Device();
            Registry.SetValue(SETTINGS, "FileName", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "firmware.hex"));
            ShowForm();
            Click("btn_Download");
            Assert.Equal("COMPLETE: File download completed.", dialogs.Single());
            Until(() => { lock (device) return device.Count == 6; });
            Assert.Equal(new[] { "Record 1: address 0000, 16 data bytes", "Record 2: address 0010, 16 data bytes",
                "Record 3: address 0020, 4 data bytes", "Record 4: address 0000, 0 data bytes",
                "Upload completed: 4 records, 36 data bytes." }, device.Skip(1));
        }

        [Fact]
        public void Cancel_EndsAnUploadWaitingAfterTheJumpCommandSetInTheRegistry()
        {
            // This far end never answers, so the upload waits after its first command.
            List<string> far = Peer(b => null);
            Registry.SetValue(SETTINGS, "BLJumpChar", "!");
            Registry.SetValue(SETTINGS, "FileName", Hex(R1));
            ShowForm();
            onTick = () =>
            {
                // Presses Cancel once, only after the first burst has arrived.
                lock (far) if (far.Count == 0) return;
                onTick = null;
                Click("btn_cancel");
            };
            Click("btn_Download");
            Assert.Equal("CANCELLED: File download cancelled.", dialogs.Single());
            Until(() => { lock (far) return far.Count == 2; });
            // '!\n' is the jump command built from the changed character; '###' is three times the
            // FileDoneWithErrs default '#'.
            Assert.Equal(new[] { "!\n", "###" }, far);
        }

        [Fact]
        public void Upload_ReportsAMissingFile_AndNoPort()
        {
            Registry.SetValue(SETTINGS, "FileName", Path.Combine(dir, "missing.hex"));
            ShowForm();
            // The first click finds no file; the second has one but no registered port.
            Click("btn_Download");
            Find<TextBox>("txt_FileName").Text = Hex(R1);
            Click("btn_Download");
            Assert.Equal(new[] { ERROR + "No available Software Uploader is found!", ERROR + "File Not Found.", ERROR + "Error open com port." }, dialogs);
        }

        [Fact]
        public void Unplugging_EndsTheUpload_AndTheNextOneStartsOver()
        {
            // Ending socat unplugs the cable, so the form's next use of the port fails.
            List<string> far = Bootloader(r => { Process.Start("kill", processes[0].Id.ToString()).WaitForExit(); return null; });
            Registry.SetValue(SETTINGS, "FileName", Hex(R1, R2));
            ShowForm();
            Click("btn_Download");
            Assert.Equal(ERROR + "Error open com port.", dialogs.Single());
            // Cable waits for its links to exist, so the old ones must be gone before it reuses
            // the paths.
            Until(() => !File.Exists(Path.Combine(dir, "device")));
            far = Bootloader(r => "~");
            Click("btn_Download");
            Assert.Equal("COMPLETE: File download completed.", dialogs.Last());
            // Five bursts: the two handshake commands, both records, and the '@@@' end mark.
            Until(() => { lock (far) return far.Count == 5; });
            Assert.Equal(new[] { "$\n", "@&$\n", R1, R2, "@@@" }, far);
        }

        [Fact]
        public void Timeout_ResendsTheSameLine()
        {
            int sends = 0;
            // The first record is left unanswered, so the form times out and sends R1 again.
            List<string> far = Bootloader(r => ++sends == 1 ? null : "~");
            Registry.SetValue(SETTINGS, "FileName", Hex(R1, R2));
            ShowForm();
            Click("btn_Download");
            Assert.Equal("COMPLETE: File download completed.", dialogs.Single());
            Until(() => { lock (far) return far.Count == 6; });
            Assert.Equal(new[] { "$\n", "@&$\n", R1, R1, R2, "@@@" }, far);
        }

        [Fact]
        public void RejectedRecord_IsSentFiveTimes_AndTheErrorNamesItsLine()
        {
            string bad = R2.Substring(0, R2.Length - 2) + "00";
            List<string> device = Device();
            Registry.SetValue(SETTINGS, "FileName", Hex(R1, R1, bad));
            ShowForm();
            Click("btn_Download");
            // The bad record is the third, after R1 twice.
            Assert.Equal(ERROR + "File download error, at around line 3.", dialogs.Single());
            // Nine lines: the first line, two accepted records, five bad checksums and the
            // summary.
            Until(() => { lock (device) return device.Count == 9; });
            Assert.Equal(5, device.Count(l => l == "Bad checksum: " + bad));
            Assert.Equal("Upload aborted: 2 records, 32 data bytes.", device.Last());
        }

        [Fact]
        public void ChecksumError_OnTheLastLine_ResendsIt_AndCompletes()
        {
            int sends = 0;
            // Only R2's first send is refused with '-'; every other send gets '~'.
            List<string> far = Bootloader(r => r == R2 && ++sends == 1 ? "-" : "~");
            Registry.SetValue(SETTINGS, "FileName", Hex(R1, R2));
            ShowForm();
            Click("btn_Download");
            Assert.Equal("COMPLETE: File download completed.", dialogs.Single());
            // The line count label reads 0 once the upload completes.
            Assert.Equal("0", Find<Label>("lbl_LineCount").Text);
            Until(() => { lock (far) return far.Count == 6; });
            Assert.Equal(new[] { "$\n", "@&$\n", R1, R2, R2, "@@@" }, far);
        }
    }
}
