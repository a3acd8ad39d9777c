using CommonDtmShared.HandlerUtilities;
using GUILibraryInterfaces.Common.ControlModel;
using GUILibraryInterfaces.Common.PropertyModel;
using GUILibraryInterfaces.DialogBox;
using System;
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;

namespace AtsOptimumSystemServices.Dialogs
{
    /// <summary>
    /// Drive Is In Fault - asks the user if he wants to continue and do not update the current file
    /// </summary>
    public class DriveInFaultAskToContinueDialogBox : PSDialogBoxGeneric
    {
        private IContainer components;
        private Label label2;
        private Label label1;
        private Button btnCancel;
        private Button btnResetToFactory;
        private Panel panel1;
        private PictureBox pbInformationImage;
        /// <summary>
        /// Creates a new instance of the DriveInFaultAskToContinueDialogBox class
        /// </summary>
        public DriveInFaultAskToContinueDialogBox()
        {
            try
            {
                InitializeComponent();
                Dock = DockStyle.Fill;
                Title = Properties.Resources.DriveInError;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds the layout of the DialogBox
        /// </summary>
        public override void BuildLayout(string context)
        {
            base.BuildLayout(context);
            // Result is expected to be an object[] with at least one slot. Otherwise the cast
            // yields null, and the write throws inside this try.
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
            // Buttons are told apart by reference, so any sender other than btnResetToFactory,
            // including btnCancel, results in Cancel.
            if(sender == btnResetToFactory)
            {
                (Result as object[])[0] = DriveInFaultResultDialogBox.ResetToFactory;
            }
            else
            {
                (Result as object[])[0] = DriveInFaultResultDialogBox.Cancel;
            }
            CloseDialogBox();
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
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(DriveInFaultAskToContinueDialogBox));
            label2 = new Label();
            label1 = new Label();
            btnCancel = new Button();
            btnResetToFactory = new Button();
            panel1 = new Panel();
            pbInformationImage = new PictureBox();
            panel1.SuspendLayout();
            ((ISupportInitialize)(pbInformationImage)).BeginInit();
            SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            label1.Name = "label1";
            // 
            // btnCancel
            // 
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.BackColor = System.Drawing.Color.White;
            btnCancel.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = false;
            btnCancel.Click += btn_Click;
            // 
            // btnResetToFactory
            // 
            resources.ApplyResources(btnResetToFactory, "btnResetToFactory");
            btnResetToFactory.BackColor = System.Drawing.Color.White;
            btnResetToFactory.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            btnResetToFactory.Name = "btnResetToFactory";
            btnResetToFactory.UseVisualStyleBackColor = false;
            btnResetToFactory.Click += btn_Click;
            // 
            // panel1
            // 
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Controls.Add(btnResetToFactory);
            panel1.Controls.Add(btnCancel);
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
            // DriveInFaultAskToContinueDialogBox
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            BackColor = System.Drawing.Color.White;
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(pbInformationImage);
            Controls.Add(panel1);
            Controls.Add(label2);
            Controls.Add(label1);
            Name = "DriveInFaultAskToContinueDialogBox";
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
