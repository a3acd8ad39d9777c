/*
 * Gives fixed index positions to the device's communication entries, which the embedded-board base
 * presenter uses: embedded board 0, Modbus fieldbus 1, Modbus HMI 2 and IndexOb1 3.
 */
using CommonDtmPresenter.MyDevice.InformationTopology;

namespace AtsOptimumDtmKernelPresenters.MyDevice
{
    public class AtsOptimumMyDeviceCommunicationBusinessPresenter : MyDeviceEmbeddedBoardCommunicationBusinessPresenter
    {
        protected override int IndexEmb
        {
            get { return 0; }
        }
        protected override int IndexModbusFieldbus
        {
            get { return 1; }
        }
        protected override int IndexModbusHMI
        {
            get { return 2; }
        }
        protected override int IndexOb1
        {
            get { return 3; }
        }
    }
}
