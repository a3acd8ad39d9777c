using System.Collections.Generic;
using AtsOptimumDtmKernelPresenters.MyDevice;
using Stubs;

namespace AtsOptimumHost
{
    /// <summary>
    /// --mydevice: prints the My Device presenters as the host's panel shows them. The drive is read
    /// into the Current topology first (UpdateTopologyFromPhysical with true, as on connecting);
    /// --set gives values the drive does not report, such as OB1_Name and OB1_Reference.
    /// </summary>
    internal static class MyDevicePanel
    {
        public static object Print(StandInHost host)
        {
            host.Run("UpdateTopologyFromPhysical", true);

            var lines = new List<string> { "Information:" };
            var information = new AtsOptimumMyDeviceInformationBusinessPresenter { SystemDevice = host.SystemBrick }.GetDeviceInformation();
            for (var row = 0; row < information.Count; row++)
            {
                var item = information[row];
                lines.Add("  " + row + " " + (item.Slot + " " + item.Material).Trim() + (item.HelpLinkOpen != null ? " [help]" : string.Empty) +
                          ": reference " + item.Reference + ", version " + item.Version + ", serial number " + item.SerialNumber);
            }

            lines.Add("Communication:");
            var communication = new AtsOptimumMyDeviceCommunicationBusinessPresenter { SystemDevice = host.SystemBrick }.GetCommunication();
            for (var index = 0; index < communication.Length; index++)
            {
                var entry = communication[index];
                lines.Add("  " + index + " " + entry.Name + ": " + (entry.Protocol + " " + entry.Address).Trim());
            }

            lines.Add("Help documents: " + string.Join(", ", new AtsOptimumHelpDocumentBusinessPresenter().GetHelpReferences()));
            return lines;
        }
    }
}
