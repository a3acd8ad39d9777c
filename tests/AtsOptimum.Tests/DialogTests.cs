/*
 * Builds the plug-in's dialog panels directly and hosts each one in a shown Form through Show. It
 * then reads labels, colours and titles through Find and presses buttons through Click. A dialog's
 * answer is read with Answer as the first element of its Result array, checked before a click and
 * again after it. Expected texts that come from the plug-in's string table are looked up through
 * the shared Resources manager rather than written out. The last test builds the compare view on a
 * TestSystem host with one RAM parameter changed and reads the rows of its single ListView.
 */
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using AtsOptimumSystemServices;
using AtsOptimumSystemServices.Dialogs;
using CommonDtmShared.HandlerUtilities;
using DD.FM;
using DD.FM.Architecture;
using GUIDeviceLibrary.SafetyPopup;
using GUILibraryInterfaces.Common.ControlModel;
using GUILibraryInterfaces.DialogBox;
using Xunit;

namespace AtsOptimum.Tests
{
    /// <summary>The plug-in's dialogs built as the host builds them, shown in a window and clicked.</summary>
    public class DialogTests
    {
        /// <summary>
        /// Opens the Properties.Resources table of the assembly that holds ModifyTopologyMismatch.
        /// Titles and safety statements are compared with whatever that table holds, so rewording a
        /// resource does not break these tests.
        /// </summary>
        private static readonly ResourceManager Resources =
            new ResourceManager("AtsOptimumSystemServices.Properties.Resources", typeof(ModifyTopologyMismatch).Assembly);

        [Fact]
        public void DriveInFaultAnswersCancelUntilResetToFactoryIsClicked()
        {
            var dialog = new DriveInFaultAskToContinueDialogBox();
            // BuildLayout runs before Show so the named labels exist when Find searches for them.
            dialog.BuildLayout("Starting");
            // Disposing the window at the end of the block also disposes the dialog, because the
            // dialog was added to the window's controls.
            using (var window = Show(dialog))
            {
                Assert.Equal(Resources.GetString("DriveInError"), dialog.Title);
                Assert.Equal("The drive is in configuration fault.", Find(dialog, "label1").Text);
                Assert.StartsWith("Reset the drive to its factory settings", Find(dialog, "label2").Text);
                Assert.Equal("Cancel", Find(dialog, "btnCancel").Text);
                // Before any button is pressed, the first result element already reads Cancel, so
                // a dialog left without a click answers Cancel.
                Assert.Equal(DriveInFaultResultDialogBox.Cancel, Answer(dialog));

                Click(dialog, "btnResetToFactory");

                Assert.Equal(DriveInFaultResultDialogBox.ResetToFactory, Answer(dialog));
                Assert.True(dialog.Closed);
            }
        }

        [Fact]
        public void DriveInCff2FaultAnswersOkWhenOkIsClicked()
        {
            var dialog = new DriveInCFF2FaultAskToContinueDialogBox();
            dialog.BuildLayout("Starting");
            using (var window = Show(dialog))
            {
                Assert.Contains("(CFF2)", Find(dialog, "deviceErrorLabel").Text);
                // This variant starts from the same Cancel value of DriveInFaultResultDialogBox,
                // but its OK button answers with DialogBoxResult.Ok. The result array can
                // therefore hold values of either enum, and Answer returns object so that both
                // compare.
                Assert.Equal(DriveInFaultResultDialogBox.Cancel, Answer(dialog));

                Click(dialog, "btnOk");

                Assert.Equal(DialogBoxResult.Ok, Answer(dialog));
            }
        }

        [Fact]
        public void TopologyMismatchShowsDifferencesInRedAndTheFirmwareUsedInstead()
        {
            var dialog = new ModifyTopologyMismatch();
            dialog.BuildLayout("Starting");
            // The first TopologyInformation fills the Dtm column and the second fills the Device
            // column. The Device firmware label shows FWToUpdate instead of FirmwareVersion when
            // both are set, so V2.1IEXX is compared with V1.2IEXX.
            dialog.SetUserData(
                new TopologyInformation { Reference = "ATS490D22Y", FirmwareVersion = "V1.2IEXX", SlotA = "17" },
                new TopologyInformation { Reference = "ATS490D22Y", FirmwareVersion = "V3.0IEXX", FWToUpdate = "V2.1IEXX", SlotA = "135" });
            using (var window = Show(dialog))
            {
                Assert.Equal("ATS490D22Y", Find(dialog, "lblDeviceReferenceValue").Text);
                // Equal references stay black; red marks only the fields that differ between the
                // two columns, here the firmware and slot A.
                Assert.Equal(Color.Black, Find(dialog, "lblDtmReferencValue").ForeColor);
                Assert.Equal("V1.2IEXX", Find(dialog, "lblDtmFirmwareVersionValue").Text);
                Assert.Equal("V2.1IEXX", Find(dialog, "lblDeviceFirmwareVersionValue").Text);
                Assert.Equal(Color.Red, Find(dialog, "lblDeviceFirmwareVersionValue").ForeColor);
                Assert.Equal("CANopen Sub-D9", Find(dialog, "lblDtmSlotAValue").Text);
                Assert.Equal("EtherNet / IP - ModbusTCP", Find(dialog, "lblDeviceSlotAValue").Text);
                Assert.Equal(Color.Red, Find(dialog, "lblDtmSlotAValue").ForeColor);
                // The compatibility panel appears because the device's FirmwareVersion differs
                // from its FWToUpdate, and its message names both; when the two are equal, as in
                // the next test, it stays hidden.
                Assert.True(Find(dialog, "pnlfwCompatibility").Visible);
                Assert.Equal("The device firmware V3.0IEXX is not supported: firmware V2.1IEXX is used instead.",
                    Find(dialog, "lblfwComaptibility").Text);

                Click(dialog, "buttonYes");

                Assert.Equal(DialogBoxResult.Ok, Answer(dialog));
            }
        }

        [Fact]
        public void TopologyMismatchKeepsTheFirmwareLineHiddenWhenTheDriveFirmwareIsUsed()
        {
            var dialog = new ModifyTopologyMismatch();
            // Unlike the previous test, this one does not call BuildLayout; SetUserData and Show
            // alone are expected to leave the labels in place to be found.
            dialog.SetUserData(
                new TopologyInformation { Reference = "ATS490D17Y", FirmwareVersion = "V1.2IEXX", SlotA = "0" },
                new TopologyInformation { Reference = "ATS490D22Y", FirmwareVersion = "V1.2IEXX", FWToUpdate = "V1.2IEXX", SlotA = "0" });
            using (var window = Show(dialog))
            {
                Assert.Equal(Color.Red, Find(dialog, "lblDeviceReferenceValue").ForeColor);
                Assert.Equal(Color.Black, Find(dialog, "lblDtmFirmwareVersionValue").ForeColor);
                // A slot code of 0 reads as None rather than a board name.
                Assert.Equal("None", Find(dialog, "lblDeviceSlotAValue").Text);
                Assert.False(Find(dialog, "pnlfwCompatibility").Visible);

                Click(dialog, "buttonNo");

                Assert.Equal(DialogBoxResult.Cancel, Answer(dialog));
            }
        }

        [Fact]
        public void SafetyBoxAsWarningHasOkAndCancel()
        {
            var dialog = new ModifyTopologySafetyDialogBox();
            // The first argument is null and only the style matters here: MsgWarning gives a
            // WARNING popup with a usable Cancel, while MsgInformation in the next test hides
            // Cancel.
            dialog.SetUserData(null, MsgStyle.MsgWarning);
            using (var window = Show(dialog))
            {
                // The cast throws InvalidCastException if the control with this name is not a
                // SafetyPopupControl.
                var popup = (SafetyPopupControl)Find(dialog, "safetyPopupControl");
                Assert.Equal(SafetyParams.eSafetyType.WARNING, popup.SafetyType);
                Assert.Equal(Resources.GetString("ModifyTitle"), popup.Title);
                Assert.Equal(Resources.GetString("ModifySafetyDialogBoxHeader"), dialog.StatementOfHazard);
                Assert.Equal(Resources.GetString("ModifySafetyDialogBoxMessage"), dialog.StatementOfAvoidance);
                Assert.Equal(Resources.GetString("ModifySafetyDialogBoxFailure"), dialog.StatementOfConsequence);
                var cancel = Find(dialog, "buttonCancel");
                Assert.True(cancel.Visible && cancel.Enabled);

                Click(dialog, "buttonCancel");

                Assert.Equal(DialogBoxResult.Cancel, Answer(dialog));
            }
        }

        [Fact]
        public void SafetyBoxAsInformationHasOkOnly()
        {
            var dialog = new ModifyTopologySafetyDialogBox();
            dialog.SetUserData(null, MsgStyle.MsgInformation);
            using (var window = Show(dialog))
            {
                Assert.False(Find(dialog, "buttonCancel").Visible);

                Click(dialog, "buttonOk");

                Assert.Equal(DialogBoxResult.Ok, Answer(dialog));
            }
        }

        [Fact]
        public void CompareResultListsTheDriveParametersThatDifferFromTheirFactoryValue()
        {
            // Setting ADD to 3 makes it differ from its factory value; NCD is left unchanged and
            // so must not appear among the rows.
            var host = TestSystem.Create();
            host.Set("MDL#DeviceParameters|CFG#RAM|PRM#ADD|ATB#Value", 3);
            // The kernel must be assigned before BuildLayout, which is expected to take the host's
            // parameter manager port as its DataSource.
            var compare = new AtsOptimumCompareResult { Kernel = host.Kernel };

            compare.BuildLayout("Starting");

            Assert.Same(host.DriveParameters.parameterManagerPort, compare.DataSource);
            // Each row becomes an array of its sub-item texts. Index 0 is the code, 2 is the
            // current value and 3 is the factory value; index 1 is not checked.
            var rows = compare.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>()
                .Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text).ToArray())
                .ToList();
            Assert.Contains(rows, row => row[0] == "ADD" && row[2] == "3" && row[3] == "0");
            Assert.DoesNotContain(rows, row => row[0] == "NCD");
        }

        /// <summary>The host's window around the panel, shown without a message loop.</summary>
        private static Form Show(Control panel)
        {
            // Sizing the form to the panel before docking it keeps the panel at its designed size
            // once Fill takes effect.
            var window = new Form { ClientSize = panel.Size };
            panel.Dock = DockStyle.Fill;
            window.Controls.Add(panel);
            // Visible on a child only reads true once its parent form is shown, so the visibility
            // assertions depend on this call. No message loop is run, and clicks are raised
            // directly instead.
            window.Show();
            return window;
        }

        /// <summary>
        /// Searches every nested control. Single throws if the name is missing or used twice, so a
        /// renamed control fails the test instead of being skipped.
        /// </summary>
        private static Control Find(Control dialog, string name) => dialog.Controls.Find(name, true).Single();

        /// <summary>
        /// PerformClick raises the button's Click handler synchronously, but only when the button
        /// can be selected, so a hidden or disabled button does nothing.
        /// </summary>
        private static void Click(Control dialog, string button) => ((Button)Find(dialog, button)).PerformClick();

        /// <summary>
        /// Result is expected to be an object array whose first element is the answer; any other
        /// Result makes the cast throw.
        /// </summary>
        private static object Answer(PSDialogBoxGeneric dialog) => ((object[])dialog.Result)[0];
    }
}
