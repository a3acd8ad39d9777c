/*
 * Shows a yes/no dialog that places the DTM-side topology (reference, firmware version, slot A
 * option board) beside the device-side values and marks each differing pair in red. The
 * constructor must build the controls first, because SetUserData writes into the labels that
 * InitializeComponent creates. SetUserData fills both columns and turns slot A codes into display
 * names through a lookup table. It reveals a firmware notice when the device's two firmware values
 * differ, then calls UpdateForeColor to color each row.
 */
using GUILibraryInterfaces.Common.ControlModel;
using GUILibraryInterfaces.Common.PropertyModel;
using GUILibraryInterfaces.DialogBox;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AtsOptimumSystemServices.Dialogs
{
    public class ModifyTopologyMismatch : PSDialogBoxStandard
    {
        /// <summary>
        /// Display text used for option board code 135 in place of that code's dictionary entry.
        /// </summary>
        private const string EipMbTcp = "EtherNet / IP - ModbusTCP";
        private const string slotADefaultValue = "135";

        private IContainer components;
        private Label label1;
        private GroupBox gpBoxDeviceInfo;
        private Label lblDeviceSlotA;
        private Label lblDeviceFirmware;
        private Label lblDeviceReference;
        private GroupBox gpBoxDtmInfo;
        private Label lblDtmSlotA;
        private Label lblDtmReference;
        private Label lblDtmFirmware;
        private Label lblTopologyModifyQuestion;
        private PictureBox pbInformationImage;
        private Label lblfwComaptibility;
        private Label lblDtmReferencValue;
        private Label lblDtmSlotAValue;
        private Label lblDtmFirmwareVersionValue;
        private Label lblDeviceFirmwareVersionValue;
        private Label lblDeviceReferenceValue;
        private Label lblDeviceSlotAValue;
        private Panel pnlfwCompatibility;

        /// <summary>
        /// Maps slot A option board codes, held as strings, to display names. A code that is not
        /// listed leaves the slot A label with its designer text.
        /// </summary>
        private readonly Dictionary<string, string> _optionBoardInfo = new Dictionary<string, string>()
        {
          {"0", "None"},
          {"130", "CANopen Daisy Chain"},
          {"131", "CANopen Open Terminal"},
          {"17", "CANopen Sub-D9"},
          {"18", "DeviceNet"},
          {"133", "Digital and analogic I/O Module"},
          {"135", "EtherNet/IP - ModbusTCP"},
          {"134", "Output relay module"},
          {"15", "Profibus DPV1"},
          {"40", "Profinet"},
          {"1", "Unknown"}
        };

        public ModifyTopologyMismatch()
        {
            InitializeComponent();

        }

        public override void SetUserData(params object[] userData)
        {
            base.SetUserData(userData);
            // userData[0] is the DTM-side data and userData[1] is the device-side data. If either
            // is missing or is not a TopologyInformation, no label changes.
            if ((userData != null) && (userData.Length >= 2))
            {
                var dtmDataInfo = userData[0] as TopologyInformation;
                if (dtmDataInfo != null)
                {
                    var deviceDataInfo = userData[1] as TopologyInformation;
                    if (deviceDataInfo != null)
                    {
                        lblDtmReferencValue.Text = dtmDataInfo.Reference;
                        lblDtmFirmwareVersionValue.Text = dtmDataInfo.FirmwareVersion;
                        bool check;
                        string outValue;

                        check = _optionBoardInfo.TryGetValue(dtmDataInfo.SlotA, out outValue);
                        // For example, SlotA "135" shows EipMbTcp rather than its dictionary text.
                        if (check) lblDtmSlotAValue.Text = dtmDataInfo.SlotA.Equals(slotADefaultValue) ? EipMbTcp : outValue;

                        lblDeviceReferenceValue.Text = deviceDataInfo.Reference;
                        // The device row shows FWToUpdate, not FirmwareVersion. When the two
                        // differ, the compatibility notice is made visible and names both values.
                        if (deviceDataInfo.FirmwareVersion != deviceDataInfo.FWToUpdate)
                        {
                            pnlfwCompatibility.Visible = true;
                            // The label's designer text is the format template: {0} receives
                            // FWToUpdate and {1} receives FirmwareVersion. Once the text is
                            // replaced, no template remains for a later call.
                            lblfwComaptibility.Text = string.Format(lblfwComaptibility.Text, deviceDataInfo.FWToUpdate, deviceDataInfo.FirmwareVersion);
                        }
                        lblDeviceFirmwareVersionValue.Text = deviceDataInfo.FWToUpdate;
                        check = _optionBoardInfo.TryGetValue(deviceDataInfo.SlotA, out outValue);
                        if (check) lblDeviceSlotAValue.Text = deviceDataInfo.SlotA.Equals(slotADefaultValue) ? EipMbTcp : outValue;

                        //Update text color
                        UpdateForeColor(dtmDataInfo, deviceDataInfo);


                    }
                }
            }

        }

        /// <summary>
        /// Colors each pair of value labels black when the DTM and the device agree and red when
        /// they differ. It compares reference with reference, the DTM FirmwareVersion with the
        /// device FWToUpdate, and the raw slot A codes rather than their display names; with SlotA
        /// "40" against "135", both slot labels turn red.
        /// </summary>
        private void UpdateForeColor(TopologyInformation dtmDataInfo, TopologyInformation deviceDataInfo)
        {
            if (dtmDataInfo != null && deviceDataInfo != null)
            {
                if (dtmDataInfo.Reference == deviceDataInfo.Reference)
                {
                    lblDtmReferencValue.ForeColor = Color.Black;
                    lblDeviceReferenceValue.ForeColor = Color.Black;
                }
                else
                {
                    lblDtmReferencValue.ForeColor = Color.Red;
                    lblDeviceReferenceValue.ForeColor = Color.Red;
                }
                if (dtmDataInfo.FirmwareVersion == deviceDataInfo.FWToUpdate)
                {
                    lblDtmFirmwareVersionValue.ForeColor = Color.Black;
                    lblDeviceFirmwareVersionValue.ForeColor = Color.Black;
                }
                else
                {
                    lblDtmFirmwareVersionValue.ForeColor = Color.Red;
                    lblDeviceFirmwareVersionValue.ForeColor = Color.Red;
                }
                if (String.Equals(dtmDataInfo.SlotA, deviceDataInfo.SlotA))
                {
                    lblDtmSlotAValue.ForeColor = Color.Black;
                    lblDeviceSlotAValue.ForeColor = Color.Black;
                }
                else
                {
                    lblDtmSlotAValue.ForeColor = Color.Red;
                    lblDeviceSlotAValue.ForeColor = Color.Red;
                }
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The final SetChildIndex calls each move a control to index 0, so the last one moved,
        /// pnlfwCompatibility, ends up frontmost.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ModifyTopologyMismatch));
            label1 = new Label();
            gpBoxDeviceInfo = new GroupBox();
            lblDeviceSlotAValue = new Label();
            lblDeviceFirmwareVersionValue = new Label();
            lblDeviceReferenceValue = new Label();
            lblDeviceSlotA = new Label();
            lblDeviceFirmware = new Label();
            lblDeviceReference = new Label();
            gpBoxDtmInfo = new GroupBox();
            lblDtmSlotAValue = new Label();
            lblDtmFirmwareVersionValue = new Label();
            lblDtmReferencValue = new Label();
            lblDtmSlotA = new Label();
            lblDtmReference = new Label();
            lblDtmFirmware = new Label();
            lblTopologyModifyQuestion = new Label();
            pbInformationImage = new PictureBox();
            lblfwComaptibility = new Label();
            pnlfwCompatibility = new Panel();
            gpBoxDeviceInfo.SuspendLayout();
            gpBoxDtmInfo.SuspendLayout();
            ((ISupportInitialize)(pbInformationImage)).BeginInit();
            pnlfwCompatibility.SuspendLayout();
            SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.ForeColor = Color.FromArgb(51, 51, 51);
            label1.Name = "label1";
            // 
            // gpBoxDeviceInfo
            // 
            gpBoxDeviceInfo.Controls.Add(lblDeviceSlotAValue);
            gpBoxDeviceInfo.Controls.Add(lblDeviceFirmwareVersionValue);
            gpBoxDeviceInfo.Controls.Add(lblDeviceReferenceValue);
            gpBoxDeviceInfo.Controls.Add(lblDeviceSlotA);
            gpBoxDeviceInfo.Controls.Add(lblDeviceFirmware);
            gpBoxDeviceInfo.Controls.Add(lblDeviceReference);
            resources.ApplyResources(gpBoxDeviceInfo, "gpBoxDeviceInfo");
            gpBoxDeviceInfo.ForeColor = Color.FromArgb(51, 51, 51);
            gpBoxDeviceInfo.Name = "gpBoxDeviceInfo";
            gpBoxDeviceInfo.TabStop = false;
            // 
            // lblDeviceSlotAValue
            // 
            resources.ApplyResources(lblDeviceSlotAValue, "lblDeviceSlotAValue");
            lblDeviceSlotAValue.ForeColor = Color.FromArgb(51, 51, 51);
            lblDeviceSlotAValue.Name = "lblDeviceSlotAValue";
            // 
            // lblDeviceFirmwareVersionValue
            // 
            resources.ApplyResources(lblDeviceFirmwareVersionValue, "lblDeviceFirmwareVersionValue");
            lblDeviceFirmwareVersionValue.ForeColor = Color.FromArgb(51, 51, 51);
            lblDeviceFirmwareVersionValue.Name = "lblDeviceFirmwareVersionValue";
            // 
            // lblDeviceReferenceValue
            // 
            resources.ApplyResources(lblDeviceReferenceValue, "lblDeviceReferenceValue");
            lblDeviceReferenceValue.ForeColor = Color.FromArgb(51, 51, 51);
            lblDeviceReferenceValue.Name = "lblDeviceReferenceValue";
            // 
            // lblDeviceSlotA
            // 
            resources.ApplyResources(lblDeviceSlotA, "lblDeviceSlotA");
            lblDeviceSlotA.ForeColor = Color.FromArgb(51, 51, 51);
            lblDeviceSlotA.Name = "lblDeviceSlotA";
            // 
            // lblDeviceFirmware
            // 
            resources.ApplyResources(lblDeviceFirmware, "lblDeviceFirmware");
            lblDeviceFirmware.ForeColor = Color.FromArgb(51, 51, 51);
            lblDeviceFirmware.Name = "lblDeviceFirmware";
            // 
            // lblDeviceReference
            // 
            resources.ApplyResources(lblDeviceReference, "lblDeviceReference");
            lblDeviceReference.ForeColor = Color.FromArgb(51, 51, 51);
            lblDeviceReference.Name = "lblDeviceReference";
            // 
            // gpBoxDtmInfo
            // 
            gpBoxDtmInfo.Controls.Add(lblDtmSlotAValue);
            gpBoxDtmInfo.Controls.Add(lblDtmFirmwareVersionValue);
            gpBoxDtmInfo.Controls.Add(lblDtmReferencValue);
            gpBoxDtmInfo.Controls.Add(lblDtmSlotA);
            gpBoxDtmInfo.Controls.Add(lblDtmReference);
            gpBoxDtmInfo.Controls.Add(lblDtmFirmware);
            resources.ApplyResources(gpBoxDtmInfo, "gpBoxDtmInfo");
            gpBoxDtmInfo.ForeColor = Color.FromArgb(51, 51, 51);
            gpBoxDtmInfo.Name = "gpBoxDtmInfo";
            gpBoxDtmInfo.TabStop = false;
            // 
            // lblDtmSlotAValue
            // 
            resources.ApplyResources(lblDtmSlotAValue, "lblDtmSlotAValue");
            lblDtmSlotAValue.ForeColor = Color.FromArgb(51, 51, 51);
            lblDtmSlotAValue.Name = "lblDtmSlotAValue";
            // 
            // lblDtmFirmwareVersionValue
            // 
            resources.ApplyResources(lblDtmFirmwareVersionValue, "lblDtmFirmwareVersionValue");
            lblDtmFirmwareVersionValue.ForeColor = Color.FromArgb(51, 51, 51);
            lblDtmFirmwareVersionValue.Name = "lblDtmFirmwareVersionValue";
            // 
            // lblDtmReferencValue
            // 
            resources.ApplyResources(lblDtmReferencValue, "lblDtmReferencValue");
            lblDtmReferencValue.ForeColor = Color.FromArgb(51, 51, 51);
            lblDtmReferencValue.Name = "lblDtmReferencValue";
            // 
            // lblDtmSlotA
            // 
            resources.ApplyResources(lblDtmSlotA, "lblDtmSlotA");
            lblDtmSlotA.ForeColor = Color.FromArgb(51, 51, 51);
            lblDtmSlotA.Name = "lblDtmSlotA";
            // 
            // lblDtmReference
            // 
            resources.ApplyResources(lblDtmReference, "lblDtmReference");
            lblDtmReference.ForeColor = Color.FromArgb(51, 51, 51);
            lblDtmReference.Name = "lblDtmReference";
            // 
            // lblDtmFirmware
            // 
            resources.ApplyResources(lblDtmFirmware, "lblDtmFirmware");
            lblDtmFirmware.ForeColor = Color.FromArgb(51, 51, 51);
            lblDtmFirmware.Name = "lblDtmFirmware";
            // 
            // lblTopologyModifyQuestion
            // 
            resources.ApplyResources(lblTopologyModifyQuestion, "lblTopologyModifyQuestion");
            lblTopologyModifyQuestion.ForeColor = Color.FromArgb(51, 51, 51);
            lblTopologyModifyQuestion.Name = "lblTopologyModifyQuestion";
            // 
            // pbInformationImage
            // 
            pbInformationImage.Image = global::AtsOptimumSystemServices.Properties.Resources.Warning_New;
            resources.ApplyResources(pbInformationImage, "pbInformationImage");
            pbInformationImage.Name = "pbInformationImage";
            pbInformationImage.TabStop = false;
            // 
            // lblfwComaptibility
            // 
            resources.ApplyResources(lblfwComaptibility, "lblfwComaptibility");
            lblfwComaptibility.ForeColor = Color.FromArgb(51, 51, 51);
            lblfwComaptibility.Name = "lblfwComaptibility";
            // 
            // pnlfwCompatibility
            // 
            pnlfwCompatibility.Controls.Add(pbInformationImage);
            pnlfwCompatibility.Controls.Add(lblfwComaptibility);
            resources.ApplyResources(pnlfwCompatibility, "pnlfwCompatibility");
            pnlfwCompatibility.Name = "pnlfwCompatibility";
            // 
            // ModifyTopologyMismatch
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            BackColor = Color.White;
            Controls.Add(pnlfwCompatibility);
            Controls.Add(lblTopologyModifyQuestion);
            Controls.Add(gpBoxDeviceInfo);
            Controls.Add(gpBoxDtmInfo);
            Controls.Add(label1);
            DialogBoxStyle = DialogBoxStyle.YesNo;
            Name = "ModifyTopologyMismatch";
            PSBackColor.AttributeName = "";
            PSBackColor.AttributeType = "";
            PSBackColor.Operation = OperationValue.None;
            PSVisible.AttributeName = "";
            PSVisible.AttributeType = "";
            PSVisible.Operation = OperationValue.None;
            PSWidgetIdentifer.AttributeName = "";
            PSWidgetIdentifer.AttributeType = "";
            PSWidgetIdentifer.Operation = OperationValue.None;
            resources.ApplyResources(this, "$this");
            Controls.SetChildIndex(label1, 0);
            Controls.SetChildIndex(gpBoxDtmInfo, 0);
            Controls.SetChildIndex(gpBoxDeviceInfo, 0);
            Controls.SetChildIndex(lblTopologyModifyQuestion, 0);
            Controls.SetChildIndex(pnlfwCompatibility, 0);
            gpBoxDeviceInfo.ResumeLayout(false);
            gpBoxDeviceInfo.PerformLayout();
            gpBoxDtmInfo.ResumeLayout(false);
            gpBoxDtmInfo.PerformLayout();
            ((ISupportInitialize)(pbInformationImage)).EndInit();
            pnlfwCompatibility.ResumeLayout(false);
            pnlfwCompatibility.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

    }
}
