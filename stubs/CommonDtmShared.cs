// Stand-in for the host framework's shared DTM helpers: the drive status reader, the address
// mismatch data, the fault dialog results and the XML buffer writer.
using System.Text;
using System.Xml;
using CommonDtmShared.HandlerUtilities;
using DD.SysDev.Architecture;
using DriveTransportServices.DriveTransportTypes;
using GUILibraryInterfaces.DialogBox;

namespace CommonDtmShared
{
    /// <summary>
    /// Reads the drive's status through the protocol manager. In the stand-in drive the status word
    /// sits at 3201 (bit 2 motor running, bit 3 configuration fault, bit 11 current injected, bit 12
    /// CFF2 fault) and the number of open sessions at 64000. The two fault checks answer whether the
    /// operation may go on: true with no fault, else the user's answer to the plug-in's fault panel.
    /// </summary>
    public class DeviceStatusHandler
    {
        private const ushort StatusWordAddress = 3201;
        private const ushort OpenSessionsAddress = 64000;
        private const uint MotorRunningBit = 1 << 2;
        private const uint ConfigurationFaultBit = 1 << 3;
        private const uint CurrentInjectedBit = 1 << 11;
        private const uint Cff2FaultBit = 1 << 12;

        private readonly IDeviceBrick _deviceBrick;
        private readonly SystemDeviceBrick _systemDeviceBrick;

        public DeviceStatusHandler(IDeviceBrick deviceBrick, SystemDeviceBrick systemDeviceBrick)
        {
            _deviceBrick = deviceBrick;
            _systemDeviceBrick = systemDeviceBrick;
        }

        public void ReleaseDriveStatusHandler()
        {
        }

        public bool CanReadDriveStatus() => Read(StatusWordAddress) != null;

        public bool IsSecondSession() => Read(OpenSessionsAddress) > 1;

        public bool IsDriveInConfigurationFault(string operation) =>
            !StatusBit(ConfigurationFaultBit) || DriveInFaultResultDialogBox.ResetToFactory.Equals(PanelAnswer("DriveInFaultAskToContinueDialogBox"));

        public bool IsMotorRunning() => StatusBit(MotorRunningBit);

        public bool IsCurrentInjected() => StatusBit(CurrentInjectedBit);

        public bool IsDeviceInCff2Fault() =>
            !StatusBit(Cff2FaultBit) || DialogBoxResult.Ok.Equals(PanelAnswer("DriveInCFF2FaultAskToContinueDialogBox"));

        /// <summary>The user's answer to the panel, null when none is given.</summary>
        private object PanelAnswer(string panelId) => _systemDeviceBrick?.FunctionManager?.DisplayComplexDialogBoxNoBorder(panelId)?[0];

        private bool StatusBit(uint bit) => ((Read(StatusWordAddress) ?? 0) & bit) != 0;

        private uint? Read(ushort address)
        {
            var response = _deviceBrick?.ProtocolsManager?.ExecuteCommunicationService("ReadParamsNonCons", address);
            return response != null && true.Equals(response[0]) && response[1] is ReadParamResult[] values ? values[0].value : (uint?)null;
        }
    }
}

namespace CommonDtmShared.Common
{
    public class AddressMismatchInfo
    {
        public string ComAddress { get; set; }
        public string DtmAddress { get; set; }
        public string ComDeviceName { get; set; }
        public string DtmDeviceName { get; set; }

        public override string ToString() => "connection " + ComAddress + " (" + ComDeviceName + "), drive " + DtmAddress + " (" + DtmDeviceName + ")";
    }
}

namespace CommonDtmShared.HandlerUtilities
{
    public enum DriveInFaultResultDialogBox
    {
        Cancel,
        ResetToFactory
    }
}

namespace Tools.Xml
{
    public static class Writing
    {
        public static XmlWriter CreateXmlWriter(bool indent, bool omitXmlDeclaration, StringBuilder output) =>
            XmlWriter.Create(output, new XmlWriterSettings { Indent = indent, OmitXmlDeclaration = omitXmlDeclaration });

        public static void StartBuffer(XmlWriter writer, string rootElement) => writer.WriteStartElement(rootElement);

        public static void CloseBuffer(XmlWriter writer)
        {
            writer.WriteEndElement();
            writer.Flush();
        }
    }
}
