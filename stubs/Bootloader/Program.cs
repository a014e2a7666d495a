// Device stand-in: the microcontroller's bootloader behind a USB virtual COM port, for running
// the uploader without the device. It registers the form's end of the cable as the VCP driver
// does when the device is plugged in, then speaks the bootloader's side of the protocol with the
// form's default characters, checking each Intel HEX record's checksum. The end of its standard
// input unplugs it: it removes its registration and exits.
// Usage: mono Bootloader.exe FORM_END DEVICE_END
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace Bootloader
{
    static class Program
    {
        const string SERIALCOMM = "hardware\\devicemap\\serialcomm";
        const string DEVICE_NAME = "\\Device\\VCP0";

        static int Main(string[] args)
        {
            // Reads time out so that the serving thread does not hold up the exit in a blocked read.
            SerialPort port = new SerialPort(args[1]) { ReadTimeout = 200 };
            port.Open();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SERIALCOMM))
            {
                key.SetValue(DEVICE_NAME, args[0]);
            }
            Console.WriteLine("Bootloader stand-in on " + args[0]);
            new Thread(() => Serve(port)) { IsBackground = true }.Start();
            Console.In.ReadToEnd();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SERIALCOMM, true))
            {
                key.DeleteValue(DEVICE_NAME, false);
            }
            return 0;
        }

        static void Serve(SerialPort port)
        {
            StringBuilder input = new StringBuilder();
            int records = 0, dataBytes = 0;
            while (true)
            {
                try
                {
                    input.Append((char)port.ReadChar());
                }
                catch (TimeoutException)
                {
                    continue;
                }
                string s = input.ToString();
                if (s == "@@@" || s == "###")
                {
                    Console.WriteLine("Upload " + (s == "@@@" ? "completed" : "aborted") + ": " + records + " records, " + dataBytes + " data bytes.");
                    records = dataBytes = 0;
                    input.Clear();
                }
                else if (s.EndsWith("\n"))
                {
                    // The jump and start-download commands end in SerialPort's NewLine.
                    string command = s.TrimEnd('\r', '\n');
                    if (command == "$")
                    {
                        port.Write("^");
                    }
                    else if (command == "@&$")
                    {
                        port.Write("?");
                    }
                    input.Clear();
                }
                else if (s[0] == ':' && s.Length >= 3)
                {
                    // A record comes with no line ending: ':', LL, AAAA, TT, LL data bytes, CC.
                    int length;
                    int.TryParse(s.Substring(1, 2), System.Globalization.NumberStyles.HexNumber, null, out length);
                    if (s.Length < 11 + 2 * length)
                    {
                        continue;
                    }
                    if (!ChecksumGood(s))
                    {
                        Console.WriteLine("Bad checksum: " + s);
                        port.Write("-");
                    }
                    else
                    {
                        records++;
                        dataBytes += length;
                        Console.WriteLine("Record " + records + ": address " + s.Substring(3, 4) + ", " + length + " data bytes");
                        port.Write("~");
                    }
                    input.Clear();
                }
                else if (s[0] != ':' && s[0] != '@' && s[0] != '#' && s[0] != '$')
                {
                    input.Clear();
                }
            }
        }

        /// <summary>True when the record is hex and its bytes, checksum included, add up to 0.</summary>
        static bool ChecksumGood(string record)
        {
            int sum = 0;
            for (int i = 1; i + 1 < record.Length; i += 2)
            {
                byte b;
                if (!byte.TryParse(record.Substring(i, 2), System.Globalization.NumberStyles.HexNumber, null, out b))
                {
                    return false;
                }
                sum += b;
            }
            return (sum & 0xFF) == 0;
        }
    }
}
