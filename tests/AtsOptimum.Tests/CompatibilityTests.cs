/*
 * Checks how the plug-in's services judge the drive's reference, firmware, configuration
 * compatibility, backup images, imported identification data and connection address. Each test
 * builds fresh hosts through TestSystem, often with a drive setting changed through CreateWith,
 * and presets in Functions.Answers the answer a named panel should give. It then runs a service by
 * id and checks the result together with the panels recorded in Functions.Shown, the kernel's
 * notifications and values in the models. Backup images are written to temporary files that
 * Dispose deletes, and xUnit calls Dispose after each test because it makes a new instance for
 * every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AtsOptimumDtmModel.TopologyDataModel;
using AtsOptimumSystemServices;
using AtsOptimumSystemServices.ServiceHelper;
using DD.FM;
using DD.ProtMgr.Architecture;
using GUILibraryInterfaces.DialogBox;
using Xunit;

namespace AtsOptimum.Tests
{
    public class CompatibilityTests : IDisposable
    {
        /// <summary>
        /// Path prefix of the drive identification attributes in the Temp topology configuration;
        /// tests append the attribute name after ATB#.
        /// </summary>
        private const string Temp = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#";
        /// <summary>
        /// Records the user's answer to the firmware prompt: "True" after agreeing, "False" after
        /// refusing.
        /// </summary>
        private const string ForwardCompatibility = "MDL#Environment|CFG#DeviceStates|PRM#ForwardCompatibility|ATB#value";
        private const string AddressUsedByDtm = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#AddressUsedByDTM";
        /// <summary>
        /// Drive settings for the current and the factory value of object 3. They differ in a
        /// single byte, so the drive's current and factory values disagree.
        /// </summary>
        private const string NewerCompatibility = "object.3 = 00 00 00 00 00 00 00 00  01 EA 00 16 00 00 00 00 00 00 00 00 00 00 00 03 00 03 00 01 00 00 00 16 01 90 00 00 00 00 00 87 00 00  00 00 00 00";
        private const string FactoryCompatibility = "factory.object.3 = 00 00 00 00 00 00 00 00  01 EA 00 16 00 00 00 00 00 00 00 00 00 00 00 03 00 01 00 01 00 00 00 16 01 90 00 00 00 00 00 87 00 00  00 00 00 00";
        /// <summary>
        /// Words that the sample drive's object 3 parses into (asserted in
        /// ImportedIdentificationDataIsComparedWithTheBackupImage). An image file holding exactly
        /// these words matches the default drive.
        /// </summary>
        private const string SampleWords = "490,22,0,0,0,0,0,1,1,1,0,22,400,0,0,135,0";

        /// <summary>
        /// Temporary image files made by Image, deleted in Dispose.
        /// </summary>
        private readonly List<string> _images = new List<string>();

        [Fact]
        public void CheckPhysicalReferenceAcceptsTheSampleDrive()
        {
            var host = TestSystem.Create();

            // The default drive passes without any panel being shown.
            Assert.Equal(true, host.Run("CheckPhysicalReference")[0]);
            Assert.Empty(host.Functions.Shown);
        }

        [Fact]
        public void CheckPhysicalReferenceRefusesAnUnknownReferenceAndAnotherFamily()
        {
            // Each host overrides object.1. One reference is unknown, the other is from another
            // family, and the two are refused by different routes: a panel for the first, a
            // critical notification for the second.
            var unknown = TestSystem.CreateWith("object.1 = \"ATS490D99Y\"");
            var otherFamily = TestSystem.CreateWith("object.1 = \"XYZ100\"");

            Assert.Equal(false, unknown.Run("CheckPhysicalReference")[0]);
            Assert.Equal(false, otherFamily.Run("CheckPhysicalReference")[0]);

            Assert.Contains("The drive firmware version or the reference is not known", unknown.Functions.Shown.Single());
            Assert.Equal("Critical: Drive type is unknown. Unable to upload drive !", otherFamily.Kernel.ServicesManager.Notifications.Single());

            // The drive module's check, on the drive brick, warns through its system brick.
            Assert.False(new ReferenceDataHandler(unknown.DriveBrick).ValidateDeviceReference());
            // The count is two because the drive brick's check shows its own panel through the
            // same function manager, after the one CheckPhysicalReference showed.
            Assert.Equal(2, unknown.Functions.Shown.Count);
        }

        [Fact]
        public void AnUnsupportedFirmwareIsAcceptedOnlyWhenTheUserAgrees()
        {
            // Both hosts get the same unsupported firmware; only the preset answer to the
            // UpwardCompatibility panel differs.
            var accepted = TestSystem.CreateWith("object.2 = \"0300\"");
            var refused = TestSystem.CreateWith("object.2 = \"0300\"");
            accepted.Functions.Answers["UpwardCompatibility"] = DialogBoxResult.OK;
            refused.Functions.Answers["UpwardCompatibility"] = DialogBoxResult.Cancel;

            Assert.Equal(true, accepted.Run("CheckPhysicalReference")[0]);
            // A second run still gives true, and the Single calls below prove the panel was shown
            // only once, so the first acceptance holds for later runs on the same host.
            Assert.Equal(true, accepted.Run("CheckPhysicalReference")[0]);
            Assert.Equal(false, refused.Run("CheckPhysicalReference")[0]);

            Assert.Contains("Panel UpwardCompatibility(", accepted.Functions.Shown.Single());
            Assert.EndsWith(", V3.0IEXX, V2.1IEXX)", accepted.Functions.Shown.Single());
            // The answer is kept in the Environment model as ForwardCompatibility.
            Assert.Equal("True", accepted.Value(ForwardCompatibility));
            Assert.Equal("False", refused.Value(ForwardCompatibility));
        }

        [Fact]
        public void ANewerConfigurationCompatibilityNeedsAResetToFactorySettings()
        {
            // Three hosts get the same disagreeing current and factory values. resetRefused also
            // adds "reset = no", which makes the reset to factory settings fail even though the
            // user agreed.
            var reset = TestSystem.CreateWith(NewerCompatibility, FactoryCompatibility);
            var resetRefused = TestSystem.CreateWith(NewerCompatibility, FactoryCompatibility, "reset = no");
            var cancelled = TestSystem.CreateWith(NewerCompatibility, FactoryCompatibility);
            reset.Functions.Answers["UpwardCompError"] = DialogBoxResult.OK;
            resetRefused.Functions.Answers["UpwardCompError"] = DialogBoxResult.OK;
            cancelled.Functions.Answers["UpwardCompError"] = DialogBoxResult.Cancel;

            // Only a completed reset gives true. Cancelling the panel gives false, and so does a
            // failed reset, which also sends a runtime notification.
            Assert.Equal(true, reset.Run("CheckPhysicalReference")[0]);
            Assert.Equal(false, resetRefused.Run("CheckPhysicalReference")[0]);
            Assert.Equal(false, cancelled.Run("CheckPhysicalReference")[0]);

            Assert.StartsWith("Panel UpwardCompError(", reset.Functions.Shown.Single());
            Assert.Equal("RUNTIME: Error during reset to factory settings!", resetRefused.Kernel.ServicesManager.Notifications.Single());
            // Only the leading bytes are checked, and the current and factory values share them.
            Assert.StartsWith("00 00 00 00 00 00 00 00  01 EA 00 16", reset.Drive.Setting("object.3"));
        }

        [Fact]
        public void ABackupImageOfTheSameDriveIsValid()
        {
            var host = TestSystem.Create();

            // The validator takes the image file path and a flag. An image equal to the drive's
            // words passes without a panel.
            Assert.Equal(true, host.Run("BackupImageFileValidator", Image(SampleWords), true)[0]);
            Assert.Empty(host.Functions.Shown);
        }

        [Fact]
        public void ABackupImageOfAnotherTopologyOrFirmwareNeedsTheUser()
        {
            var otherTopology = TestSystem.Create();
            var otherFirmwareKept = TestSystem.Create();
            var otherFirmware = TestSystem.Create();
            // In these tests answering NO keeps the image accepted, while answering YES makes the
            // validator refuse it and show the firmware panel.
            otherFirmwareKept.Functions.Answers["MessageBox"] = MsgBt.NO;
            otherFirmware.Functions.Answers["MessageBox"] = MsgBt.YES;
            // Only the first ",0,1,1,1," run matches, so the eighth word (index 7) changes from 1
            // to 2 and the other words stay equal.
            var newerVgp = Image(SampleWords.Replace(",0,1,1,1,", ",0,2,1,1,"));

            // Changing the 16th word from 135 to 130 gives false with the topology panel and no
            // question asked.
            Assert.Equal(false, otherTopology.Run("BackupImageFileValidator", Image(SampleWords.Replace(",135,", ",130,")), true)[0]);
            Assert.Equal(true, otherFirmwareKept.Run("BackupImageFileValidator", newerVgp, true)[0]);
            Assert.Equal(false, otherFirmware.Run("BackupImageFileValidator", newerVgp, true)[0]);

            Assert.Contains("The topology {0} is not supported with the BKI card {1}", otherTopology.Functions.Shown.Single());
            Assert.Contains("The firmware version of the device is invalid for the BKI card", otherFirmware.Functions.Shown.Single());
        }

        [Fact]
        public void ImportedIdentificationDataIsComparedWithTheBackupImage()
        {
            var host = TestSystem.Create();
            var importDataHandler = new ImportDataHandler(host.SystemBrick);

            // The order matters: the words parsed from object 3 feed UpdateTopologyData, which
            // writes the Temp identification. The fieldbus and the reference then fill the
            // remaining attributes.
            var words = importDataHandler.ParseCompatData(host.Drive.ReadObject(3));
            importDataHandler.UpdateTopologyData(words);
            importDataHandler.UpdateOptionBoardFieldbus();
            // Only one reference is passed, so the reference and nominal current asserted below
            // come from that entry.
            importDataHandler.SetIdentificationAttributeValue(new ReadFirmwareReferenceConfiguration(host.Kernel).Collection.References["V1.2IEXX"]
                .Where(reference => reference.Key == "ATS490C14Y").ToDictionary(reference => reference.Key, reference => reference.Value));

            // The parse gives at least 25 words. The first 17 equal SampleWords and word 24 is 0.
            Assert.Equal(SampleWords, string.Join(",", words.Take(17)));
            Assert.Equal(0, words[24]);
            Assert.Equal("490", host.Value(Temp + "Drive_PN0"));
            Assert.Equal("135", host.Value(Temp + "Drive_O1CT"));
            Assert.Equal("ATS490 series", host.Value(Temp + "Drive_Family"));
            Assert.Equal("NO", host.Value(Temp + "Drive_IsStandardMode"));
            Assert.Equal("EthernetIP/ModbusTCP", host.Value("MDL#Topology|CFG#System_Current|CFG#Drive_Current|CFG#OB1_Current|PRM#OB1_Identification|ATB#OB1_Fieldbus"));
            Assert.Equal("ATS490C14Y", host.Value(Temp + "Drive_Reference"));
            Assert.Equal("140", host.Value(Temp + "Drive_Nominal Current"));
            // The image is also accepted when the flag is false.
            Assert.Equal(true, host.Run("BackupImageFileValidator", Image(SampleWords), false)[0]);
        }

        [Fact]
        public void AConnectionAddressDifferentFromTheDrivesIsReplacedOnlyWhenTheUserChoosesTheDrive()
        {
            var chosen = AddressMismatch("DTM");
            var kept = AddressMismatch("Keep");

            // Choosing the drive replaces the connection address with the one in the drive
            // parameters, stores it as AddressUsedByDTM and raises a single parameter-changed
            // event.
            Assert.Equal("192.168.1.30", ((ProtocolsManager)chosen.SystemBrick.ProtocolsManager).ConnectionAddress);
            Assert.Equal("192.168.1.30", chosen.Value(AddressUsedByDtm));
            Assert.Equal("Event: OnParameterChanged <OnParameterChanged/>", chosen.Kernel.ServicesManager.Notifications.Single());
            // Keeping the connection leaves its address and AddressUsedByDTM untouched; the option
            // board reference is still updated.
            Assert.Equal("192.168.1.20", ((ProtocolsManager)kept.SystemBrick.ProtocolsManager).ConnectionAddress);
            Assert.Equal(string.Empty, kept.Value(AddressUsedByDtm));
            Assert.Equal("VW3A3720", kept.Value("MDL#Topology|CFG#System_Current|CFG#Drive_Current|CFG#OB1_Current|PRM#OB1_Identification|ATB#OB1_Reference"));
        }

        [Fact]
        public void TheOptionCardAndTheSerialLineAreCheckedAgainstTheirOwnAddress()
        {
            var optionCard = TestSystem.Create();
            // After this change to O1CT, the address the option card is checked against comes out
            // as all zeros.
            optionCard.Set("MDL#DeviceParameters|CFG#RAM|PRM#O1CT|ATB#Value", "ADV");
            // The serial host gets another connection protocol and a connection address of 5,
            // while its drive's ADD parameter holds 3. Choosing the drive therefore stores "3".
            var serial = TestSystem.CreateWith("connection.protocol = 59629A40-285F-11DB-A98B-0800200C9A66", "connection.address = 5", "param.3613 = 12849");
            serial.Set("MDL#DeviceParameters|CFG#RAM|PRM#ADD|ATB#Value", 3);
            optionCard.Functions.Answers["AddressMismatchWarningDialog"] = "DTM";
            serial.Functions.Answers["AddressMismatchWarningDialog"] = "DTM";

            CheckAddress(optionCard);
            CheckAddress(serial);

            Assert.Equal("0.0.0.0", ((ProtocolsManager)optionCard.SystemBrick.ProtocolsManager).ConnectionAddress);
            Assert.Equal("3", serial.Value(AddressUsedByDtm));
            Assert.Equal("VW3A3721", serial.Value("MDL#Topology|CFG#System_Current|CFG#Drive_Current|CFG#OB1_Current|PRM#OB1_Identification|ATB#OB1_Reference"));
        }

        private static Stubs.StandInHost AddressMismatch(string answer)
        {
            var host = TestSystem.Create();
            // Each part goes into its own parameter: i = 0 writes 192 to IC01, and so on up to i =
            // 3, which writes 30 to IC04.
            var address = new[] { 192, 168, 1, 30 };
            for (var i = 0; i < 4; i++)
            {
                host.Set("MDL#DeviceParameters|CFG#RAM|PRM#IC0" + (i + 1) + "|ATB#Value", address[i]);
            }
            host.Functions.Answers["AddressMismatchWarningDialog"] = answer;
            CheckAddress(host);
            // The panel shows the connection's own address, which differs from the one just
            // written to the drive parameters, so the mismatch dialog is reached.
            Assert.StartsWith("Panel AddressMismatchWarningDialog(connection 192.168.1.20", host.Functions.Shown.Single());
            return host;
        }

        /// <summary>As the host's drive module does in the FDT frame once connected.</summary>
        private static void CheckAddress(Stubs.StandInHost host)
        {
            // CheckForCommunicationSettings must return true before UpdateOptionBoardReference
            // runs, and both use the answer preset for the mismatch dialog.
            host.SystemBrick.PS3FDT = true;
            var optionBoardDataHandler = new OptionBoardDataHandler(host.DriveBrick, host.SystemBrick);
            Assert.True(optionBoardDataHandler.CheckForCommunicationSettings());
            optionBoardDataHandler.UpdateOptionBoardReference();
        }

        public void Dispose() => _images.ForEach(File.Delete);

        private string Image(string words)
        {
            // GetTempFileName creates an empty file, which WriteAllText then overwrites with the
            // words.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, words);
            _images.Add(file);
            return file;
        }
    }
}
