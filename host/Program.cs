using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AtsOptimumDtmModel.TopologyDataModel;
using AtsOptimumSystemServices;
using AtsOptimumSystemServices.ServiceHelper;
using CommonDtmShared.HandlerUtilities;
using DD.FM;
using DD.ProtMgr.Architecture;
using GUILibraryInterfaces.DialogBox;
using Stubs;

namespace AtsOptimumHost
{
    /// <summary>
    /// The start: does the host's part and no more. It builds the stand-in system on the plug-in
    /// folder and a drive file, runs one service by its id, and prints the result, the messages and
    /// notifications, and every model attribute that changed.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Main prints this on standard error and returns 2 when no command word remains after the
        /// options are taken out.
        /// </summary>
        private const string Usage =
            "AtsOptimumHost <service-id> [arguments...] [--drive FILE] [--answer PANEL=VALUE]... [--set PATH=VALUE]...\n" +
            "AtsOptimumHost --show <DialogName> [--drive FILE] [--set PATH=VALUE]...\n" +
            "AtsOptimumHost --filter <chain> [firmware=V] [reference=R] [current=A] [search=TEXT]\n" +
            "AtsOptimumHost --mydevice [--drive FILE] [--set PATH=VALUE]...\n" +
            "AtsOptimumHost --import FILE   (a project file in the drive file format: object.1 reference, object.3 compatibility block)\n" +
            "AtsOptimumHost --checkaddress [--drive FILE] [--answer AddressMismatchWarningDialog=DTM] [--set PATH=VALUE]...\n" +
            "Steps separated by + run one after the other on the same system.\n" +
            "Arguments true and false are passed as booleans; MessageBox=YES|NO answers question boxes.";

        [STAThread]
        private static int Main(string[] args)
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            // The default drive file sits next to the executable; a --drive option replaces it.
            var driveFile = Path.Combine(folder, "ATS490-OptionBoard135.drive");
            var answers = new Dictionary<string, string>();
            var settings = new List<KeyValuePair<string, string>>();
            var command = new List<string>();
            for (var i = 0; i < args.Length; i++)
            {
                // Each of these options takes the next argument as its value only when one
                // follows; a trailing "--set" with nothing after it falls to the else branch and
                // becomes a command word.
                if ((args[i] == "--drive" || args[i] == "--answer" || args[i] == "--set") && i + 1 < args.Length)
                {
                    var value = args[++i];
                    // Splitting at the first '=' only lets values contain '=': "--set A=B=C" gives
                    // path A and value "B=C", and "--answer Panel" gives an empty value.
                    var pair = value.Split(new[] { '=' }, 2);
                    if (args[i - 1] == "--drive")
                    {
                        driveFile = value;
                    }
                    else if (args[i - 1] == "--answer")
                    {
                        // A repeated --answer for the same panel replaces the earlier one, while
                        // --set entries keep their order, so a path set twice ends with the last
                        // value.
                        answers[pair[0]] = pair.Length > 1 ? pair[1] : string.Empty;
                    }
                    else
                    {
                        settings.Add(new KeyValuePair<string, string>(pair[0], pair.Length > 1 ? pair[1] : string.Empty));
                    }
                }
                else
                {
                    command.Add(args[i]);
                }
            }
            if (command.Count == 0)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            var host = new StandInHost(folder, driveFile);
            foreach (var setting in settings)
            {
                // The path is looked up in the topology model, then the environment, then the
                // drive parameter model, and the first model that has it wins.
                var attribute = host.Topology.parameterManagerPort.GetAttribute(setting.Key)
                    ?? host.Environment.parameterManagerPort.GetAttribute(setting.Key)
                    ?? host.DriveParameters.parameterManagerPort.GetAttribute(setting.Key);
                if (attribute == null)
                {
                    Console.Error.WriteLine("No attribute " + setting.Key);
                    return 2;
                }
                // Settings are applied before the snapshot below, so they never show up under
                // "Changed attributes".
                attribute.ChangeFrom(null, setting.Value);
                attribute.ApplyChanges();
            }
            foreach (var answer in answers)
            {
                // Answers are converted once here, for example "MessageBox=yes" becomes MsgBt.YES
                // and "Panel=3" becomes the int 3.
                host.Functions.Answers[answer.Key] = ParseAnswer(answer.Key, answer.Value);
            }

            // Both snapshots are taken after the settings and answers, so the report covers only
            // what the steps change; the drive settings are copied because the steps change that
            // dictionary in place.
            var before = host.Snapshot();
            var driveBefore = new Dictionary<string, string>(host.Drive.Settings);
            // --show is recognised only as the first word, and it returns the dialog's exit code
            // without running steps or printing the report.
            if (command[0] == "--show")
            {
                return DialogWindow.Show(host, command.Skip(1).ToArray());
            }
            // Several steps run one after the other on the same system when "+" separates them.
            var step = new List<string>();
            // The appended "+" flushes the last step, so "a x + b" runs a with { "x" } and then b
            // with no arguments.
            foreach (var word in command.Concat(new[] { "+" }))
            {
                if (word != "+")
                {
                    step.Add(word);
                    continue;
                }
                Console.WriteLine("Result of " + step[0] + ":");
                try
                {
                    Print(Run(host, step[0], step.Skip(1).ToArray()), "  ");
                }
                catch (ArgumentException refused)
                {
                    // An unknown service id, step or attribute path, as --set reports one.
                    Console.Error.WriteLine(refused.Message);
                    // Output from earlier steps is already printed; the remaining steps and the
                    // final report are skipped.
                    return 2;
                }
                step.Clear();
            }

            Console.WriteLine("Messages and panels:");
            host.Functions.Shown.ForEach(shown => Console.WriteLine("  " + shown));
            Console.WriteLine("Notifications:");
            host.Kernel.ServicesManager.Notifications.ForEach(notification => Console.WriteLine("  " + notification));
            Console.WriteLine("Changed attributes:");
            // Only attributes whose value differs from the first snapshot are printed, as "path =
            // old -> new".
            foreach (var after in host.Snapshot().Where(after => before[after.Key] != after.Value))
            {
                Console.WriteLine("  " + after.Key + " = " + before[after.Key] + " -> " + after.Value);
            }
            Console.WriteLine("Host:");
            host.SystemBrick.TopologyActions.ForEach(action => Console.WriteLine("  " + action));
            host.DriveBrick.ServiceCalls.ForEach(call => Console.WriteLine("  DEV#Drive " + call));
            // A drive setting that did not exist before the steps counts as changed and is printed
            // with an empty old value.
            foreach (var setting in host.Drive.Settings.Where(setting => !driveBefore.TryGetValue(setting.Key, out var old) || old != setting.Value))
            {
                Console.WriteLine("  drive " + setting.Key + " = " + (driveBefore.TryGetValue(setting.Key, out var old) ? old : string.Empty) + " -> " + setting.Value);
            }
            foreach (var file in host.Drive.Files)
            {
                // Drive files are reported by name and size only.
                Console.WriteLine("  drive file " + file.Key + " (" + file.Value.Length + " bytes)");
            }
            if (host.SystemBrick.ModeChangingBetweenStandardAndExpert)
            {
                Console.WriteLine("  ModeChangingBetweenStandardAndExpert");
            }
            return 0;
        }

        /// <summary>
        /// Dispatches the host-only commands to the panels and handlers, and sends any other word
        /// to the host as a service id.
        /// </summary>
        private static object Run(StandInHost host, string command, string[] arguments)
        {
            switch (command)
            {
                case "--filter":
                    return TopologyPanel.Filter(host, arguments);
                case "--mydevice":
                    return MyDevicePanel.Print(host);
                case "--import":
                    return ImportProject(host, arguments[0]);
                case "--checkaddress":
                    // The drive module checks the connection's address in the FDT frame once connected.
                    host.SystemBrick.PS3FDT = true;
                    var optionBoardDataHandler = new OptionBoardDataHandler(host.DriveBrick, host.SystemBrick);
                    var checkDone = optionBoardDataHandler.CheckForCommunicationSettings();
                    // The check runs before the reference update, and the returned pair is the
                    // check's result and the connection address text that follows it.
                    optionBoardDataHandler.UpdateOptionBoardReference();
                    return new object[] { checkDone, "connection address " + ((ProtocolsManager)host.SystemBrick.ProtocolsManager).ConnectionAddress };
                default:
                    // The words "true" and "false" become booleans and all other arguments stay
                    // strings, so "svc true 5" runs svc with { true, "5" }.
                    return host.Run(command, arguments.Select(ParseArgument).ToArray());
            }
        }

        /// <summary>The import of a project file: its compatibility block and reference go to the project's topology.</summary>
        private static object[] ImportProject(StandInHost host, string projectFile)
        {
            // The project file is read with the drive file reader: object 3 is parsed as
            // compatibility data into the topology, then the option board fieldbus is updated.
            var project = new StandInDrive(projectFile);
            var importDataHandler = new ImportDataHandler(host.SystemBrick);
            importDataHandler.UpdateTopologyData(importDataHandler.ParseCompatData(project.ReadObject(3)));
            importDataHandler.UpdateOptionBoardFieldbus();
            // Take(1) keeps at most one catalogue entry that matches the project's reference, so
            // ToDictionary never meets a duplicate key; with no match the dictionary is empty.
            var references = new ReadFirmwareReferenceConfiguration(host.Kernel).Collection.References.Values
                .SelectMany(catalogue => catalogue.Values).Where(info => info.Reference == project.Reference).Take(1)
                .ToDictionary(info => info.Reference);
            importDataHandler.SetIdentificationAttributeValue(references);
            // The topology's Reference attribute is returned after the identification is set.
            return new object[] { importDataHandler.GetAttributeValue("Reference") };
        }

        private static object ParseArgument(string argument) =>
            argument == "true" ? true : argument == "false" ? (object)false : argument;

        /// <summary>A panel answer: a number, a dialog result (Ok, Cancel, ResetToFactory) or text such as DTM; MessageBox takes YES or NO.</summary>
        private static object ParseAnswer(string panel, string value)
        {
            if (panel == "MessageBox")
            {
                // Names are parsed ignoring case, so "yes" and "YES" give the same button.
                return (MsgBt)Enum.Parse(typeof(MsgBt), value, true);
            }
            // Numbers are tried first, so "1" stays an int even where an enum has a member with
            // that value.
            if (int.TryParse(value, out var number))
            {
                return number;
            }
            // Enum.IsDefined with a string is case-sensitive, so "ok" does not match Ok and is
            // passed on as text; DialogBoxResult names are checked before
            // DriveInFaultResultDialogBox names.
            return Enum.IsDefined(typeof(DialogBoxResult), value) ? Enum.Parse(typeof(DialogBoxResult), value)
                : Enum.IsDefined(typeof(DriveInFaultResultDialogBox), value) ? Enum.Parse(typeof(DriveInFaultResultDialogBox), value) : (object)value;
        }

        private static void Print(object value, string indent)
        {
            // Byte arrays print as their length, dictionaries print one "key = value" line per
            // entry, and a null value prints "null".
            if (value is byte[] bytes)
            {
                Console.WriteLine(indent + bytes.Length + " bytes");
            }
            else if (value is IDictionary dictionary)
            {
                // The dictionary check must come before the enumerable one, because a dictionary
                // is enumerable too and would otherwise print as bare entries.
                foreach (DictionaryEntry entry in dictionary)
                {
                    Console.WriteLine(indent + entry.Key + " = " + entry.Value);
                }
            }
            else if (value is IEnumerable items && !(value is string))
            {
                foreach (var item in items)
                {
                    // Only nested collections get two more spaces of indent, so { true, new[] {
                    // "a" } } prints "true" at the current indent and "a" two spaces deeper.
                    Print(item, indent + (item is IEnumerable && !(item is string) ? "  " : string.Empty));
                }
            }
            else
            {
                Console.WriteLine(indent + (value ?? "null"));
            }
        }
    }
}
