// Stand-in for the host's GUI library: the WinForms bases of the plug-in's dialogs and panels.
using System.Collections.Generic;
using System.Windows.Forms;
using ArchitectureLayer.Architecture;
using DD.FM.Architecture;
using GUILibraryInterfaces.Common.PropertyModel;
using GUILibraryInterfaces.DialogBox;
using ParametersManager.Architecture;

namespace GUILibraryInterfaces.Common.PropertyModel
{
    public enum OperationValue
    {
        None,
        Get,
        ModelWithAttributeName
    }

    /// <summary>Binds a property of a control to a model attribute.</summary>
    public class PSProperty
    {
        public string AttributeName { get; set; }
        public string AttributeType { get; set; }
        public OperationValue Operation { get; set; }
    }

    /// <summary>A control whose back colour, visibility and identifier the host can bind.</summary>
    public class PSUserControl : UserControl
    {
        public PSProperty PSBackColor { get; } = new PSProperty();
        public PSProperty PSVisible { get; } = new PSProperty();
        public PSProperty PSWidgetIdentifer { get; } = new PSProperty();
    }
}

namespace GUILibraryInterfaces.Common.ControlModel
{
    public class PSDialogBoxGeneric : PSUserControl
    {
        public object Result { get; } = new object[1];
        public string Title { get; set; }
        public bool Closed { get; private set; }

        public virtual void BuildLayout(string context)
        {
        }

        public void CloseDialogBox() => Closed = true;
    }

    public class PSDialogBoxStandard : PSDialogBoxGeneric
    {
        public DialogBoxStyle DialogBoxStyle { get; set; }

        public virtual void SetUserData(params object[] userData)
        {
        }
    }
}

namespace GUIDeviceLibrary.Compare
{
    public class CompareResult : PSUserControl
    {
        protected Kernel kernel;

        public Kernel Kernel
        {
            set { kernel = value; }
        }

        public IParametersManagerPort DataSource { get; private set; }
        public string ModelName { get; private set; }
        public string DisplayedData { get; private set; }
        public Dictionary<string, string> Filter { get; private set; }

        public virtual void BuildLayout(string context)
        {
        }

        public void SetDataSourcePM(IParametersManagerPort port, string modelName)
        {
            DataSource = port;
            ModelName = modelName;
        }

        public void SelectDisplayedData(string dataSet) => DisplayedData = dataSet;

        public void SetFilterData(Dictionary<string, string> filter) => Filter = filter;
    }
}

namespace GUIDeviceLibrary.SafetyPopup
{
    public class SafetyPopupControl : PSUserControl
    {
        public SafetyParams.eSafetyType SafetyType { get; private set; }
        public string Title { get; private set; }
        public SafetyParams.ePopupButtonType Buttons { get; private set; }

        public void InitializeSafetyPopup(SafetyParams.eSafetyType type, string title, SafetyParams.ePopupButtonType buttons)
        {
            SafetyType = type;
            Title = title;
            Buttons = buttons;
        }
    }

    public class GenericSafetyDialogBox : PSUserControl
    {
        protected SafetyPopupControl safetyPopupControl = new SafetyPopupControl();

        protected GenericSafetyDialogBox(SafetyParams.eSafetyType safetyType, string title, SafetyParams.ePopupButtonType buttons)
        {
            safetyPopupControl.InitializeSafetyPopup(safetyType, title, buttons);
            Controls.Add(safetyPopupControl);
        }

        public string Title { get; set; }
        public string StatementOfHazard { get; set; }
        public string StatementOfAvoidance { get; set; }
        public string StatementOfConsequence { get; set; }

        public virtual void SetUserData(params object[] userData)
        {
        }
    }
}
