/*
 * Runs the UpdateTopologyFromPhysical command on TestSystem hosts built from drive data and reads
 * back, by model path through host.Value, the values it writes. With no extra argument, the
 * identification is expected in the System_Temp branch while System_Current stays empty; with
 * true, it is expected in System_Current and the Temp reference stays empty. Variants pass extra
 * drive data lines through CreateWith, or copy the data folder to a temporary plug-in folder so
 * the firmware catalogue can be edited. These cover unsupported firmware, option boards,
 * compatibility data and a reference missing from the catalogue.
 */
using System.IO;
using Stubs;
using Xunit;

namespace AtsOptimum.Tests
{
    public class IdentificationTests
    {
        /// <summary>
        /// Temp and TempOb1 are the branches the command fills by default; Current is the branch it
        /// leaves empty unless it is run with true.
        /// </summary>
        private const string Temp = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#";
        private const string Current = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|ATB#";
        private const string TempOb1 = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#OB1_Temp|PRM#OB1_Identification|ATB#";
        /// <summary>
        /// A drive data line with two format slots, filled by the tests below with two hex byte
        /// values while the rest of the block is kept as given.
        /// </summary>
        private const string CompatibilityBlock = "object.3 = 00 00 00 00 00 00 00 00  01 EA 00 16 00 00 00 00 00 00 00 00 00 00 00 {0} 00 01 00 {1} 00 00 00 16 01 90 00 00 00 00 00 87 00 00  00 00 00 00";

        [Fact]
        public void UpdateTopologyFromPhysicalWritesTheDriveIntoTheProjectTopology()
        {
            var host = TestSystem.Create();

            var result = host.Run("UpdateTopologyFromPhysical");

            // The first result element is the command's success flag.
            Assert.Equal(true, result[0]);
            Assert.Equal("Drive Vendor", host.Value(Temp + "Drive_VendorName"));
            Assert.Equal("ATS490D22Y", host.Value(Temp + "Drive_Displayed Reference"));
            Assert.Equal("22", host.Value(Temp + "Drive_Nominal Current"));
            Assert.Equal("2301ABC0042", host.Value(Temp + "Drive_Product serial number"));
            Assert.Equal("V1.2IEXX", host.Value(Temp + "Drive_Firmware Version"));
            Assert.Equal("V1.2IE05", host.Value(Temp + "Drive_Display Firmware Version"));
            Assert.Equal("CB12345678", host.Value(Temp + "Drive_Internal Card 1 Info.SerialNumber"));
            Assert.Equal("3E4F", host.Value(Temp + "Drive_Internal Card 6 Info.Checksum"));
            Assert.Equal("HMI000456", host.Value(Temp + "Drive_Internal Card 7 Info.SerialNumber"));
            Assert.Equal("135", host.Value(Temp + "Drive_O1CT"));
            Assert.Equal("EthernetIP/ModbusTCP", host.Value(TempOb1 + "OB1_Fieldbus"));
            Assert.Equal("192.168.1.20", host.Value(TempOb1 + "OB1_FieldbusAddress"));
            Assert.Equal("192.168.1.10", host.Value(Temp + "Drive_Embedded Card Fieldbus Address"));
            Assert.Equal("Modbus", host.Value(Temp + "Drive_Fieldbus"));
            Assert.Equal("3", host.Value(Temp + "Drive_FieldbusAddress"));
            Assert.Equal("1", host.Value(Temp + "Drive_VGP"));
            // C1CT is copied into the RAM parameter model as well as the topology.
            Assert.Equal("1", host.Value("MDL#DeviceParameters|CFG#RAM|PRM#C1CT|ATB#Value"));
            Assert.Equal("Pump station 1", host.Value("MDL#Environment|CFG#ProjectInformation|ATB#DeviceName"));
            Assert.Equal(string.Empty, host.Value(Current + "Drive_Reference"));
        }

        [Fact]
        public void AnUnsupportedFirmwareIsIdentifiedAsTheHighestSupportedOne()
        {
            // A private copy of the data folder under a random temporary name lets the test edit
            // the catalogue without touching the shared one. The finally block deletes the copy
            // even when an assertion fails.
            var plugIn = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            TestSystem.CopyFolder(Path.Combine(TestSystem.Folder, "data"), Path.Combine(plugIn, "data"));
            var catalogue = Path.Combine(plugIn, "data", "TopologyFiles", "ReferenceFilterConfiguration");
            // Adds one firmware entry to the catalogue by inserting it just before the closing
            // tag.
            File.WriteAllText(catalogue, File.ReadAllText(catalogue).Replace("</ReferenceFilterConfiguration>", "<Firmware version=\"V10.1IEXX\" /></ReferenceFilterConfiguration>"));
            var drive = Path.Combine(plugIn, "firmware0905.drive");
            // The drive file is the shared option board file with an extra object.2 line appended.
            // The test name calls this an unsupported firmware, and the drive is expected to be
            // identified as the newly added entry.
            File.WriteAllText(drive, File.ReadAllText(Path.Combine(TestSystem.Folder, "ATS490-OptionBoard135.drive")) + "object.2 = \"0905\"\n");
            try
            {
                var host = new StandInHost(plugIn, drive);

                Assert.Equal(true, host.Run("UpdateTopologyFromPhysical")[0]);

                Assert.Equal("V10.1IEXX", host.Value(Temp + "Drive_Firmware Version"));
            }
            finally
            {
                Directory.Delete(plugIn, true);
            }
        }

        [Fact]
        public void OptionBoardTypesGiveTheirFieldbusAndAddress()
        {
            // Each string is an extra drive data line: object.138 describes the option board, and
            // param.6051 is expected back as its fieldbus address.
            var canOpen = TestSystem.CreateWith("object.138 = 00 82 71 82 01 03 00 00 00 00 \"OB130X0007\"", "param.6051 = 12");
            var noBoard = TestSystem.CreateWith("object.138 = \"\"");
            // A stale CANopen value is set first so the test shows that an empty board entry
            // clears the fieldbus and gives slot code 0.
            noBoard.Set(TempOb1 + "OB1_Fieldbus", "CANopen");

            canOpen.Run("UpdateTopologyFromPhysical");
            noBoard.Run("UpdateTopologyFromPhysical");

            Assert.Equal("130", canOpen.Value(Temp + "Drive_O1CT"));
            Assert.Equal("CANopen", canOpen.Value(TempOb1 + "OB1_Fieldbus"));
            Assert.Equal("12", canOpen.Value(TempOb1 + "OB1_FieldbusAddress"));
            Assert.Equal("0", noBoard.Value(Temp + "Drive_O1CT"));
            Assert.Equal(string.Empty, noBoard.Value(TempOb1 + "OB1_Fieldbus"));
        }

        [Fact]
        public void AMatchingTopologyIsWrittenToTheCurrentModel()
        {
            var host = TestSystem.Create();

            host.Run("UpdateTopologyFromPhysical", true);

            Assert.Equal("ATS490D22Y", host.Value(Current + "Drive_Reference"));
            Assert.Equal(string.Empty, host.Value(Temp + "Drive_Reference"));
        }

        [Fact]
        public void ADriveNewerThanEverySupportedVgpDowngradesTheCommunication()
        {
            // With 03 and 01 in the two slots, the command still succeeds but is expected to
            // switch to downgraded communication and write VGP 0.
            var host = TestSystem.CreateWith(string.Format(CompatibilityBlock, "03", "01"));

            Assert.Equal(true, host.Run("UpdateTopologyFromPhysical")[0]);

            Assert.Equal("True", host.Value("MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedCom|ATB#value"));
            Assert.Equal("DRIVE_SUP", host.Value("MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedMode|ATB#value"));
            Assert.Equal("0", host.Value(Temp + "Drive_VGP"));
        }

        [Fact]
        public void AC1CTOutsideTheAcceptedValuesIsNotCopied()
        {
            // With 01 and 05 the C1CT value is not accepted, so 0 is written to both the topology
            // and the RAM parameter.
            var host = TestSystem.CreateWith(string.Format(CompatibilityBlock, "01", "05"));

            Assert.Equal(true, host.Run("UpdateTopologyFromPhysical")[0]);

            Assert.Equal("0", host.Value(Temp + "Drive_C1CT"));
            Assert.Equal("0", host.Value("MDL#DeviceParameters|CFG#RAM|PRM#C1CT|ATB#Value"));
        }

        [Fact]
        public void AReferenceOutsideTheCatalogueIsIdentifiedWithNoCurrent()
        {
            // A reference outside the catalogue still gets its displayed reference, serial number
            // and device name, but its nominal current is left empty.
            var host = TestSystem.CreateWith("object.1 = \"ATS490D99Y\"");

            Assert.Equal(true, host.Run("UpdateTopologyFromPhysical")[0]);

            Assert.Equal("ATS490D99Y", host.Value(Temp + "Drive_Displayed Reference"));
            Assert.Equal(string.Empty, host.Value(Temp + "Drive_Nominal Current"));
            Assert.Equal("2301ABC0042", host.Value(Temp + "Drive_Product serial number"));
            Assert.Equal("Pump station 1", host.Value("MDL#Environment|CFG#ProjectInformation|ATB#DeviceName"));
        }
    }
}
