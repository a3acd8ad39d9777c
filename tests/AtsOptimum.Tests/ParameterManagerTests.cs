/*
 * Sends the ParametersManagerServices command a flat list of verbs and arguments, such as write,
 * display, edit, increment, apply, cancel, mode and modified. It then checks the results the host
 * returns and the model values left afterwards. As the expected arrays show, each write, apply,
 * display, edit, increment, decrement and modified verb adds one result in order. Persist sets a
 * value as already applied, so a later cancel or comparison starts from it. Other drive files
 * stand for a drive that is offline or whose configuration area is not ready.
 */
using System.Collections.Generic;
using System.Linq;
using GUILibraryInterfaces.DataObjects.Common;
using Stubs;
using Xunit;

namespace AtsOptimum.Tests
{
    public class ParameterManagerTests
    {
        private const string Service = "ParametersManagerServices";
        private const string Ram = "MDL#DeviceParameters|CFG#RAM|PRM#";
        private const string Acceleration = Ram + "P010|ATB#Value";
        private const string AutomaticRestart = Ram + "P012|ATB#Value";
        private const string TorqueLimit = Ram + "P014|ATB#Value";
        private const string Deceleration = Ram + "P101|ATB#Value";
        private const string EmbeddedIp = Ram + "IC01|ATB#Value";
        private const string OptionBoardIp = Ram + "IC11|ATB#Value";
        private const string IoScan = "MDL#DeviceParameters|CFG#IOScanningConfiguration|PRM#IoScanParameter|ATB#";
        private const string ConfigState = "MDL#DeviceParameters|CFG#DeviceConfigStateManagement|PRM#DeviceConfigState|ATB#";
        private const string GatingOff = "MDL#DeviceParameters|CFG#UIManagement|PRM#GatingOffActivated|ATB#Value";
        private const string States = "MDL#Environment|CFG#States|CFG#ApplicativeStates|";
        private const string ProcessParameterModified = States + "ATB#ProcessParameterModified";
        private const string Synchronized = States + "PRM#Synchronized|ATB#value";
        private const string DeviceName = "MDL#Environment|CFG#ProjectInformation|ATB#DeviceName";
        private const string OptionBoard = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|CFG#OB1_Current|PRM#OB1_Identification|ATB#OB1_Name";
        private const string EthernetBoard = "EtherNet/IP - ModbusTCP";
        /// <summary>
        /// The notification text the services manager records when a process parameter change is
        /// reported.
        /// </summary>
        private const string OnParameterChanged = "Event: OnParameterChanged <OnParameterChanged/>";

        [Fact]
        public void WrittenValueIsAppliedAndReportedAsAProcessParameterChange()
        {
            var host = TestSystem.Create();

            // Acceleration is entered in seconds with one decimal and stored in tenths, so 12.5 is
            // stored as 125, and the persisted 100 displays as 10.0 s.
            var result = host.Run(Service, "write", Acceleration, "12.5", "apply");

            Assert.Equal(new object[] { true, true }, result);
            Assert.Equal("125", host.Value(Acceleration));
            // Apply clears the attribute's Modified flag once the value is stored.
            Assert.False(host.DriveParameters.parameterManagerPort.GetAttribute(Acceleration).Modified);
            Assert.Equal("True", host.Value(ProcessParameterModified));
            Assert.Contains(OnParameterChanged, host.Kernel.ServicesManager.Notifications);
        }

        [Fact]
        public void DisplayAddsTheUnitToNumericValuesOnly()
        {
            var host = TestSystem.Create();

            // Five results for five verbs: two displays, the write's true, then two more displays.
            // TorqueLimit first shows Off, a text value with no unit, and after the write of 120
            // shows 120 %.
            var result = host.Run(Service, "display", Acceleration, "display", TorqueLimit, "write", TorqueLimit, "120",
                "display", TorqueLimit, "display", AutomaticRestart);

            Assert.Equal(new object[] { "10.0 s", "Off", true, "120 %", "No" }, result);
        }

        [Fact]
        public void EditModeStepsTheRealValueAndRefusesAValueOutOfRangeOrOfAnotherType()
        {
            var host = TestSystem.Create();

            // Increment and decrement take the value to step from and move by 0.1, so 10.0 gives
            // 10.1 and 9.9. 60.1 is refused as out of range and 12.55 is refused as well, so the
            // stored value stays 100.
            var result = host.Run(Service, "edit", Acceleration, "increment", Acceleration, "10.0",
                "decrement", Acceleration, "10.0", "write", Acceleration, "60.1", "write", Acceleration, "12.55");

            Assert.Equal(new object[] { "10.0", "10.1", "9.9", false, false }, result);
            Assert.Equal("100", host.Value(Acceleration));
        }

        [Fact]
        public void ValueWithASafetyMessageIsWrittenUnlessThePromptIsAnsweredZero()
        {
            var host = TestSystem.Create();

            // Answers sets the reply to the SafetyWarningDialogId prompt: 0 stops the write and
            // leaves NO, while 1 lets YES through.
            host.Functions.Answers["SafetyWarningDialogId"] = 0;
            Assert.Equal(new object[] { false }, host.Run(Service, "write", AutomaticRestart, "Yes"));
            Assert.Equal("NO", host.Value(AutomaticRestart));

            host.Functions.Answers["SafetyWarningDialogId"] = 1;
            Assert.Equal(new object[] { true }, host.Run(Service, "write", AutomaticRestart, "Yes"));
            Assert.Equal("YES", host.Value(AutomaticRestart));

            // No message is listed for No: no prompt.
            Assert.Equal(new object[] { true }, host.Run(Service, "write", AutomaticRestart, "No"));
            // Only the two writes of Yes raised the prompt.
            Assert.Equal(2, host.Functions.Shown.Count(shown => shown.StartsWith("Panel SafetyWarningDialogId")));
        }

        [Fact]
        public void WithTheEthernetOptionBoardOnlyP1xxParametersAreProcessParameters()
        {
            var host = TestSystem.Create();
            // With the Ethernet board named in the current topology, P010 no longer counts as a
            // process parameter while P101 still does.
            host.Set(OptionBoard, EthernetBoard);

            host.Run(Service, "write", Acceleration, "12.5", "apply");
            Assert.Equal("False", host.Value(ProcessParameterModified));
            Assert.DoesNotContain(OnParameterChanged, host.Kernel.ServicesManager.Notifications);

            host.Run(Service, "write", Deceleration, "20.0", "apply");
            Assert.Equal("True", host.Value(ProcessParameterModified));
            Assert.Contains(OnParameterChanged, host.Kernel.ServicesManager.Notifications);
        }

        [Fact]
        public void DeviceNameParametersRenameTheDeviceOnApply()
        {
            var host = TestSystem.Create();

            // PAN0 and PAN1 together hold the device name, and apply turns them into the project's
            // DeviceName.
            host.Run(Service, "write", Ram + "PAN0|ATB#Value", "16706", "write", Ram + "PAN1|ATB#Value", "17152", "apply");

            Assert.Equal("ABC", host.Value(DeviceName));
        }

        [Fact]
        public void EthernetParametersOnlineDownloadTheBoardFilesAndRecordTheirSignatures()
        {
            var host = TestSystem.Create();
            // Synchronized set to YES makes the host online, so applying an Ethernet parameter
            // downloads the board files.
            host.Set(Synchronized, "YES");
            host.Set(OptionBoard, EthernetBoard);

            host.Run(Service, "write", EmbeddedIp, "192", "write", OptionBoardIp, "10", "apply");

            // Both board files are written under the drive's Proc:/Mod folder, in this order.
            Assert.Equal(new[] { "Proc:/Mod/basic_board.enc", "Proc:/Mod/adv_board.enc" }, host.Drive.Files.Keys);
            // The MD5 sums of data/Models/basic_board.enc and adv_board.enc.
            Assert.Equal("C6-8C-17-68-A5-02-75-1C-65-DB-9F-AB-8B-25-C8-2E", host.Value(ConfigState + "EthernetSignature"));
            Assert.Equal("EB-BF-95-A5-6C-BB-97-13-1E-40-5D-D6-00-52-C7-E7", host.Value(ConfigState + "OptionEthernetSignature"));
            Assert.Equal("192", host.Value(EmbeddedIp));
            // After the download, the option board IP is no longer marked as modified.
            Assert.False(host.DriveParameters.parameterManagerPort.GetAttribute(OptionBoardIp).Modified);
        }

        [Fact]
        public void EthernetParameterShowsApplyFailedWhenTheDriveIsNotReady()
        {
            // The drive from EpromNotReady.drive refuses the configuration write, so no file is
            // sent and the failure is shown as a message.
            var host = TestSystem.Create("EpromNotReady.drive");
            host.Set(Synchronized, "YES");

            host.Run(Service, "write", EmbeddedIp, "192", "apply");

            Assert.Empty(host.Drive.Files);
            Assert.Contains(host.Functions.Shown, shown => shown.StartsWith("Message MsgNone Writing to the configuration data section failed."));
        }

        [Fact]
        public void EthernetParameterOfflineResetsTheDeviceConfigurationCounter()
        {
            // Offline, no file is sent; instead the write counter goes back to 0 and the stored
            // signature is cleared.
            var host = TestSystem.Create("Offline.drive");
            Persist(host, ConfigState + "WriteCounter", 3);
            Persist(host, ConfigState + "EthernetSignature", "C6-8C");

            host.Run(Service, "write", EmbeddedIp, "192", "apply");

            Assert.Equal("0", host.Value(ConfigState + "WriteCounter"));
            Assert.Equal(string.Empty, host.Value(ConfigState + "EthernetSignature"));
            Assert.Empty(host.Drive.Files);
        }

        [Fact]
        public void GatingOffModeRefusesToApplyAModifiedEthernetParameter()
        {
            var host = TestSystem.Create();
            // With GatingOff persisted as true, an ordinary parameter still writes and applies.
            // The Ethernet IP write succeeds but its apply returns false, keeps the attribute
            // modified and shows the read-only message.
            Persist(host, GatingOff, true);

            Assert.Equal(new object[] { true, true }, host.Run(Service, "write", Acceleration, "12.5", "apply"));
            Assert.Equal(new object[] { true, false }, host.Run(Service, "write", EmbeddedIp, "192", "apply"));

            Assert.True(host.DriveParameters.parameterManagerPort.GetAttribute(EmbeddedIp).Modified);
            Assert.Contains(host.Functions.Shown, shown => shown.EndsWith(": Modification of file opened in read-only is forbidden!"));
        }

        [Fact]
        public void CancelRevertsTheValuesAndClearsModifiedCvOutsideDirectMode()
        {
            var host = TestSystem.Create();
            // DeviceName is persisted first so the test can see that cancel also undoes the rename
            // the PAN0 write would cause.
            Persist(host, DeviceName, "Pump station 1");
            foreach (var property in new[] { Acceleration + "|PPT#ModifiedCV", Acceleration + "|PPT#ModifiedEx",
                Deceleration + "|PPT#ModifiedCV", Deceleration + "|PPT#ModifiedFS", Deceleration + "|PPT#ModifiedEx" })
            {
                Persist(host, property, true);
            }

            host.Run(Service, "write", Acceleration, "12.5", "write", Deceleration, "20.0", "write", Ram + "PAN0|ATB#Value", "16706", "cancel");

            // Cancel restores Acceleration to 100 and clears both of its flags. Deceleration goes
            // back to 150 with ModifiedCV cleared, but its ModifiedEx stays True.
            Assert.Equal(new[] { "100", "False", "False" },
                new[] { Acceleration, Acceleration + "|PPT#ModifiedCV", Acceleration + "|PPT#ModifiedEx" }.Select(host.Value));
            Assert.Equal(new[] { "150", "False", "True" },
                new[] { Deceleration, Deceleration + "|PPT#ModifiedCV", Deceleration + "|PPT#ModifiedEx" }.Select(host.Value));
            Assert.Equal("Pump station 1", host.Value(DeviceName));

            Persist(host, Acceleration + "|PPT#ModifiedCV", true);
            // In DIRECT_MODE, cancel still reverts the value but leaves ModifiedCV set.
            host.Run(Service, "mode", "DIRECT_MODE", "write", Acceleration, "12.5", "cancel");
            Assert.Equal("100", host.Value(Acceleration));
            Assert.Equal("True", host.Value(Acceleration + "|PPT#ModifiedCV"));
        }

        [Fact]
        public void ModifiedParametersListLeavesOutTheLoggingAttributes()
        {
            var host = TestSystem.Create();

            // InputSize is a logging attribute and is left out of the list, while the IoScan Value
            // write is listed under IoScanParameter.
            var result = host.Run(Service, "write", Acceleration, "12.5", "write", IoScan + "Value", "50",
                "write", IoScan + "InputSize", "16", "modified");

            // Index 3 is the reply of the modified verb after three write results; it holds a
            // success flag and the list of ModifiedParametersInfo.
            var modified = (object[])result[3];
            Assert.Equal(true, modified[0]);
            Assert.Equal(new[] { "ACC Acceleration time 12.5 10.0 s", "IoScanParameter I/O scanning period 50 20 ms" },
                ((List<ModifiedParametersInfo>)modified[1]).Select(i => string.Join(" ", i.Code, i.LongLabel, i.CurrentValue, i.PersistedValue)));
        }

        /// <summary>Sets a model attribute as the project holds it, not as a change to apply.</summary>
        private static void Persist(StandInHost host, string path, object value)
        {
            // DeviceParameters is searched first, then Environment; a path found in neither leaves
            // null, and the next line then throws NullReferenceException.
            var attribute = host.DriveParameters.parameterManagerPort.GetAttribute(path) ?? host.Environment.parameterManagerPort.GetAttribute(path);
            attribute.ChangeFrom(null, value);
            // Applying right after the change stores the value as the persisted one, so a later
            // cancel reverts to it and the modified list compares against it.
            attribute.ApplyChanges();
        }
    }
}
