/*
 * Builds the MyDevice presenters on a TestSystem host whose drive was written to the current
 * topology by running UpdateTopologyFromPhysical with true. It then checks the information rows
 * and communication entries they return, by index. The help presenter is asked twice, and only the
 * second answer is checked.
 */
using AtsOptimumDtmKernelPresenters.MyDevice;
using Xunit;

namespace AtsOptimum.Tests
{
    public class MyDeviceTests
    {
        private const string Ob1 = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|CFG#OB1_Current|PRM#OB1_Identification|ATB#";

        [Fact]
        public void TheInformationRowsShowEachBoardOfTheConnectedDrive()
        {
            var host = TestSystem.Create();
            host.Run("UpdateTopologyFromPhysical", true);
            // The option board name is set after identification so the slot A row shows it as its
            // material.
            host.Set(Ob1 + "OB1_Name", "EtherNet/IP - ModbusTCP");

            var rows = new AtsOptimumMyDeviceInformationBusinessPresenter { SystemDevice = host.SystemBrick }.GetDeviceInformation();

            Assert.Equal(7, rows.Count);
            Assert.Equal(new[] { "Safety Board", "SB34567890" }, new[] { rows[3].Material, rows[3].SerialNumber });
            Assert.Equal(new[] { "Embedded Comm Board", "EMB000123" }, new[] { rows[4].Material, rows[4].SerialNumber });
            Assert.NotNull(rows[4].HelpLinkOpen);
            Assert.Equal(new[] { "Display Terminal", "HMI000456" }, new[] { rows[5].Material, rows[5].SerialNumber });
            Assert.Equal(new[] { "Slot A", "EtherNet/IP - ModbusTCP", "OB135X0001" }, new[] { rows[6].Slot, rows[6].Material, rows[6].SerialNumber });
        }

        [Fact]
        public void TheCommunicationEntriesStandAtTheirIndexes()
        {
            var host = TestSystem.Create();
            host.Run("UpdateTopologyFromPhysical", true);

            var entries = new AtsOptimumMyDeviceCommunicationBusinessPresenter { SystemDevice = host.SystemBrick }.GetCommunication();

            // Entry 2 has no address and comes back as an empty string, not null.
            Assert.Equal(new[] { "192.168.1.10", "3", string.Empty, "192.168.1.20" }, new[] { entries[0].Address, entries[1].Address, entries[2].Address, entries[3].Address });
        }

        [Fact]
        public void TheHelpReferencesComeOnceEachTime()
        {
            var presenter = new AtsOptimumHelpDocumentBusinessPresenter();
            // The first call's result is discarded; if references piled up across calls, the
            // second count would exceed eight.
            presenter.GetHelpReferences();

            var references = presenter.GetHelpReferences();

            Assert.Equal(8, references.Count);
            Assert.Contains("VW3A3720", references);
        }
    }
}
