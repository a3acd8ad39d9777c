// Stand-in for the host's function manager and its panels: message boxes are recorded, and each
// panel the plug-in asks for by id is answered from the answer the caller set for that id (the
// user's answer in a run or a test); a panel with no answer returns null, as when no panel shows.
using System.Collections.Generic;
using System.Linq;
using DD.FM;

namespace DD.FM
{
    public enum MsgIco
    {
        MsgNone,
        Warning,
        WARNING = Warning,
        msgiWarning = Warning,
        Information,
        msgiInformation = Information,
        Exclamation
    }

    public enum MsgStyle
    {
        Simple,
        UseIcon,
        OK,
        MsgOk = OK,
        msgsOk = OK,
        YES_NO,
        MsgInformation,
        MsgWarning
    }

    public enum MsgBt
    {
        None,
        OK,
        Ok = OK,
        msgbtOk = OK,
        BtOk = OK,
        YES,
        NO
    }

    public interface IMessage
    {
        MsgIco Icon { get; }
        MsgStyle Style { get; }
        MsgBt Buttons { get; }
        string Title { get; }
    }

    public class MsgConf : IMessage
    {
        public MsgConf(MsgIco icon, MsgStyle style, MsgBt buttons, string title)
        {
            Icon = icon;
            Style = style;
            Buttons = buttons;
            Title = title;
        }

        public MsgIco Icon { get; }
        public MsgStyle Style { get; }
        public MsgBt Buttons { get; }
        public string Title { get; }
    }
}

namespace DD.FM.Architecture
{
    /// <summary>What a safety popup shows.</summary>
    public class SafetyParams
    {
        public enum eSafetyType
        {
            DANGER,
            WARNING,
            CAUTION,
            NOTICE
        }

        public enum ePopupButtonType
        {
            OK,
            OK_CANCEL,
            Continue
        }

        /// <summary>The stand-in host shows the type, title and hazard of the popup it is asked for.</summary>
        public SafetyParams(eSafetyType type, string title, ePopupButtonType buttons, string hazard, string avoidance, string consequence, string help)
        {
            Type = type;
            Title = title;
            Hazard = hazard;
        }

        public eSafetyType Type { get; }
        public string Title { get; }
        public string Hazard { get; }

        public override string ToString() => Type + " " + Title + ": " + Hazard;
    }

    public class FunctionsManagerBrick
    {
        /// <summary>The answer of the user for each panel id; "MessageBox" answers question boxes.</summary>
        public Dictionary<string, object> Answers { get; } = new Dictionary<string, object>();

        /// <summary>Every message box and panel shown, in order.</summary>
        public List<string> Shown { get; } = new List<string>();

        /// <summary>A question box (YES_NO) returns the MessageBox answer; any other box has only OK.</summary>
        public MsgBt DisplayMessageDialogBox(IMessage message, List<string> lines)
        {
            Shown.Add("Message " + message.Icon + " " + message.Title + ": " + string.Join(" / ", lines ?? new List<string>()));
            if (message.Style != MsgStyle.YES_NO)
            {
                return MsgBt.OK;
            }
            return Answers.TryGetValue("MessageBox", out var answer) && answer is MsgBt button ? button : MsgBt.None;
        }

        public object[] DisplayComplexDialogBox(string panelId, params object[] userData) => ShowPanel(panelId, userData);

        public object[] DisplayComplexDialogBoxNoBorder(string panelId, params object[] userData) => ShowPanel(panelId, userData);

        /// <summary>The panel's result: the user's answer followed by the data it was shown.</summary>
        private object[] ShowPanel(string panelId, object[] userData)
        {
            var data = userData ?? new object[0];
            Shown.Add("Panel " + panelId + "(" + string.Join(", ", data.Select(d => d?.ToString())) + ")");
            return Answers.TryGetValue(panelId, out var answer) ? new[] { answer }.Concat(data).ToArray() : null;
        }
    }
}

namespace GUILibraryInterfaces.DialogBox
{
    public enum DialogBoxResult
    {
        Ok,
        OK = Ok,
        Cancel
    }

    public enum DialogBoxStyle
    {
        Ok,
        YesNo
    }
}
