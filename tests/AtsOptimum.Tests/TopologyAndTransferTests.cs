/*
 * Runs the system services of a StandInHost by name and checks their results, which come back as
 * object arrays. It also checks what the host recorded: messages in Functions.Shown, notifications
 * of the kernel's ServicesManager, each device brick's service calls and the drive file's
 * settings. The tests cover parameter download and upload, module choice and the topology service
 * for identified devices, topology export and printout, project data export, help file checks and
 * profile password decryption. Each test builds its own hosts through TestSystem, mostly on the
 * sample drive, and varies them by drive lines or attribute values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AtsOptimumSystemServices.HelpFileValidation;
using CommonDtmServices.ExportTopology;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using Stubs;
using Xunit;

namespace AtsOptimum.Tests
{
    public class TopologyAndTransferTests
    {
        /// <summary>
        /// Attribute paths are these prefixes joined with further segments: Temp and Current reach
        /// the two topology configurations, and States the applicative states of the environment
        /// model.
        /// </summary>
        private const string Temp = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|";
        private const string Current = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|";
        private const string States = "MDL#Environment|CFG#States|CFG#ApplicativeStates|";
        /// <summary>
        /// Set to Unity Pro, the services send warnings and results as kernel notifications instead
        /// of shown messages, as the download and upload tests check.
        /// </summary>
        private const string FdtTool = States + "PRM#FdtToolIdentification|ATB#Name";

        [Fact]
        public void DownloadSystemWritesTheParametersIntoTheDriveBetweenItsMessages()
        {
            var host = TestSystem.Create();
            // The sample drive holds 3 for this parameter; the download should write 7 into drive
            // setting param.6001.
            host.Set("MDL#DeviceParameters|CFG#RAM|PRM#ADD|ATB#Value", 7);

            Assert.Equal(new object[] { true }, host.Run("DownloadSystem"));

            Assert.Equal("7", host.Drive.Setting("param.6001"));
            // The drive's download service is called in three steps: Init, Execute, End.
            Assert.Equal(new[] { "Init DownloadDevice", "Execute DownloadDevice", "End DownloadDevice" }, host.DriveBrick.ServiceCalls);
            Assert.Equal(2, host.Functions.Shown.Count);
            // One confirmation is shown before the write, and one prompt to update the devices
            // data after it.
            Assert.EndsWith("the one that has been redundanced, continue ?", host.Functions.Shown[0]);
            Assert.EndsWith("do you want to update the devices data control system now?", host.Functions.Shown[1]);
        }

        [Fact]
        public void DownloadSystemWarnsThroughTheHostAndReportsARefusedWrite()
        {
            // The line writable = no makes the drive refuse writes. With ProcessParameterModified
            // set and Unity Pro as the tool, the firmware warning arrives as a notification, the
            // download returns false and param.6001 keeps the sample's 3.
            var offlineBuild = TestSystem.CreateWith("writable = no");
            offlineBuild.Set(States + "ATB#ProcessParameterModified", true);
            offlineBuild.Set(FdtTool, "Unity Pro");

            Assert.Equal(new object[] { false }, offlineBuild.Run("DownloadSystem"));

            Assert.Empty(offlineBuild.Functions.Shown);
            Assert.Equal("Warning: Warning : you are flashing a firmware different than the ATV version used to save the file, continue ?",
                offlineBuild.Kernel.ServicesManager.Notifications.Single());
            Assert.Equal("3", offlineBuild.Drive.Setting("param.6001"));
        }

        [Fact]
        public void ADownloadOfSeveralDevicesSucceedsOnlyWhenEachIsWrittenAndEndsEachOnesService()
        {
            var earlierFails = TestSystem.CreateWith("writable = no");
            var laterThrows = TestSystem.Create();
            // In earlierFails the drive refuses while the second device succeeds; in laterThrows
            // the drive succeeds while the second device throws.
            AddDevice(earlierFails, args => new object[] { true });
            var throwing = AddDevice(laterThrows, args => throw new InvalidOperationException());

            Assert.Equal(new object[] { false }, earlierFails.Run("DownloadSystem"));
            Assert.Equal(new object[] { false }, laterThrows.Run("DownloadSystem"));

            // When a write fails, only the confirmation is shown, without the update prompt.
            Assert.Single(earlierFails.Functions.Shown);
            Assert.Equal(new[] { "Init DownloadDevice", "Execute DownloadDevice", "End DownloadDevice" }, laterThrows.DriveBrick.ServiceCalls);
            // The throwing device still gets its End call, just as the drive does.
            Assert.Equal(laterThrows.DriveBrick.ServiceCalls, throwing.ServiceCalls);
        }

        /// <summary>A second sub-device after the drive, with its own download service.</summary>
        private static DeviceBrick AddDevice(StandInHost host, Func<object[], object[]> download)
        {
            // Built with null for its last two arguments; only its DownloadDevice service is used.
            var device = new DeviceBrick(host.Kernel, null, null);
            device.AddDeviceService("DownloadDevice", download);
            host.SystemBrick.SubDevices["DEV#Second"] = device;
            return device;
        }

        [Fact]
        public void UploadSystemReadsTheDriveIntoTheParameterModel()
        {
            var host = TestSystem.Create();
            var unity = TestSystem.Create();
            unity.Set(FdtTool, "Unity Pro");

            // The second host runs the same upload with Unity Pro as the tool, to compare where
            // its results go.
            Assert.Equal(new object[] { true }, host.Run("UploadSystem"));
            unity.Run("UploadSystem");

            // The upload reads the sample drive's values into the RAM configuration of the device
            // parameters.
            Assert.Equal("3", host.Value("MDL#DeviceParameters|CFG#RAM|PRM#ADD|ATB#Value"));
            Assert.Equal("20597", host.Value("MDL#DeviceParameters|CFG#RAM|PRM#PAN0|ATB#Value"));
            // Both results are reported, the failed backup first; Replace turns msgiInformation
            // into Information before comparing.
            Assert.Equal(new[] { "Message Exclamation Automatic save result: Devices data backup failed!", "Message Information Automatic save result: Devices data backup is now updated!" },
                host.Functions.Shown.Select(shown => shown.Replace("msgiInformation", "Information")));
            // With Unity Pro the same two results arrive as notifications marked Warning and Info.
            Assert.Equal(new[] { "Warning: Devices data backup failed!", "Info: Devices data backup is now updated!" }, unity.Kernel.ServicesManager.Notifications);
        }

        [Fact]
        public void TheModulesToLoadFollowTheIdentifiedTopology()
        {
            var host = TestSystem.Create();
            // An empty object.138 in the drive file leaves no option board to identify.
            var noBoard = TestSystem.CreateWith("object.138 = \"\"");
            var calBoard = TestSystem.Create();
            foreach (var system in new[] { host, noBoard, calBoard })
            {
                system.Run("UpdateTopologyFromPhysical");
            }
            // Set after the identification and before the module choice, these two YES values make
            // the choice leave the drive and option board modules empty.
            calBoard.Set(Temp + "PRM#Drive_Identification|ATB#Drive_SupportsCAL", "YES");
            calBoard.Set(Temp + "PRM#Drive_Identification|ATB#Drive_IsStandardMode", "YES");

            host.Run("GetDevicesModulesToLoad");
            noBoard.Run("GetDevicesModulesToLoad");
            calBoard.Run("GetDevicesModulesToLoad");

            // The identified host gets the V2 drive module, the EtherNet option board module and
            // the service module. It is marked as not in standard mode, with the service module
            // loaded.
            Assert.Equal("Drive.V2", host.Value(Temp + "ATB#DeviceModuleToLoad"));
            Assert.Equal("AtsOptimumDtm.OB.EtherNet.V1", host.Value(Temp + "CFG#OB1_Temp|ATB#DeviceModuleToLoad"));
            Assert.Equal("AtsOptimumDtm.ServiceModule", host.Value(Temp + "CFG#Services_Temp|ATB#DeviceModuleToLoad"));
            Assert.Equal("NO", host.Value(Temp + "PRM#Drive_Identification|ATB#Drive_IsStandardMode"));
            Assert.Equal("YES", host.Value(Temp + "CFG#Services_Temp|PRM#Services_Identification|ATB#Services_ServiceModuleLoaded"));
            // Without a board, the option board slot gets None.v1.
            Assert.Equal("None.v1", noBoard.Value(Temp + "CFG#OB1_Temp|ATB#DeviceModuleToLoad"));
            Assert.Equal(string.Empty, calBoard.Value(Temp + "ATB#DeviceModuleToLoad"));
            Assert.Equal(string.Empty, calBoard.Value(Temp + "CFG#OB1_Temp|ATB#DeviceModuleToLoad"));

            // With a current option board module and a pending mode switch, TopologyService lists
            // that module under the drive's OB1 key in its second dictionary.
            host.Set(Current + "CFG#OB1_Current|ATB#DeviceModuleToLoad", "AtsOptimumDtm.OB.EtherNet.V1");
            host.SystemBrick.ModeChangingBetweenStandardAndExpert = true;
            Assert.Equal("AtsOptimumDtm.OB.EtherNet.V1", ((Dictionary<string, string>)host.Run("TopologyService")[1])["DEV#Drive$DEV#OB1"]);
        }

        [Fact]
        public void AStandardExpertSwitchReloadsTheOptionBoardAndServicesModules()
        {
            var switching = TestSystem.Create();
            var steady = TestSystem.Create();
            foreach (var host in new[] { switching, steady })
            {
                host.Set(Temp + "ATB#DeviceModuleToLoad", "Drive.V2");
                // The result dictionaries list this module without its braces.
                host.Set(Temp + "CFG#OB1_Temp|ATB#DeviceModuleToLoad", "{AtsOptimumDtm.OB.CANopen}");
                host.Set(Current + "CFG#OB1_Current|ATB#DeviceModuleToLoad", "{AtsOptimumDtm.OB.CANopen}");
                host.Set(Current + "CFG#Services_Current|ATB#DeviceModuleToLoad", "Old.ServiceModule");
            }
            // Only switching has a mode switch pending; steady has the same modules without one.
            switching.SystemBrick.ModeChangingBetweenStandardAndExpert = true;

            var switched = switching.Run("TopologyService");
            var kept = steady.Run("TopologyService");

            // With the switch, the first dictionary holds the current Services module and the OB1
            // module. The second holds the temp drive module and the OB1 module.
            Assert.Equal(new Dictionary<string, string>
            {
                { "DEV#Drive", string.Empty }, { "DEV#Drive$DEV#Services", "Old.ServiceModule" }, { "DEV#Drive$DEV#OB1", "AtsOptimumDtm.OB.CANopen" }
            }, switched[0]);
            Assert.Equal(new Dictionary<string, string>
            {
                { "DEV#Drive", "Drive.V2" }, { "DEV#Drive$DEV#Services", string.Empty }, { "DEV#Drive$DEV#OB1", "AtsOptimumDtm.OB.CANopen" }
            }, switched[1]);
            // Without the switch, no OB1 entry appears: only the drive and services keys.
            Assert.Equal(new[] { "DEV#Drive", "DEV#Drive$DEV#Services" }, ((Dictionary<string, string>)kept[1]).Keys);
        }

        [Fact]
        public void TheExportedTopologyEndsWithTheOptionBoard()
        {
            var host = TestSystem.Create();
            // Only this host is identified from the drive before export; noFieldbus has just its
            // board name set.
            host.Run("UpdateTopologyFromPhysical", true);
            host.Set(Current + "CFG#OB1_Current|PRM#OB1_Identification|ATB#OB1_Name", "EtherNet/IP - ModbusTCP");
            var noFieldbus = TestSystem.Create();
            noFieldbus.Set(Current + "CFG#OB1_Current|PRM#OB1_Identification|ATB#OB1_Name", "Profinet");

            var tables = host.Run("ExportTopologyData");
            var fallback = (CommunicationTable)noFieldbus.Run("ExportTopologyData")[1];

            // The option board row is the last of the structure table, and its fields are joined
            // by " | ".
            var board = ((StructureTable)tables[0]).StructureData.Last();
            Assert.Equal("EtherNet/IP - ModbusTCP |  | V1.1IE02 | OB135X0001 | 0x6E7F", board.ToString());
            Assert.Equal("EthernetIP/ModbusTCP | Option Card | 192.168.1.20", ((CommunicationTable)tables[1]).CommunicationData.Last().ToString());
            // Even without identification, the last communication row carries the board name
            // Profinet as its fieldbus.
            Assert.Equal("Profinet", fallback.CommunicationData.Last().Fieldbus);
        }

        [Fact]
        public void ThePrintedTopologyListsTheSectionsInOrder()
        {
            var host = TestSystem.Create();
            host.Run("UpdateTopologyFromPhysical", true);
            // Trailing NUL characters in the device name are dropped in the printout's last row.
            host.Set("MDL#Environment|CFG#ProjectInformation|ATB#DeviceName", "Pump 3\0\0\0");

            var printout = host.Run("GetTopologyTableToPrint");

            var rows = ((IList<TopologyDescriptor>)printout[0]).Select(row => row.ToString()).ToList();
            // Section rows end in the tag [#C0C0C0] and item rows in [#F0F0F0]. Each row is named
            // by its first word or by the text before '='.
            Assert.Equal(new[] { "Characteristics", "Structure", "Communication", "Configurations" },
                rows.Where(row => row.EndsWith("[#C0C0C0]")).Select(row => row.Split(' ')[0]));
            Assert.Equal(new[] { "Soft Starter", "Control Board", "Power Board", "Safety Board", "Embedded Comm Board", "Display Terminal", "Option Card",
                "Modbus TCP/Ethernet IP", "Modbus Serial", "Modbus HMI", "Option Card" }, rows.Where(row => row.EndsWith("[#F0F0F0]")).Select(row => row.Split('=')[0].Trim()));
            Assert.Contains("Supply voltage = ", rows);
            Assert.Contains("Drive nominal current = 22", rows);
            Assert.Equal("Device Name = Pump 3", rows.Last());
            Assert.Equal(@"ATS490\BrandLogoForPrinting.gif", printout[1]);
            Assert.Equal("ATS490.png", printout[2]);
        }

        [Fact]
        public void ProjectDataIsExportedOnlyWithAKnownZipTool()
        {
            // A copy of the data folder with minizip.exe replaced by other content; a host rooted
            // there returns null instead of a byte array.
            var changedTool = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            TestSystem.CopyFolder(Path.Combine(TestSystem.Folder, "data"), Path.Combine(changedTool, "data"));
            File.WriteAllText(Path.Combine(changedTool, "minizip.exe"), "another build");

            var exported = TestSystem.Create().Run("ExportDataService");
            var refused = new StandInHost(changedTool, Path.Combine(TestSystem.Folder, "ATS490-OptionBoard135.drive")).Run("ExportDataService");
            // The copy is removed before the assertions, so a failing test leaves no folder
            // behind.
            Directory.Delete(changedTool, true);

            Assert.IsType<byte[]>(exported[0]);
            Assert.Null(refused[0]);
        }

        [Fact]
        public void EveryListedHelpFootprintHasTheFormOfAComputedOne()
        {
            var footprints = AtsOptimumSetHelpFileFootPrintData.ProgrammingManualHashKeys.Values.Concat(AtsOptimumSetHelpFileFootPrintData.OnlineHelpHashKeys.Values);

            // Each footprint must be a braced list of 32 comma-separated numbers, each of one to
            // three digits.
            Assert.All(footprints, footprint => Assert.Matches(@"^\{\d{1,3}(,\d{1,3}){31}\}$", footprint));
        }

        [Fact]
        public void AHelpFileThatIsNotTheManualOrIsMissingIsReported()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "ATS490prog.chm"), "not the manual");
            var host = TestSystem.Create();

            // The help file is checked three ways: as a folder, as the file with its footprint
            // data, and as a path that does not exist. Each call returns false and posts one
            // warning, in this order.
            Assert.Equal(false, host.Run("ValidateHelpFile", folder)[0]);
            Assert.Equal(false, host.Run("SetHelpFileFootPrintData", Path.Combine(folder, "ATS490prog.chm"), "1033")[0]);
            Assert.Equal(false, host.Run("ValidateHelpFile", Path.Combine(folder, "missing"))[0]);
            Directory.Delete(folder, true);

            Assert.Equal(new[]
            {
                "Warning: The help file ATS490prog.chm is not a valid one or corrupted !",
                "Warning: The help file ATS490prog.chm is not a valid one or corrupted !",
                "Warning: Error : this help file does not exist !"
            }, host.Kernel.ServicesManager.Notifications);
        }

        [Fact]
        public void AProfilePasswordKeyDecryptsOnlyForThisPlugIn()
        {
            var version = typeof(AtsOptimumSystemServices.CommonUtilities).Assembly.GetName().Version.ToString().Replace(".", string.Empty);
            var host = TestSystem.Create();

            Assert.Equal("profile-password-42", host.Run("ProfilePasswordKeyDecryptionService", Encrypt(version + "D17962AA-9FE1-408D-B2FE-95CD0F51B3D2", "profile-password-42"))[0]);
            // Another prefix derives another key, and the service returns null.
            Assert.Null(host.Run("ProfilePasswordKeyDecryptionService", Encrypt("9999D17962AA-9FE1-408D-B2FE-95CD0F51B3D2", "profile-password-42"))[0]);
        }

        private static string Encrypt(string identifier, string text)
        {
            using (var sha = SHA256.Create())
            using (var aes = Aes.Create())
            {
                // The AES key is the 32-byte SHA-256 hash of the identifier's UTF-8 bytes.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(identifier));
                aes.IV = new byte[16];
                var data = Encoding.UTF8.GetBytes(text);
                // The Base64 text holds the 16-byte IV followed by the encrypted UTF-8 bytes of
                // the text.
                return Convert.ToBase64String(aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length)).ToArray());
            }
        }
    }
}
