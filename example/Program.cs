// The start: does the platform manager's part for one simulated DS1006 board. It plugs the board that
// the board file describes, creates and registers a DS1006 platform on it, prints its information, loads
// the application file with progress and prints the messages submitted.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.PlatformManagement.PlatformObjects.Messages;
using torneTec.PlatformManagement.Platforms;
using torneTec.PlatformManagement.Platforms.Automation;

namespace DS1006Example
{
    internal static class Program
    {
        /// <summary>
        /// Returns 2 for a wrong argument count, 1 when the platform finds no board or the
        /// application does not load, and 0 once it is loaded. The board file is read into the same
        /// register info that places the simulated board and that is handed to the platform's
        /// constructor and to Register, so both use one place.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example BOARD-FILE APPLICATION-FILE");
                return 2;
            }
            DS1006RegisterInfo registerInfo = new DS1006RegisterInfo();
            SimulatedBoard board = ReadBoard(args[0], registerInfo);
            // Plug throws InvalidOperationException when a board is already plugged in at this
            // connection type and port. It comes before Create so that an access opened to this
            // place can find the board.
            board.Plug(registerInfo.ConnectionType, registerInfo.PortAddress);
            FeatureManager features = new FeatureManager();
            features.AddFeature("FlashManagementProvider", new FlashManagementProvider());
            // Declared outside the using block so that the exit code can be chosen after the
            // platform is disposed.
            IRealTimeApplication application = null;
            using (DS1006Platform platform = new DS1006Platform(registerInfo, "Example"))
            {
                // {0,3} right-aligns the percent in three characters, so 7 prints as "  7".
                platform.LoadProgressChanged += (sender, e) => Console.WriteLine("  {0,3}% {1} {2}", e.Percent, e.Status, e.Message);
                if (!platform.Create(features, null))
                {
                    Console.Error.WriteLine("No board is plugged in at the place the board file names.");
                    return 1;
                }
                platform.Register(registerInfo);
                Console.WriteLine(platform.DisplayName);
                // Asks for every value of the enum. A value the platform answers with a
                // PlatformMessageException prints that message instead, so one failing entry does
                // not end the loop.
                foreach (PlatformInformation information in Enum.GetValues(typeof(PlatformInformation)))
                {
                    try
                    {
                        Console.WriteLine("{0}: {1}", information, Describe(platform.GetPlatformInformation(information)));
                    }
                    catch (PlatformMessageException ex)
                    {
                        Console.WriteLine("{0}: {1}", information, ex.Message);
                    }
                }
                // AutomationObject builds a new facade on each read, and the cast throws
                // InvalidCastException if the platform returns another type.
                DS1006PlatformAutomation automation = (DS1006PlatformAutomation)platform.AutomationObject;
                IPmDS1006BoardDetails details = automation.BoardDetails;
                IPmDS1006MemoryInfo memory = automation.MemoryInfo;
                // The port address was read as hexadecimal, so a file value of 300 is 768 here and
                // prints again as 0x300.
                Console.WriteLine("Board: {0} at port 0x{1:X}, serial number {2}, {3}", details.BoardVersion, details.PortAddress, details.SerialNumber, details.ProcessorState);
                Console.WriteLine("Processor: {0}, {1} MHz, bus {2} MHz, {3} °C", details.ProcessorType, details.ProcessorFrequency, details.BusFrequency, details.ProcessorTemperature);
                Console.WriteLine("Memory: global RAM {0} MB, L2 cache {1} bytes, flash {2} bytes", memory.GlobalRAMSize, memory.L2CacheSize, memory.FlashEPROMSize);
                foreach (IIOBoard ioBoard in platform.IOBoards)
                    Console.WriteLine("I/O board: {0} {1}", ioBoard.BoardType, ioBoard.Alias);
                Console.WriteLine("Loading {0}", args[1]);
                // Progress reaches the console through the handler above, and a failed load gives
                // null.
                application = platform.LoadRTApplication(args[1], LoadOption.Default);
                Console.WriteLine(application == null ? "The application was not loaded." : "Loaded " + application.Name);
                Console.WriteLine("Messages submitted: {0}", features.MessageWrapper.Messages.Count);
                foreach (object message in features.MessageWrapper.Messages)
                    Console.WriteLine("  " + message);
            }
            board.Unplug();
            return application == null ? 1 : 0;
        }

        /// <summary>Reads a board file: the place where the board is plugged in and what the board reports.</summary>
        private static SimulatedBoard ReadBoard(string path, DS1006RegisterInfo registerInfo)
        {
            SimulatedBoard board = new SimulatedBoard();
            // Only lines with an '=' count, and a line is skipped as a comment only when '#' is
            // its very first character. The key is the text before the first '=' and the value is
            // all after it, both trimmed, so "A = b=c" gives key A and value "b=c". A later line
            // with the same key overwrites the earlier one, except IOBoard lines, which each add a
            // board.
            foreach (string line in File.ReadAllLines(path).Where(l => !l.StartsWith("#") && l.Contains("=")))
            {
                string key = line.Substring(0, line.IndexOf('=')).Trim();
                string value = line.Substring(line.IndexOf('=') + 1).Trim();
                // The parts keep any spaces around the commas, which int.Parse accepts, so "1, 2,
                // 4" works.
                string[] parts = value.Split(',');
                switch (key)
                {
                    case "ConnectionType":
                        // Enum.Parse takes a member name or a number and throws for anything else.
                        registerInfo.ConnectionType = (InterfaceConnectionType)Enum.Parse(typeof(InterfaceConnectionType), value);
                        break;
                    case "PortAddress":
                        registerInfo.PortAddress = Convert.ToInt32(value, 16);
                        break;
                    case "ProcessorState":
                        // Stored as the enum and not as text, because the platform reads this
                        // property with an "as ProcessorState?" cast and falls back to
                        // NotUpAndRunning for anything else.
                        board.Properties[key] = Enum.Parse(typeof(ProcessorState), value);
                        break;
                    case "McInformation":
                        // Three integers in the order current, available and total core number,
                        // for example 1,2,4. Fewer parts throw IndexOutOfRangeException.
                        board.McInformation = new ClibMcInformation(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
                        break;
                    case "IOBoard":
                        // The board type comes first, then the numeric type code, then the alias,
                        // so "IOA,17,front" gives type code 17, board type IOA and alias front.
                        board.SubItems.Add(new ClibSubItem(int.Parse(parts[1]), parts[0], parts[2]));
                        break;
                    case "GigalinkNeighbors":
                        // Kept as the string array, which Describe later prints joined by ", ".
                        board.Properties[key] = parts;
                        break;
                    // Kept as text, since ParseValue would turn a version such as 2.10 into the
                    // double 2.1.
                    case "BoardVersion":
                    case "BootFirmwareVersion":
                        board.Properties[key] = value;
                        break;
                    default:
                        board.Properties[key] = ParseValue(value);
                        break;
                }
            }
            return board;
        }

        /// <summary>
        /// Tries a bool first, without regard to case, then a double in invariant culture, and
        /// otherwise keeps the string. So "True" gives true, "1e3" gives 1000.0 and "1,000" stays
        /// text. Whole numbers come back as double as well, so "4" gives 4.0.
        /// </summary>
        private static object ParseValue(string value)
        {
            bool flag;
            double number;
            if (bool.TryParse(value, out flag))
                return flag;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return number;
            return value;
        }

        /// <summary>
        /// Strings are tested first because a string is itself an IEnumerable of chars and would
        /// otherwise be joined letter by letter. Any other sequence, such as the neighbor array, is
        /// joined with ", ", and null gives an empty string.
        /// </summary>
        private static string Describe(object value)
        {
            if (value is string || !(value is IEnumerable))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            return string.Join(", ", ((IEnumerable)value).Cast<object>());
        }
    }
}
