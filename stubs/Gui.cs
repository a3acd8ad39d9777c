// Stand-in for the host's GUI library: the WinForms bases of the plug-in's dialogs and panels. They
// do the host's part only: the result slot, the window title, the standard box's buttons, the safety
// popup and the compare list over a parameter model.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ArchitectureLayer.Architecture;
using DD.FM.Architecture;
using GUILibraryInterfaces.Common.ControlModel;
using GUILibraryInterfaces.Common.PropertyModel;
using GUILibraryInterfaces.DialogBox;
using ParametersManager.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Parameters;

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
    /// <summary>
    /// A panel the host shows as a dialog box in its own window: the window takes the Title, the
    /// user's answer goes in Result[0], and CloseDialogBox closes the window.
    /// </summary>
    public class PSDialogBoxGeneric : PSUserControl
    {
        public object Result { get; } = new object[1];
        public string Title { get; set; }
        public bool Closed { get; private set; }

        /// <summary>Called by the host once the panel is built, before it is shown.</summary>
        public virtual void BuildLayout(string context)
        {
        }

        /// <summary>The data the caller shows the panel with, given after BuildLayout.</summary>
        public virtual void SetUserData(params object[] userData)
        {
        }

        public void CloseDialogBox()
        {
            Closed = true;
            FindForm()?.Close();
        }
    }

    /// <summary>A dialog box with the host's button strip under the panel, chosen by DialogBoxStyle.</summary>
    public class PSDialogBoxStandard : PSDialogBoxGeneric
    {
        private readonly FlowLayoutPanel _buttonStrip = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            Height = 40,
            FlowDirection = FlowDirection.RightToLeft,
            Padding = new Padding(6)
        };
        private DialogBoxStyle _dialogBoxStyle;

        public PSDialogBoxStandard()
        {
            Controls.Add(_buttonStrip);
            DialogBoxStyle = DialogBoxStyle.Ok;
        }

        /// <summary>
        /// OK, or Yes and No. A button puts its answer in Result[0] and closes the box: OK and Yes
        /// answer Ok, No answers Cancel.
        /// </summary>
        public DialogBoxStyle DialogBoxStyle
        {
            get
            {
                return _dialogBoxStyle;
            }
            set
            {
                _dialogBoxStyle = value;
                while (_buttonStrip.Controls.Count > 0)
                {
                    _buttonStrip.Controls[0].Dispose();
                }
                // The strip fills from the right: the last button added is the leftmost.
                switch (value)
                {
                    case DialogBoxStyle.YesNo:
                        AddButton("buttonNo", "No", DialogBoxResult.Cancel);
                        AddButton("buttonYes", "Yes", DialogBoxResult.Ok);
                        break;
                    default:
                        AddButton("buttonOk", "OK", DialogBoxResult.Ok);
                        break;
                }
            }
        }

        private void AddButton(string name, string text, DialogBoxResult answer)
        {
            var button = new Button { Name = name, Text = text, BackColor = Color.White, UseVisualStyleBackColor = false };
            button.Click += (sender, e) =>
            {
                ((object[])Result)[0] = answer;
                CloseDialogBox();
            };
            _buttonStrip.Controls.Add(button);
        }
    }
}

namespace GUIDeviceLibrary.Compare
{
    /// <summary>
    /// Lists the parameters of a model: code, label, value and factory value. The panel sets the
    /// data source, the data set (AllParameters: every parameter of the model) and the filter
    /// (IsDifferentFromValue = True: the parameters whose value differs from their factory value,
    /// False: those whose value equals it); the list follows each of them.
    /// </summary>
    public class CompareResult : PSUserControl
    {
        private const string AllParameters = "AllParameters";
        private const string IsDifferentFromValue = "IsDifferentFromValue";

        protected Kernel kernel;
        private readonly ListView _parameters = new ListView
        {
            Dock = DockStyle.Fill,
            View = View.Details,
            FullRowSelect = true,
            GridLines = true
        };

        public CompareResult()
        {
            _parameters.Columns.Add("Code", 90);
            _parameters.Columns.Add("Label", 220);
            _parameters.Columns.Add("Value", 100);
            _parameters.Columns.Add("Factory value", 100);
            Controls.Add(_parameters);
        }

        /// <summary>Given by the panel container before BuildLayout.</summary>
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
            ListParameters();
        }

        public void SelectDisplayedData(string dataSet)
        {
            DisplayedData = dataSet;
            ListParameters();
        }

        public void SetFilterData(Dictionary<string, string> filter)
        {
            Filter = filter;
            ListParameters();
        }

        private void ListParameters()
        {
            _parameters.Items.Clear();
            var model = DataSource?.GetElement("MDL#" + ModelName) as Element;
            if (model == null || DisplayedData != AllParameters)
            {
                return;
            }
            foreach (var parameter in ParametersOf(model).Where(Shown))
            {
                _parameters.Items.Add(new ListViewItem(new[]
                {
                    parameter.Id,
                    parameter.GetAttribute("LongLabel")?.AsString() ?? string.Empty,
                    parameter.GetAttribute("Value")?.AsDisplayedValue() ?? string.Empty,
                    parameter.GetAttribute("FactoryValue")?.AsDisplayedValue() ?? string.Empty
                }));
            }
        }

        private static IEnumerable<IParameter> ParametersOf(Element element) =>
            element.Children.SelectMany(child => child is IParameter parameter ? new[] { parameter } : ParametersOf(child));

        /// <summary>Under the IsDifferentFromValue filter a parameter without a value or a factory value is not shown.</summary>
        private bool Shown(IParameter parameter)
        {
            string wanted;
            if (Filter == null || !Filter.TryGetValue(IsDifferentFromValue, out wanted))
            {
                return true;
            }
            var value = parameter.GetAttribute("Value");
            var factoryValue = parameter.GetAttribute("FactoryValue");
            return value != null && factoryValue != null
                && (value.AsDisplayedValue() != factoryValue.AsDisplayedValue()) == bool.Parse(wanted);
        }
    }
}

namespace GUIDeviceLibrary.SafetyPopup
{
    /// <summary>
    /// A safety message: the signal word on its colour, the title, the statements of hazard,
    /// avoidance and consequence, and the buttons (buttonOk, and buttonCancel for OK_CANCEL).
    /// </summary>
    public class SafetyPopupControl : PSUserControl
    {
        private readonly Label _signalWord = NewLabel(30, true);
        private readonly Label _title = NewLabel(28, true);
        private readonly Label _hazard = NewLabel(44, true);
        private readonly Label _avoidance = NewLabel(52, false);
        private readonly Label _consequence = NewLabel(52, false);
        private readonly Button _buttonOk = new Button { Name = "buttonOk", Anchor = AnchorStyles.Top | AnchorStyles.Right };
        private readonly Button _buttonCancel = new Button { Name = "buttonCancel", Text = "Cancel", Anchor = AnchorStyles.Top | AnchorStyles.Right };

        public SafetyPopupControl()
        {
            BackColor = Color.White;
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            _buttonCancel.Location = new Point(buttons.Width - 86, 8);
            _buttonOk.Top = 8;
            buttons.Controls.Add(_buttonOk);
            buttons.Controls.Add(_buttonCancel);
            _buttonOk.Click += (sender, e) => ButtonClicked?.Invoke(this, DialogBoxResult.Ok);
            _buttonCancel.Click += (sender, e) => ButtonClicked?.Invoke(this, DialogBoxResult.Cancel);
            // Docked controls stack from the last added, so the top line is added last.
            Controls.Add(_consequence);
            Controls.Add(_avoidance);
            Controls.Add(_hazard);
            Controls.Add(_title);
            Controls.Add(_signalWord);
            Controls.Add(buttons);
        }

        /// <summary>A button of the popup was clicked: Ok for OK (or Continue), Cancel for Cancel.</summary>
        public event EventHandler<DialogBoxResult> ButtonClicked;

        public SafetyParams.eSafetyType SafetyType { get; private set; }
        public string Title { get; private set; }

        public string StatementOfHazard
        {
            get { return _hazard.Text; }
            set { _hazard.Text = value; }
        }

        public string StatementOfAvoidance
        {
            get { return _avoidance.Text; }
            set { _avoidance.Text = value; }
        }

        public string StatementOfConsequence
        {
            get { return _consequence.Text; }
            set { _consequence.Text = value; }
        }

        public void InitializeSafetyPopup(SafetyParams.eSafetyType type, string title, SafetyParams.ePopupButtonType buttons)
        {
            SafetyType = type;
            Title = title;
            _signalWord.Text = type.ToString();
            _signalWord.BackColor = type == SafetyParams.eSafetyType.DANGER ? Color.Red
                : type == SafetyParams.eSafetyType.WARNING ? Color.Orange
                : type == SafetyParams.eSafetyType.CAUTION ? Color.Yellow
                : Color.SteelBlue;
            _title.Text = title;
            _buttonOk.Text = buttons == SafetyParams.ePopupButtonType.Continue ? "Continue" : "OK";
            var withCancel = buttons == SafetyParams.ePopupButtonType.OK_CANCEL;
            _buttonCancel.Enabled = _buttonCancel.Visible = withCancel;
            // Without Cancel, OK takes its place at the right.
            _buttonOk.Left = withCancel ? _buttonCancel.Left - 86 : _buttonCancel.Left;
        }

        private static Label NewLabel(int height, bool bold) => new Label
        {
            Dock = DockStyle.Top,
            Height = height,
            Padding = new Padding(8, 4, 8, 4),
            ForeColor = Color.FromArgb(51, 51, 51),
            Font = new Font(Control.DefaultFont, bold ? FontStyle.Bold : FontStyle.Regular)
        };
    }

    /// <summary>
    /// A dialog box that is one safety popup. The popup's buttons put Ok or Cancel in Result[0] and
    /// close the box.
    /// </summary>
    public class GenericSafetyDialogBox : PSDialogBoxGeneric
    {
        protected SafetyPopupControl safetyPopupControl = new SafetyPopupControl();

        protected GenericSafetyDialogBox(SafetyParams.eSafetyType safetyType, string title, SafetyParams.ePopupButtonType buttons)
        {
            safetyPopupControl.Name = "safetyPopupControl";
            safetyPopupControl.Dock = DockStyle.Fill;
            safetyPopupControl.InitializeSafetyPopup(safetyType, title, buttons);
            safetyPopupControl.ButtonClicked += (sender, answer) =>
            {
                ((object[])Result)[0] = answer;
                CloseDialogBox();
            };
            Controls.Add(safetyPopupControl);
        }

        public string StatementOfHazard
        {
            get { return safetyPopupControl.StatementOfHazard; }
            set { safetyPopupControl.StatementOfHazard = value; }
        }

        public string StatementOfAvoidance
        {
            get { return safetyPopupControl.StatementOfAvoidance; }
            set { safetyPopupControl.StatementOfAvoidance = value; }
        }

        public string StatementOfConsequence
        {
            get { return safetyPopupControl.StatementOfConsequence; }
            set { safetyPopupControl.StatementOfConsequence = value; }
        }
    }
}
