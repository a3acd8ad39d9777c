/*
 * Shows a warning safety popup for a topology modification, with its title, hazard, avoidance and
 * consequence texts taken from resources and OK/Cancel buttons by default. SetUserData can
 * reconfigure the popup from the second user data item. An information style reduces it to a
 * single OK button, while a warning style restores OK/Cancel and makes the cancel button enabled
 * and visible. Any other style, a non-style value or fewer than two items leaves the constructor's
 * setup in place.
 */
using GUIDeviceLibrary.SafetyPopup;
using System.Windows.Forms;

namespace AtsOptimumSystemServices.Dialogs
{
    public class ModifyTopologySafetyDialogBox : GenericSafetyDialogBox
    {
        private System.ComponentModel.IContainer components;

        public ModifyTopologySafetyDialogBox()
            : base(DD.FM.Architecture.SafetyParams.eSafetyType.WARNING,
                   Properties.Resources.ModifyTitle,
                   DD.FM.Architecture.SafetyParams.ePopupButtonType.OK_CANCEL)
        {
            Title = " ";
            StatementOfHazard = Properties.Resources.ModifySafetyDialogBoxHeader;
            StatementOfAvoidance = Properties.Resources.ModifySafetyDialogBoxMessage;
            StatementOfConsequence = Properties.Resources.ModifySafetyDialogBoxFailure;

            // Designer setup runs after the statements are assigned and applies resources to both
            // the popup control and the form.
            this.InitializeComponent();
        }

        /// <summary>
        /// Permet d'envoyer des paramètres au Control utilisateur.
        /// </summary>
        /// <param name="userData"></param>
        public override void SetUserData(params object[] userData)
        {
            // All items are passed to the base first, and only the second item is inspected here.
            base.SetUserData(userData);

            DD.FM.MsgStyle msgStyle;

            if ((userData != null) && (userData.Length >= 2))
            {
                object msgStyleObj = userData[1];
                if (msgStyleObj is DD.FM.MsgStyle)
                {
                    msgStyle = (DD.FM.MsgStyle)msgStyleObj;
                    if (DD.FM.MsgStyle.MsgInformation == msgStyle)
                    {
                        // This dialogue is just an advisory message
                        safetyPopupControl.InitializeSafetyPopup(DD.FM.Architecture.SafetyParams.eSafetyType.WARNING,
                                                                 Properties.Resources.ModifyTitle,
                                                                 DD.FM.Architecture.SafetyParams.ePopupButtonType.OK);
                    }
                    else if (DD.FM.MsgStyle.MsgWarning == msgStyle)
                    {
                        safetyPopupControl.InitializeSafetyPopup(DD.FM.Architecture.SafetyParams.eSafetyType.WARNING,
                                                                 Properties.Resources.ModifyTitle,
                                                                 DD.FM.Architecture.SafetyParams.ePopupButtonType.OK_CANCEL);
                        // The cancel button is located by name, searching nested controls. If no
                        // control has that name, the popup keeps the state that
                        // InitializeSafetyPopup gave it.
                        Control[] controls = ((Control)safetyPopupControl).Controls.Find("buttonCancel", true);

                        if (controls.Length > 0)
                        {
                            controls[0].Enabled = true;
                            controls[0].Visible = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on an explicit dispose and only when one was
            // created.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModifyTopologySafetyDialogBox));
            this.SuspendLayout();
            // 
            // safetyPopupControl
            // 
            this.safetyPopupControl.PSBackColor.AttributeName = "";
            this.safetyPopupControl.PSBackColor.AttributeType = "";
            this.safetyPopupControl.PSBackColor.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.Get;
            this.safetyPopupControl.PSVisible.AttributeName = "";
            this.safetyPopupControl.PSVisible.AttributeType = "";
            this.safetyPopupControl.PSVisible.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.Get;
            this.safetyPopupControl.PSWidgetIdentifer.AttributeName = "";
            this.safetyPopupControl.PSWidgetIdentifer.AttributeType = "";
            this.safetyPopupControl.PSWidgetIdentifer.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.Get;
            resources.ApplyResources(this.safetyPopupControl, "safetyPopupControl");
            // 
            // ModifyTopologySafetyDialogBox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ModifyTopologySafetyDialogBox";
            // 
            // ModifyTopologySafetyDialogBox
            // 
            this.PSBackColor.AttributeName = "";
            this.PSBackColor.AttributeType = "";
            this.PSBackColor.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.Get;
            this.PSVisible.AttributeName = "";
            this.PSVisible.AttributeType = "";
            this.PSVisible.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.Get;
            this.PSWidgetIdentifer.AttributeName = "";
            this.PSWidgetIdentifer.AttributeType = "";
            this.PSWidgetIdentifer.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.Get;
            this.ResumeLayout(false);
        }
    }
}
