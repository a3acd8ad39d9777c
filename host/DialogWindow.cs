using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AtsOptimumSystemServices;
using AtsOptimumSystemServices.Dialogs;
using DD.FM;
using GUIDeviceLibrary.Compare;
using GUILibraryInterfaces.Common.ControlModel;
using Stubs;

namespace AtsOptimumHost
{
    /// <summary>
    /// --show: opens one of the plug-in's dialogs in a window, built as a panel container builds it:
    /// the kernel for a compare panel, BuildLayout, then the user data the dialog takes. When the
    /// window closes, a dialog box's Result[0] is printed. --png FILE draws the window into FILE
    /// instead of waiting for the user.
    /// </summary>
    internal static class DialogWindow
    {
        private const string Usage =
            "--show DriveInFaultAskToContinueDialogBox | DriveInCFF2FaultAskToContinueDialogBox | ModifyTopologyMismatch\n" +
            "       | ModifyTopologySafetyDialogBox [MsgWarning|MsgInformation] | AtsOptimumCompareResult   [--png FILE]";

        public static int Show(StandInHost host, string[] arguments)
        {
            var names = arguments.ToList();
            var png = names.IndexOf("--png");
            string pngFile = null;
            if (png >= 0 && png + 1 < names.Count)
            {
                pngFile = names[png + 1];
                names.RemoveRange(png, 2);
            }
            var type = names.Count > 0 ? typeof(ModifyTopologyMismatch).Assembly.GetType("AtsOptimumSystemServices.Dialogs." + names[0]) : null;
            if (type == null || !(typeof(PSDialogBoxGeneric).IsAssignableFrom(type) || typeof(CompareResult).IsAssignableFrom(type))
                || (png >= 0 && pngFile == null))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            Application.EnableVisualStyles();
            var panel = (Control)Activator.CreateInstance(type);
            var dialog = panel as PSDialogBoxGeneric;
            if (panel is CompareResult compare)
            {
                compare.Kernel = host.Kernel;
                compare.BuildLayout("Starting");
            }
            else
            {
                dialog.BuildLayout("Starting");
                var userData = UserData(host, panel, names.Skip(1).ToArray());
                if (userData != null)
                {
                    dialog.SetUserData(userData);
                }
            }

            var title = dialog?.Title;
            var window = new Form
            {
                Text = string.IsNullOrWhiteSpace(title) ? names[0] : title,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                StartPosition = FormStartPosition.CenterScreen,
                ClientSize = panel is CompareResult ? new Size(540, 360) : panel.Size
            };
            panel.Dock = DockStyle.Fill;
            window.Controls.Add(panel);
            if (pngFile == null)
            {
                Application.Run(window);
            }
            else
            {
                window.Show();
                // The window is copied from the screen once the X server has painted it.
                for (var i = 0; i < 20; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(25);
                }
                using (var bitmap = new Bitmap(window.ClientSize.Width, window.ClientSize.Height))
                {
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.CopyFromScreen(window.PointToScreen(Point.Empty), Point.Empty, window.ClientSize);
                    }
                    bitmap.Save(pngFile, System.Drawing.Imaging.ImageFormat.Png);
                }
                window.Close();
            }
            if (dialog != null)
            {
                Console.WriteLine("Result: " + (((object[])dialog.Result)[0] ?? "null"));
            }
            return 0;
        }

        /// <summary>
        /// ModifyTopologyMismatch: the project's topology as the model holds it, and the drive's as
        /// the identification service then writes it into the model. The firmware written there (the
        /// drive's own, or the newest supported one when the drive's is not supported) is the one to
        /// update to; FirmwareVersion is the drive's own, from the plug-in's internal reader.
        /// ModifyTopologySafetyDialogBox: the message style it reads at [1], MsgWarning unless named.
        /// </summary>
        private static object[] UserData(StandInHost host, Control panel, string[] options)
        {
            if (panel is ModifyTopologyMismatch)
            {
                var compatibility = new CompatibilityDataHandler(host.DriveBrick, host.SystemBrick);
                var project = compatibility.GetDtmTopology();
                host.Run("UpdateTopologyFromPhysical");
                var drive = compatibility.GetDtmTopology();
                drive.FWToUpdate = drive.FirmwareVersion;
                var readDeviceFirmware = typeof(FirmwareVersionDataHandler).GetMethod("ReadDeviceFirmware", BindingFlags.NonPublic | BindingFlags.Instance);
                drive.FirmwareVersion = (string)readDeviceFirmware.Invoke(new FirmwareVersionDataHandler(host.DriveBrick, host.SystemBrick), null);
                return new object[] { project, drive };
            }
            if (panel is ModifyTopologySafetyDialogBox)
            {
                var style = options.Length > 0 ? (MsgStyle)Enum.Parse(typeof(MsgStyle), options[0]) : MsgStyle.MsgWarning;
                return new object[] { null, style };
            }
            return null;
        }
    }
}
