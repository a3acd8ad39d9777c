/*
 * Builds the device information rows for this device. It adds the base rows first, then appends
 * entries for the safety board, the embedded communication board, the display terminal and slot A.
 * The row overrides place these at 3, 4, 5 and 6, in the same ascending order as the additions.
 */
using CommonDtmPresenter.MyDevice.InformationTopology;
using CommonDtmShared.MyDevice;

namespace AtsOptimumDtmKernelPresenters.MyDevice
{
    public class AtsOptimumMyDeviceInformationBusinessPresenter : MyDeviceInformationEmbeddedCommBusinessPresenter
    {
        protected override int RowEmbeddedBoard
        { get { return 4; } }

        protected override int RowDisplayTerminal
        { get { return 5; } }

        protected override int RowOb1
        { get { return 6; } }

        protected override int RowSafetyBoard
        { get { return 3; } }

        protected override void InitializeDeviceInformation()
        {
            // The base rows must be added first so the appended entries come after them.
            base.InitializeDeviceInformation();

            // Reordering these four additions would break their match with the row numbers given
            // above.
            base.AddDeviceInformation(new DeviceInformationStructureModel
            {
                Material = Properties.Resources.Safety_Board,
                DataAlignment = DeviceInformationStructureModel.Alignment.Left,
                CanBeHidden = true
            });


            // Only this entry gets the open and upload help icons, and it can be hidden like the
            // safety board entry.
            base.AddDeviceInformation(new DeviceInformationStructureModel
            {
                Material = Properties.Resources.EmbeddedComm_Board,
                DataAlignment = DeviceInformationStructureModel.Alignment.Left,
                HelpLinkOpen = Properties.Resources.HelpManualOpenIcon,
                HelpLinkUpload = Properties.Resources.HelpManualIcon,
                CanBeHidden = true
            });
           
            base.AddDeviceInformation(new DeviceInformationStructureModel
            {
                Material = Properties.Resources.Display_Terminal
            });
            // This entry sets only Slot, with no Material, unlike the three entries before it.
            base.AddDeviceInformation(new DeviceInformationStructureModel
            {
                  Slot =  Properties.Resources.SLOT_A
            });
        }
    }
}
