// Stand-in for the drive and for the host's protocol manager that talks to it. The drive is a plain
// text file (see StandInDrive); it answers the communication services the plug-in calls and computes
// nothing the plug-in should compute.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DriveTransportServices.DriveTransportTypes;
using FMP.FileTransfert;

namespace DriveTransportServices.DriveTransportTypes
{
    public class ReadObjectResult
    {
        public byte[] value;
    }

    public class ReadParamResult
    {
        public uint value;
    }
}

namespace FMP.FileTransfert
{
    public class FileTransferArgs
    {
        public string FileOpenMode { get; set; }
        public string FilePath { get; set; }
        public bool OperationAborted { get; set; }
        public byte[] DataToTransfer { get; set; }
    }
}

namespace DD.ProtMgr.Architecture
{
    /// <summary>
    /// A drive read from a text file, one setting a line ("#" starts a comment):
    /// <c>object.ID = bytes</c> where bytes are two-digit hex bytes and "quoted ASCII" in any order;
    /// <c>param.ADDRESS = number</c>; <c>factory.object.ID</c> and <c>factory.param.ADDRESS</c> replace
    /// those entries on a reset to factory settings; <c>connection.protocol</c> and
    /// <c>connection.address</c> are the host's connection to the drive; the flags <c>timeout</c>,
    /// <c>online</c>, <c>writable</c>, <c>reset</c>, <c>localize</c>, <c>files</c> and
    /// <c>eprom.ready</c> take yes or no.
    /// </summary>
    public class StandInDrive
    {
        private static readonly Dictionary<string, bool> FlagDefaults = new Dictionary<string, bool>
        {
            { "timeout", false }, { "online", true }, { "writable", true }, { "reset", true },
            { "localize", true }, { "files", true }, { "eprom.ready", true }
        };

        public StandInDrive(string file)
        {
            foreach (var raw in File.ReadAllLines(file))
            {
                var line = raw.Split('#')[0].Trim();
                var equals = line.IndexOf('=');
                if (equals > 0)
                {
                    Settings[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

        /// <summary>Files the plug-in downloaded into the drive, by their path in the drive.</summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        public bool Timeout => Flag("timeout");

        public string Reference => Setting("object.1")?.Trim('"');

        public string Setting(string key) => Settings.TryGetValue(key, out var value) ? value : null;

        public bool Flag(string name) => Settings.TryGetValue(name, out var value) ? value == "yes" : FlagDefaults[name];

        public byte[] ReadObject(int id)
        {
            var text = Setting("object." + id);
            return text == null ? null : ParseBytes(text);
        }

        /// <summary>The values at these addresses, or null when one of them is not in the drive.</summary>
        public uint[] Read(IEnumerable<int> addresses)
        {
            var values = addresses.Select(a => Setting("param." + a)).ToList();
            return values.Any(v => v == null) ? null : values.Select(v => uint.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        }

        public bool Write(IDictionary<int, uint> values)
        {
            if (!Flag("writable"))
            {
                return false;
            }
            foreach (var pair in values)
            {
                Settings["param." + pair.Key] = pair.Value.ToString(CultureInfo.InvariantCulture);
            }
            return true;
        }

        public bool ResetToFactorySettings()
        {
            if (!Flag("reset"))
            {
                return false;
            }
            foreach (var factory in Settings.Where(s => s.Key.StartsWith("factory.", StringComparison.Ordinal)).ToList())
            {
                Settings[factory.Key.Substring("factory.".Length)] = factory.Value;
            }
            return true;
        }

        private static byte[] ParseBytes(string text)
        {
            var bytes = new List<byte>();
            var i = 0;
            while (i < text.Length)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    i++;
                }
                else if (text[i] == '"')
                {
                    var end = text.IndexOf('"', i + 1);
                    bytes.AddRange(text.Substring(i + 1, end - i - 1).Select(c => (byte)c));
                    i = end + 1;
                }
                else
                {
                    bytes.Add(byte.Parse(text.Substring(i, 2), NumberStyles.HexNumber));
                    i += 2;
                }
            }
            return bytes.ToArray();
        }
    }

    public interface IProtocolsManagerPort
    {
        object[] ExecuteCommunicationService(string serviceId, params object[] arguments);
        bool IsInTimeout();
        object GetActiveProtocol();
        string GetWorkingPhysicalProtocol();
        object[] GetUserConnectionInfoAsObjects();
        bool SetUserConnectionInfo(string xml);
    }

    /// <summary>The host's link to the stand-in drive.</summary>
    public class ProtocolsManager : IProtocolsManagerPort
    {
        private const string ModbusSerialProtocol = "59629A40-285F-11DB-A98B-0800200C9A66";

        public ProtocolsManager(StandInDrive drive)
        {
            Drive = drive;
            ConnectionAddress = drive.Setting("connection.address") ?? string.Empty;
        }

        public StandInDrive Drive { get; }

        /// <summary>The address the connection uses; SetUserConnectionInfo changes it.</summary>
        public string ConnectionAddress { get; private set; }

        public object[] ExecuteCommunicationService(string serviceId, params object[] arguments)
        {
            switch (serviceId)
            {
                case "ReadObjects":
                    var objects = arguments.Select(id => Drive.ReadObject(Convert.ToInt32(id))).ToList();
                    return objects.Any(o => o == null)
                        ? new object[] { false, new ReadObjectResult[0] }
                        : new object[] { true, objects.Select(o => new ReadObjectResult { value = o }).ToArray() };
                case "ReadParamsNonCons":
                    var values = Drive.Read(arguments.Select(Convert.ToInt32));
                    return new object[] { values != null, values?.Select(v => new ReadParamResult { value = v }).ToArray() };
                case "DeviceVisualLocalization":
                    return new object[] { Drive.Flag("localize") };
                case "ResetToFactorySettings":
                    return new object[] { Drive.ResetToFactorySettings() };
                case "DownloadFile":
                    var transfer = (FileTransferArgs)arguments[0];
                    var accepted = Drive.Flag("files") && transfer.DataToTransfer != null;
                    if (accepted)
                    {
                        Drive.Files[transfer.FilePath] = transfer.DataToTransfer;
                    }
                    return new object[] { accepted, transfer.FilePath };
                default:
                    return null;
            }
        }

        public bool IsInTimeout() => Drive.Timeout;

        public object GetActiveProtocol() => Drive.Flag("online") ? GetWorkingPhysicalProtocol() : null;

        public string GetWorkingPhysicalProtocol() => Drive.Setting("connection.protocol") ?? string.Empty;

        /// <summary>Modbus serial: { slave address (byte), baud rate (int) }; TCP: { IP address, port, unit id }.</summary>
        public object[] GetUserConnectionInfoAsObjects() =>
            GetWorkingPhysicalProtocol().Equals(ModbusSerialProtocol, StringComparison.OrdinalIgnoreCase)
                ? new object[] { byte.Parse(ConnectionAddress, CultureInfo.InvariantCulture), 19200 }
                : new object[] { ConnectionAddress, 502, 248 };

        /// <summary>Takes the address or ipaddress of an MBAddress buffer.</summary>
        public bool SetUserConnectionInfo(string xml)
        {
            var root = XElement.Parse(xml);
            var address = (string)root.Attribute("address") ?? (string)root.Attribute("ipaddress");
            if (address == null)
            {
                return false;
            }
            ConnectionAddress = address;
            return true;
        }
    }
}
