/*
 * Uploads a text hex file to a device over a serial port by running a character handshake with its
 * bootloader, then sending the file one line at a time and acting on one reply character per line.
 * The Download button checks the file's header line, sets BootloadFlag and calls SendHex. SendHex
 * opens the chosen port and calls TXStateMachine repeatedly, with Application.DoEvents between
 * passes, until BootloadFlag is NONE. Each pass runs one DATASEND step, from the jump and start
 * sequence through SEND_LINE and WAIT_LINE to FINISH, CANCEL or ERROR, and each of those endings
 * resets TXState to INIT. The handshake characters live in the registry under USER_ROOT:
 * InitRegistry fills in any that are missing, and the state machine reads them again on every use.
 * The cancel button, the timeout timer and the loop share TXState, BootloadFlag and
 * TimerExpiredFlag, and the button and timer events only run because DoEvents pumps messages
 * during the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using Microsoft.Win32;
using System.Reflection;

namespace FenbeRel
{
    public partial class Frm_bootloader : Form
    {
        /// <summary>
        /// Default handshake characters. InitRegistry writes each one to the registry only when
        /// that value is missing, and the state machine reads the registry with the constant as
        /// fallback, so a stored value overrides these.
        /// </summary>
        const string BOOTLOADER_ACTIVE_CHAR = "^";
        const string READY_CHAR = "?";
        const string LINE_COMPLETE_CHAR = "~";
        const string CS_ERROR_CHAR = "-";
        const string PAGE_ERROR_CHAR = "%";
        const string FILE_COMPLETE_CHAR = "@";
        const string FILE_ERROR_CHAR = "#";
        const string JUMP_TO_BL_CHAR = "$";
        const string START_DL_SEQ_STR = "@&$";
        const string EEPROM_WRITE_CHAR = "*";

        //registry handle
        const string USER_ROOT = "HKEY_LOCAL_MACHINE\\Software\\SysaRen\\Bootloader";

        /// <summary>
        /// Controls the loop in SendHex, which stops on NONE. FILE_SCAN sends the jump command only
        /// for JUMP; any other flag that isn't NONE, such as APP, goes straight to waiting for the
        /// bootloader active character.
        /// </summary>
        private enum BOOTFLAG
        {
            NONE = 0,
            JUMP = 1,
            APP = 2,
        }
        /// <summary>
        /// Steps of TXStateMachine, one step per call. The usual path is INIT, FILE_SCAN,
        /// SEND_JUMP, READY_CHAR, DOWNLOAD_SEQ, START_FILE, then SEND_LINE and WAIT_LINE in turn
        /// for each line, ending in FINISH or ERROR.
        /// </summary>
        private enum DATASEND
        {
            INIT,
            FILE_SCAN,
            SEND_JUMP,      //send jump to BL command
            READY_CHAR,
            DOWNLOAD_SEQ,
            START_FILE,
            SEND_LINE,
            WAIT_LINE,
            FINISH,
            CANCEL,
            ERROR
        }

        /// <summary>
        /// One port object kept for the form's life. SendHex sets PortName before each Open, and no
        /// other port setting is changed here, so the class defaults apply.
        /// </summary>
        SerialPort sp = new SerialPort();

        /// <summary>
        /// The line being sent, without its line ending because ReadLine drops it. SEND_LINE sends
        /// LineString.Length characters taken from tsm_chararray, so both must hold the same line.
        /// </summary>
        string LineString = "";

        const int TIMER_RELOAD_VALUE = 5000;

        /// <summary>
        /// Persists between uploads. It starts at INIT, the first enum member, and every ending
        /// state sets it back to INIT. btn_cancel_Click can also write it while the loop is
        /// running.
        /// </summary>
        private DATASEND TXState;
        /// <summary>
        /// Loop condition of SendHex. btn_Download_Click sets JUMP; the ending states, failed
        /// checks and btn_cancel_Click set NONE, which ends the loop after the current pass.
        /// </summary>
        private BOOTFLAG BootloadFlag;
        /// <summary>
        /// Holds one line of the file; its length is the 250-char limit checked in START_FILE and
        /// WAIT_LINE.
        /// </summary>
        char[] tsm_chararray = new char[250];
        /// <summary>
        /// Failed attempts for the current line. Checksum errors and timeouts each add one, a
        /// LineCompleteChar reply resets it to 0, and reaching 5 leads to ERROR. Example: after the
        /// first send, failures one to four each cause a resend and the fifth ends the upload, so a
        /// line goes out at most five times.
        /// </summary>
        private int numTries;
        /// <summary>
        /// Lines left to send. START_FILE sets it from the line count after the header, and
        /// SEND_LINE lowers it on a line's first send, not on a resend.
        /// </summary>
        private int LineCount;
        /// <summary>
        /// Number of lines after the header, blank lines included, taken by the START_FILE scan.
        /// The ERROR message and the CANCEL label both use it.
        /// </summary>
        int TotalLineCount;
        /// <summary>
        /// Reader opened by START_FILE and kept open across WAIT_LINE passes, so that each good
        /// reply can pull the next line. The ending states close it.
        /// </summary>
        StreamReader StreamAppFile;
        /// <summary>
        /// Set by tmrTimeout_Tick and cleared by WAIT_LINE, which turns it into a resend. This flag
        /// is the only path from the timer to the state machine.
        /// </summary>
        bool TimerExpiredFlag = false;

        public Frm_bootloader()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Download stays disabled until Refresh_Timer ticks and its handler calls openForm.
        /// </summary>
        private void btnRefreshCOMPorts_Click(object sender, EventArgs e)
        {
            //Start the refresh timer to disable choices during refresh...
            Refresh_Timer.Interval = 2000;
            Refresh_Timer.Start();
            btn_Download.Enabled = false;

            FindDevice();
        }
        /// <summary>
        /// Fills the port list from the registry map of serial devices, where each value name is a
        /// device and its data is the port name. The combo box sorts the entries, the first one is
        /// selected, and an empty list brings up an error box.
        /// </summary>
        private void FindDevice()
        {
            Combo_ComPorts.Items.Clear();
            // OpenSubKey returns null when the key is absent, which leaves the list empty.
            RegistryKey Rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("hardware\\devicemap\\serialcomm");
            if (Rkey != null)
            {
                string[] stringArray = Rkey.GetValueNames();
                foreach (string S in stringArray)
                {
                    // The test is on the device's value name, not on the port name that gets
                    // added.
                    if (S.Contains("VCP"))
                    {
                        Combo_ComPorts.Items.Add(Rkey.GetValue(S));
                    }
                }
                Rkey.Close();
            }
            if (Combo_ComPorts.Items.Count > 0)
            {
                Combo_ComPorts.SelectedIndex = 0;
            }
            else
            {
                MessageBox.Show("No available Software Uploader is found!", "Software Uploader Tool Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The order matters: FindDevice fills the port list before InitRegistry restores the saved
        /// index into it.
        /// </summary>
        private void Frm_bootloader_Load(object sender, EventArgs e)
        {
            //Get assembly version, place in title bar.  Quietly print to console if there is a problem.
            try
            {
                // GetEntryAssembly can return null; the exception is then caught and the title
                // keeps its designer text.
                this.Text += "    Ver: " + Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            FindDevice();

            InitRegistry();
        }
        /// <summary>
        /// Registry.GetValue returns null when the value or key is absent, so each value is written
        /// only when it is missing and an existing value is left alone. The saved port index and
        /// file name are copied back into the form. On first run the default file name goes only to
        /// the registry, and the text box stays empty.
        /// </summary>
        private void InitRegistry()
        {
            string a = (string)Registry.GetValue(USER_ROOT, "COMPortIndex", null);
            if (a == null)
            {
                Registry.SetValue(USER_ROOT, "COMPortIndex", "0");
            }
            else
            {
                try
                {
                    // A stored index that isn't a number, or that lies past the end of the newly
                    // found list, throws here. The empty catch then keeps the selection FindDevice
                    // made. A saved -1 clears the selection.
                    Combo_ComPorts.SelectedIndex = Convert.ToInt32(a);
                }
                catch 
                {
                }
            }

            a = (string)Registry.GetValue(USER_ROOT, "FileName", null);
            if (a == null)
            {
                Registry.SetValue(USER_ROOT, "FileName", "hexfile.hex");
            }
            else
            {
                txt_FileName.Text = a;
            }

            a = (string)Registry.GetValue(USER_ROOT, "BLJumpChar", null);
            if (a == null)
            {
                // Every value that the state machine reads with Convert.ToChar must be a
                // one-character string, because Convert.ToChar throws on an empty or longer
                // string. BLJumpChar and StartDLSeq are sent with WriteLine and may be longer.
                Registry.SetValue(USER_ROOT, "BLJumpChar", JUMP_TO_BL_CHAR);
            }
            a = (string)Registry.GetValue(USER_ROOT, "BLActiveChar", null);
            if (a == null)
            {
                Registry.SetValue(USER_ROOT, "BLActiveChar", BOOTLOADER_ACTIVE_CHAR);
            }
            a = (string)Registry.GetValue(USER_ROOT, "EEPROMWriteChar", null);
            if (a == null)
            {
                Registry.SetValue(USER_ROOT, "EEPROMWriteChar", EEPROM_WRITE_CHAR);
            }
            a = (string)Registry.GetValue(USER_ROOT, "FileDoneNoErrs", null);
            if (a == null)
            {
                Registry.SetValue(USER_ROOT, "FileDoneNoErrs", FILE_COMPLETE_CHAR);
            }
            a = (string)Registry.GetValue(USER_ROOT, "FileDoneWithErrs", null);
            if (a == null)
            {
                Registry.SetValue(USER_ROOT, "FileDoneWithErrs", FILE_ERROR_CHAR);
            }
            a = (string)Registry.GetValue(USER_ROOT, "StartDLSeq", null);
            if (a == null)
            {
                Registry.SetValue(USER_ROOT, "StartDLSeq", START_DL_SEQ_STR);
            }
            a = (string)Registry.GetValue(USER_ROOT, "BLReady", null);
            if (a == null)
            {
                Registry.SetValue(USER_ROOT, "BLReady", READY_CHAR);
            }
            a = (string)Registry.GetValue(USER_ROOT, "LineCompleteChar", null);
            if (a == null)
            {
                Registry.SetValue(USER_ROOT, "LineCompleteChar", LINE_COMPLETE_CHAR);
            }
            a = (string)Registry.GetValue(USER_ROOT, "PageErrorChar", null);
            if (a == null)
            {
                Registry.SetValue(USER_ROOT, "PageErrorChar", PAGE_ERROR_CHAR);
            }
            a = (string)Registry.GetValue(USER_ROOT, "ChecksumErrorChar", null);
            if (a == null)
            {
                Registry.SetValue(USER_ROOT, "ChecksumErrorChar", CS_ERROR_CHAR);
            }
        }

        private void Frm_bootloader_FormClosed(object sender, FormClosedEventArgs e)
        {
            SaveForm();
        }
        /// <summary>
        /// Saves the selected index, which is -1 when nothing is selected, and the file text, so
        /// that InitRegistry can restore them next time.
        /// </summary>
        private void SaveForm()
        {
            Registry.SetValue(USER_ROOT, "COMPortIndex", Combo_ComPorts.SelectedIndex.ToString());
            Registry.SetValue(USER_ROOT, "FileName", txt_FileName.Text);
        }

        /// <summary>
        /// Accepts a chosen file only when its first line equals the header text that
        /// btn_Download_Click checks again. Otherwise the text box keeps its previous path.
        /// </summary>
        private void btn_BrowseApp_Click(object sender, EventArgs e)
        {
            OpenFileDialog Openfiledialog = new OpenFileDialog();
            Openfiledialog.Title = "SysaRen ---- Load HexFile ";
            Openfiledialog.Filter = "hex files (*.hex)|*.hex";

            if (Openfiledialog.ShowDialog() == DialogResult.OK)
            {
                StreamReader checkfileId = new StreamReader(Openfiledialog.FileName);
                // An empty file gives null here, which fails the match.
                if ("Combined Uploader Hexfile FW".Equals(checkfileId.ReadLine()))
                {
                    txt_FileName.Text = Openfiledialog.FileName;
                }
                else
                {
                    MessageBox.Show("File not a software file for SysaRen Uploader ", "Software Uploader Tool Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                try
                {
                    checkfileId.Close();
                }
                catch
                {
                }
            }
            try
            {
                Openfiledialog.Dispose();
            }
            catch
            {
            }

        }
        /// <summary>
        /// Runs the whole upload on the UI thread. It locks the controls, opens the port and calls
        /// TXStateMachine until BootloadFlag is NONE. If the port is already open, nothing is sent.
        /// In every case the controls are unlocked and the port is closed afterwards.
        /// </summary>
        private void SendHex()
        {

            Application.DoEvents();
            if (!sp.IsOpen)
            {
                lockForm();
                try
                {
                    // With no port selected, SelectedItem is null and ToString throws, which the
                    // catch below reports as a port error.
                    sp.PortName = Combo_ComPorts.SelectedItem.ToString();
                    sp.Open();

                    while (BootloadFlag != BOOTFLAG.NONE)
                    {
                        // DoEvents lets btn_cancel_Click and tmrTimeout_Tick run between passes;
                        // without it neither could reach the loop.
                        Application.DoEvents();
                        TXStateMachine();
                    }
                }
                catch (Exception e)
                {
                    // The next upload starts over from INIT, with the file closed and no timeout pending.
                    TXState = DATASEND.INIT;
                    BootloadFlag = BOOTFLAG.NONE;
                    tmrTimeout.Stop();
                    if (StreamAppFile != null)
                    {
                        StreamAppFile.Close();
                    }
                    Console.WriteLine("Error open port, org message: " + e.Message);
                    MessageBox.Show("Error open com port.", "Software Uploader Tool Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    openForm();
                }
            }
            // Runs after every exit from the loop, including after the catch, which has already
            // unlocked the controls.
            openForm();
            sp.Close();
        }


        /// <summary>
        /// Refresh_Timer is stopped first because its tick calls openForm, which would re-enable
        /// the controls and the Download button during an upload. openForm does not restart it.
        /// </summary>
        private void lockForm()
        {
            Refresh_Timer.Stop();
            group_HexFiles.Enabled = false;
            group_COM.Enabled = false;
            btn_Download.Enabled = false;
            btn_cancel.Enabled = true;
        }

        /// <summary>
        /// Reverse of lockForm. Several ending paths call it, and repeat calls only set the same
        /// values again.
        /// </summary>
        private void openForm()
        {
            group_HexFiles.Enabled = true;
            group_COM.Enabled = true;
            btn_Download.Enabled = true;
            btn_cancel.Enabled = false;
        }

        /// <summary>
        /// A missing file shows a message; other failures to open it, such as an empty path, only
        /// go to the console. The header is checked here as well as in the browse dialog because
        /// the path may come from the registry.
        /// </summary>
        private void btn_Download_Click(object sender, EventArgs e)
        {
            try
            {
                StreamReader checkfileId = new StreamReader(txt_FileName.Text);
                // The first line must equal this text exactly and is never sent. An empty file has
                // no first line, so it is refused.
                if ("Combined Uploader Hexfile FW".Equals(checkfileId.ReadLine()))
                {
                    try
                    {
                        checkfileId.Close();
                    }
                    catch
                    {
                    }
                    // JUMP makes FILE_SCAN send the jump command before waiting for the
                    // bootloader.
                    BootloadFlag = BOOTFLAG.JUMP;
                    SendHex();
                }
                else
                {
                    MessageBox.Show("File not a software file for SysaRen Uploader ", "Software Uploader Tool Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                checkfileId.Close();
            }
            catch (FileNotFoundException error)
            {
                MessageBox.Show("File Not Found.", "Software Uploader Tool Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Console.WriteLine(error.Message);
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
            }
        }

        /// <summary>
        /// Runs during the SendHex loop through DoEvents. Setting BootloadFlag to NONE ends that
        /// loop after the current pass, and TXState is left at CANCEL.
        /// </summary>
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            TXState = DATASEND.CANCEL;
            BootloadFlag = BOOTFLAG.NONE;
            openForm();
        }

        /// <summary>
        /// Does one step per call and never waits. A reply byte is read only when BytesToRead shows
        /// one waiting, so a waiting state just returns and is called again. ch starts as '0', so
        /// with nothing received it matches none of the configured characters unless one of them is
        /// '0'.
        /// </summary>
        private void TXStateMachine()
        {
            char ch = '0';


            switch (TXState)
            {
                case DATASEND.INIT:
                    numTries = 0;
                    LineCount = 0;

                    // INIT only checks that the file exists; the file is read in START_FILE.
                    if (!File.Exists(txt_FileName.Text))
                    {
                        MessageBox.Show("Application file not found.  Please correct and try again.", "Software Uploader Tool Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        BootloadFlag = BOOTFLAG.NONE;
                        TXState = DATASEND.INIT;
                    }
                    else
                    {
                        TXState = DATASEND.FILE_SCAN;
                        lblStatus.Text = "Getting file line count.";
                        lblStatus.Update();
                    }
                    break;

                // No scanning happens here, since the line count is taken in START_FILE. This
                // state only chooses whether to send the jump command.
                case DATASEND.FILE_SCAN:
                    if (BootloadFlag == BOOTFLAG.JUMP)
                    {
                        TXState = DATASEND.SEND_JUMP;
                    }
                    else
                    {
                        TXState = DATASEND.READY_CHAR;
                    }
                    break;

                case DATASEND.SEND_JUMP:
                    group_status.Visible = true;
                    lblStatus.Text = "Sending Jump to Bootloader Command.";
                    TXState = DATASEND.READY_CHAR;
                    // WriteLine adds the port's NewLine after the jump string.
                    sp.WriteLine((string)Registry.GetValue(USER_ROOT, "BLJumpChar", JUMP_TO_BL_CHAR));
                    break;


                case DATASEND.READY_CHAR:
                    if (sp.BytesToRead > 0)
                    {
                        ch = (char)sp.ReadChar();
                    }

                    lblStatus.Text = "Looking for Bootloader Active Character.";

                    // A byte that doesn't match is dropped and the state stays the same, so
                    // polling goes on until the character arrives or the user cancels.
                    if (ch == Convert.ToChar(Registry.GetValue(USER_ROOT, "BLActiveChar", BOOTLOADER_ACTIVE_CHAR)))
                    {
                        sp.WriteLine((string)Registry.GetValue(USER_ROOT, "StartDLSeq", START_DL_SEQ_STR));
                        lblStatus.Text = "Sending Start Download Sequence.";
                        TXState = DATASEND.DOWNLOAD_SEQ;
                    }
                    break;

                case DATASEND.DOWNLOAD_SEQ:
                    lblStatus.Text = "Looking for Bootloader Ready Character";
                    if (sp.BytesToRead > 0)
                    {
                        ch = (char)sp.ReadChar();
                        // Other bytes are read and thrown away while waiting for the ready
                        // character.
                        if (ch == Convert.ToChar(Registry.GetValue(USER_ROOT, "BLReady", READY_CHAR)))
                        {
                            TXState = DATASEND.START_FILE;
                        }
                    }
                    break;

                // Reads the file twice: first to count the lines after the header, then with a new
                // reader, placed past the header, for sending. Blank lines are counted but skipped
                // when sending, so LineCount can stay above zero at the end. It never goes below
                // zero, so the progress bar value stays in range.
                case DATASEND.START_FILE:
                    //Open the file for scanning- count # of lines
                    try
                    {
                        StreamAppFile = new StreamReader(txt_FileName.Text);
                    }
                    catch
                    {
                        MessageBox.Show("Error opening application file.  Please check the file and try again.", "START_FILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        TXState = DATASEND.INIT;
                        BootloadFlag = BOOTFLAG.NONE;
                        break;
                    }
                    //Skip Header
                    StreamAppFile.ReadLine();
                    //Get lines
                    while (!StreamAppFile.EndOfStream)
                    {
                        //Discard line- too much trouble to save to a list
                        StreamAppFile.ReadLine();
                        //++line count
                        LineCount++;
                    }
                    //close the file
                    if (StreamAppFile != null)
                    {
                        StreamAppFile.Close();
                    }
                    //re-open file, prep for sending it over the UART.
                    StreamAppFile = new StreamReader(txt_FileName.Text);

                    //Set up the line counters
                    TotalLineCount = LineCount;
                    lbl_LineCount.Text = LineCount.ToString();
                    // Maximum is set before Value because Value must lie between Minimum and
                    // Maximum. With every line still to send, the bar starts at 0.
                    Bar_LinesLeft.Maximum = TotalLineCount;
                    Bar_LinesLeft.Value = Bar_LinesLeft.Maximum - LineCount;
                    lblStatus.Text = "Beginning file send.";
                    Bar_LinesLeft.Update();
                    lblStatus.Update();

                    tmrTimeout.Interval = TIMER_RELOAD_VALUE;
                    // The timeout starts before the first line is sent, so its 5 seconds cover the
                    // first reply.
                    tmrTimeout.Enabled = true;
                    tmrTimeout.Start();

                    LineString = StreamAppFile.ReadLine();  //skip over 1st line of hex file
                    LineString = StreamAppFile.ReadLine();
                    while (LineString != null && LineString.Length == 0)
                    {
                        LineString = StreamAppFile.ReadLine();  //load first meaningful line
                    }
                    // A file with no record after the header has nothing to send.
                    if (LineString == null)
                    {
                        TXState = DATASEND.ERROR;
                        break;
                    }

                    // tsm_chararray holds 250 characters, so a longer line cannot be copied into
                    // it.
                    if (LineString.Length > tsm_chararray.Length)
                    {
                        MessageBox.Show("Hex file line length exceeds maximum allowable (250 chars).  Please check your source file and try again.", "START_FILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        TXState = DATASEND.INIT;
                        BootloadFlag = BOOTFLAG.NONE;
                        break;
                    }

                    LineString.CopyTo(0, tsm_chararray, 0, LineString.Length);
                    group_status.Visible = true;
                    lblStatus.Text = "Beginning file send.";
                    TXState = DATASEND.SEND_LINE;
                    break;

                // Sends the line's characters one at a time with no line ending, then hands over
                // to WAIT_LINE for the reply.
                case DATASEND.SEND_LINE:
                    for (int i = 0; i < LineString.Length; i++)
                    {
                        sp.Write(tsm_chararray[i].ToString());
                    }

                    // Progress is Maximum minus lines left. With 100 lines and 3 lines sent, the
                    // bar shows 3 and the label 97. A resend (numTries above 0) does not count down.
                    if (numTries == 0)
                    {
                        LineCount = LineCount - 1;
                    }
                    lbl_LineCount.Text = LineCount.ToString();
                    Bar_LinesLeft.Value = Bar_LinesLeft.Maximum - LineCount;
                    Bar_LinesLeft.Update();
                    lbl_LineCount.Update();

                    TXState = DATASEND.WAIT_LINE;
                    break;

                // Handles at most one reply byte per pass, then checks the timeout flag and the
                // try limit. A byte that matches none of the configured characters is dropped.
                case DATASEND.WAIT_LINE:
                    if (sp.BytesToRead > 0)
                    {
                        ch = (char)sp.ReadChar();
                        //Received response was "Checksum Good, Line Skip"
                        if (ch == Convert.ToChar(Registry.GetValue(USER_ROOT, "LineCompleteChar", LINE_COMPLETE_CHAR)))
                        {
                            // Restarting the timer gives the next line a full 5 seconds.
                            tmrTimeout.Stop();
                            tmrTimeout.Interval = TIMER_RELOAD_VALUE;
                            tmrTimeout.Start();
                            numTries = 0;
                            if (!StreamAppFile.EndOfStream)
                            {
                                LineString = StreamAppFile.ReadLine(); //Read new line
                                while (LineString != null && LineString.Length == 0)
                                {
                                    LineString = StreamAppFile.ReadLine();  //forcibly load first meaningful line
                                }
                                // Only blank lines were left, so the file is done.
                                if (LineString == null)
                                {
                                    TXState = DATASEND.FINISH;
                                    break;
                                }
                                // A line over 250 characters found later in the file goes to
                                // ERROR, without the message that START_FILE shows.
                                if (LineString.Length > tsm_chararray.Length)
                                {
                                    TXState = DATASEND.ERROR;
                                    break;
                                }
                                //Convert line to an array of chars                            
                                LineString.CopyTo(0, tsm_chararray, 0, LineString.Length);
                                lblStatus.Text = "Checksum good, sending next line.";
                                TXState = DATASEND.SEND_LINE;
                            }
                            else
                            {
                                TXState = DATASEND.FINISH;
                            }
                        }
                        //Received response was "Checksum Error, Line Retransmit
                        else if (ch == Convert.ToChar(Registry.GetValue(USER_ROOT, "ChecksumErrorChar", CS_ERROR_CHAR)))
                        {
                            // The timer restarts so that the resend also gets a full 5 seconds.
                            tmrTimeout.Stop();
                            tmrTimeout.Interval = TIMER_RELOAD_VALUE;
                            tmrTimeout.Start();
                            numTries = numTries + 1;
                            lblStatus.Text = "Checksum bad, sending same line, try #" + numTries.ToString();
                            TXState = DATASEND.SEND_LINE;
                        }
                        //Received response was "Page Write Error, Abort Process"
                        else if (ch == Convert.ToChar(Registry.GetValue(USER_ROOT, "PageErrorChar", PAGE_ERROR_CHAR)))
                        {
                            TXState = DATASEND.ERROR;
                        }
                        //Received "File Complete, errors found."
                        else if (ch == Convert.ToChar(Registry.GetValue(USER_ROOT, "FileDoneWithErrs", FILE_ERROR_CHAR)))
                        {
                            TXState = DATASEND.ERROR;
                        }
                        //File Complete, no errors.
                        else if (ch == Convert.ToChar(Registry.GetValue(USER_ROOT, "FileDoneNoErrs", FILE_COMPLETE_CHAR)))
                        {
                            TXState = DATASEND.FINISH;
                        }
                    }

                    // A pending timeout counts as one try and resends the same line.
                    if (TimerExpiredFlag == true)
                    {
                        TimerExpiredFlag = false;
                        numTries = numTries + 1;
                        lblStatus.Text = "Line send timeout. Sending again, try #" + numTries.ToString();
                        TXState = DATASEND.SEND_LINE;
                    }
                    // This is checked after the reply and the timeout, so the fifth failure goes
                    // to ERROR in place of the resend just chosen.
                    if (numTries >= 5)
                    {
                        TXState = DATASEND.ERROR;
                    }
                    break;
                // Sends FileDoneNoErrs three times, closes the port, stops the timer, closes the
                // file and hides the status group. BootloadFlag set to NONE makes SendHex leave
                // its loop once this call returns.
                case DATASEND.FINISH:
                    TXState = DATASEND.INIT;
                    BootloadFlag = BOOTFLAG.NONE;
                    sp.Write((string)Registry.GetValue(USER_ROOT, "FileDoneNoErrs", FILE_COMPLETE_CHAR));
                    sp.Write((string)Registry.GetValue(USER_ROOT, "FileDoneNoErrs", FILE_COMPLETE_CHAR));
                    sp.Write((string)Registry.GetValue(USER_ROOT, "FileDoneNoErrs", FILE_COMPLETE_CHAR));
                    lblStatus.Text = "File download completed.";
                    if (sp.IsOpen)
                    {
                        sp.Close();
                        openForm();
                    }
                    tmrTimeout.Enabled = false;
                    tmrTimeout.Stop();
                    if (StreamAppFile != null)
                    {
                        StreamAppFile.Close();
                    }
                    group_status.Visible = false;
                    Bar_LinesLeft.Value = 0;
                    MessageBox.Show("File download completed.", "COMPLETE", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    break;

                // Same cleanup as FINISH, but it sends FileDoneWithErrs three times, and the label
                // goes back to the total line count.
                case DATASEND.CANCEL:
                    TXState = DATASEND.INIT;
                    BootloadFlag = BOOTFLAG.NONE;
                    sp.Write((string)Registry.GetValue(USER_ROOT, "FileDoneWithErrs", FILE_ERROR_CHAR));
                    sp.Write((string)Registry.GetValue(USER_ROOT, "FileDoneWithErrs", FILE_ERROR_CHAR));
                    sp.Write((string)Registry.GetValue(USER_ROOT, "FileDoneWithErrs", FILE_ERROR_CHAR));
                    lblStatus.Text = "File download cancelled.";
                    if (sp.IsOpen)
                    {
                        sp.Close();
                        openForm();
                    }
                    tmrTimeout.Enabled = false;
                    tmrTimeout.Stop();
                    if (StreamAppFile != null)
                    {
                        StreamAppFile.Close();
                    }
                    group_status.Visible = false;
                    Bar_LinesLeft.Value = 0;
                    LineCount = 0;
                    lbl_LineCount.Text = TotalLineCount.ToString();
                    MessageBox.Show("File download cancelled.", "CANCELLED", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    break;

                // Reached on a page error, on a file error reported by the device, after too many
                // tries, on a line over 250 characters, or when nothing follows the header.
                case DATASEND.ERROR:
                    TXState = DATASEND.INIT;
                    BootloadFlag = BOOTFLAG.NONE;
                    sp.Write((string)Registry.GetValue(USER_ROOT, "FileDoneWithErrs", FILE_ERROR_CHAR));
                    sp.Write((string)Registry.GetValue(USER_ROOT, "FileDoneWithErrs", FILE_ERROR_CHAR));
                    sp.Write((string)Registry.GetValue(USER_ROOT, "FileDoneWithErrs", FILE_ERROR_CHAR));
                    lblStatus.Text = "File download failed.";
                    if (sp.IsOpen)
                    {
                        sp.Close();
                        openForm();
                    }
                    tmrTimeout.Enabled = false;
                    tmrTimeout.Stop();
                    group_status.Visible = false;
                    Bar_LinesLeft.Value = 0;
                    if (StreamAppFile != null)
                    {
                        StreamAppFile.Close();
                    }
                    MessageBox.Show("File download error, at around line " + (TotalLineCount - LineCount).ToString() + ".", "Software Uploader Tool Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                // Any value outside the enum goes to ERROR, which then resets the state to INIT.
                default:
                    TXState = DATASEND.ERROR;
                    break;
            }
        }

        /// <summary>
        /// Only sets the flag; WAIT_LINE does the resend. The tick runs while the loop is paused in
        /// DoEvents.
        /// </summary>
        private void tmrTimeout_Tick(object sender, EventArgs e)
        {
            TimerExpiredFlag = true;
        }

        /// <summary>
        /// This timer is enabled in the designer at 1000 ms, so until lockForm stops it, it keeps
        /// re-enabling the controls, including the Download button that btnRefreshCOMPorts_Click
        /// disabled.
        /// </summary>
        private void Refresh_Timer_Tick(object sender, EventArgs e)
        {
            openForm();
        }
    }
}
