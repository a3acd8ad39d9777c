/*
 * Shows a warning dialog with a message label and a single OK button, and reports the user's
 * choice through the first slot of the inherited Result array. BuildLayout first sets that slot to
 * DriveInFaultResultDialogBox.Cancel. The click handler then overwrites it and closes the dialog.
 * OnPaint draws a separator line above the button strip.
 */
using CommonDtmShared.HandlerUtilities;
using GUILibraryInterfaces.Common.ControlModel;
using GUILibraryInterfaces.Common.PropertyModel;
using GUILibraryInterfaces.DialogBox;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace AtsOptimumSystemServices.Dialogs
{
    public class DriveInCFF2FaultAskToContinueDialogBox : PSDialogBoxGeneric
    {
        private IContainer components;
        private Label deviceErrorLabel;
        private Button btnOk;
        private Panel panel1;
        private PictureBox pbInformationImage;

        public DriveInCFF2FaultAskToContinueDialogBox()
        {
            try
            {
                InitializeComponent();
                Dock = DockStyle.Fill;
            }
            catch (Exception ex)
            {
            }
        }

        public override void BuildLayout(string context)
        {
            base.BuildLayout(context);
            try
            {
                (Result as object[])[0] = DriveInFaultResultDialogBox.Cancel;
            }
            catch (Exception ex)
            {
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                base.OnPaint(e);
                ControlPaint.DrawBorder3D(e.Graphics, 0, Height - 50, Width, Height - 50, Border3DStyle.Etched, Border3DSide.Top);
            }
            catch (Exception ex)
            {
            }
        }

        private void btn_Click(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            // btnOk is the only control wired to this handler here, so a click stores
            // DialogBoxResult.Ok and then closes the dialog.
            if (btn != null)
            {
                (Result as object[])[0] = btn.Name == btnOk.Name ? DialogBoxResult.Ok : DialogBoxResult.Cancel;
                CloseDialogBox();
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

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(DriveInCFF2FaultAskToContinueDialogBox));
            deviceErrorLabel = new Label();
            btnOk = new Button();
            panel1 = new Panel();
            pbInformationImage = new PictureBox();
            panel1.SuspendLayout();
            ((ISupportInitialize)(pbInformationImage)).BeginInit();
            SuspendLayout();
            // 
            // deviceErrorLabel
            // 
            resources.ApplyResources(deviceErrorLabel, "deviceErrorLabel");
            deviceErrorLabel.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            deviceErrorLabel.Name = "deviceErrorLabel";
            // 
            // btnOk
            // 
            resources.ApplyResources(btnOk, "btnOk");
            btnOk.BackColor = System.Drawing.Color.White;
            btnOk.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            btnOk.Name = "btnOk";
            btnOk.UseVisualStyleBackColor = false;
            btnOk.Click += btn_Click;
            // 
            // panel1
            // 
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Controls.Add(btnOk);
            resources.ApplyResources(panel1, "panel1");
            panel1.Name = "panel1";
            // 
            // pbInformationImage
            // 
            pbInformationImage.Image = global::AtsOptimumSystemServices.Properties.Resources.Warning_New;
            resources.ApplyResources(pbInformationImage, "pbInformationImage");
            pbInformationImage.Name = "pbInformationImage";
            pbInformationImage.TabStop = false;
            // 
            // DriveInCFF2FaultAskToContinueDialogBox
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            BackColor = System.Drawing.Color.White;
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(pbInformationImage);
            Controls.Add(panel1);
            Controls.Add(deviceErrorLabel);
            Name = "DriveInCFF2FaultAskToContinueDialogBox";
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
            panel1.ResumeLayout(false);
            ((ISupportInitialize)(pbInformationImage)).EndInit();
            ResumeLayout(false);
        }
    }
}
