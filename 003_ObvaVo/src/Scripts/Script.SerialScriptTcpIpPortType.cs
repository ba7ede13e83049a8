using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.XPath;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ObvaVo.Scripts
{
  /// <summary>
  /// Models the port type described in xml file which are use for scripting purpose
  /// e.g.: tcpip port
  /// </summary>
  public class SerialScriptTcpIpPortType : ScriptType, ICommPort
  {
    // XML Type Name
    public const string TypeName = "TcpIpPort";

    // Attributes
    public const string AttributeAddr = "addr";

    public const string AttributePort = "port";
    public const string AttributeOutputEndToken = "outputEndToken";
    public const string AttributeInputEndToken = "inputEndToken";
    public const string AttributeWaitTime = "waitTime";
    public const string AttributeOpenAtRun = "openAtRun";
    public string TcpIpAddr { get { return (string)Attributes[AttributeAddr]; } set { Attributes[AttributeAddr] = value; } }
    public int Port { get { return (int)Attributes[AttributePort]; } set { Attributes[AttributePort] = value; } }

    /// <summary>
    /// String To Send at the end of each commands
    /// </summary>
    public string OutputEndToken { get { return (string)Attributes[AttributeOutputEndToken]; } set { Attributes[AttributeOutputEndToken] = value; } }

    /// <summary>
    /// Expected string (using regular expression) as a command ending
    /// </summary>
    public string InputEndToken { get { return (string)Attributes[AttributeInputEndToken]; } set { Attributes[AttributeInputEndToken] = value; } }

    /// <summary>
    /// Time Out in milli seconds waiting for a command response
    /// </summary>
    public int WaitTime { get { return (int)Attributes[AttributeWaitTime]; } set { Attributes[AttributeWaitTime] = value; } }

    /// <summary>
    /// if "True", TCP port is opened when run method is invoked
    /// if "False", Tcp port must be opened manually through open command
    /// </summary>
    public bool OpenAtRun { get { return (bool)Attributes[AttributeOpenAtRun]; } set { Attributes[AttributeOpenAtRun] = value; } }

    public const string XmlTemplate = @"<TcpIpPort name=""$port"" openAtRun=""true"" addr=""100.100.10.2"" port=""23"" outputEndToken=""[[r]]"" inputEndToken=""OK>[[r]]"" waitTime=""5000"" />";

    public override void Init(BackgroundWorker worker)
    {
      // Only ports declared with openAtRun are connected here; others stay closed until the script
      // opens them through the port's Open method.
      if (OpenAtRun && !_Port.Connected)
      {
        _Port.Connect(_EndPoint);
        LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Port '{0}' is now open", _EndPoint.ToString());
      }
    }

    #region ScriptType Impl

    /// <summary>
    /// Mirrors Init: a port opened by the script itself is left as it is, so only ports owned by
    /// the run are closed here.
    /// </summary>
    public override void Clean(BackgroundWorker worker)
    {
      if (OpenAtRun && _Port.Connected)
      {
        Refresh();
        LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Port '{0}' is now closed", _EndPoint.ToString());
      }
    }

    #endregion ScriptType Impl

    /// <summary>
    /// Command Interpreter
    /// </summary>
    /// <param name="nav">Current position in the Xml document</param>
    /// <param name="line">Xml line</param>
    /// <param name="script">Hooks a reference to the current script</param>
    /// <returns>New VariableType used for meta-programming purpose</returns>
    public static SerialScriptTcpIpPortType CreateType(XPathNavigator nav, ref int line, Script script)
    {
      // Protect from empty name declaration
      string variableName = nav.GetAttribute(AttributeName, "");
      if (variableName == string.Empty)
        throw new CommandException(TypeName, line, AttributeName, "<empty>");

      // The address has no default, so a missing addr attribute leaves it to Refresh, where
      // building the end point depends on a parsable address.
      string tcpipAddr = (string)script.GetAttributeValue(line, TypeName, AttributeAddr, nav.GetAttribute(AttributeAddr, ""), "", typeof(string), null);
      bool openAtRun = (bool)script.GetAttributeValue(line, TypeName, AttributeOpenAtRun, nav.GetAttribute(AttributeOpenAtRun, ""), "", typeof(bool), true);
      // Defaults: port 23, openAtRun true, wait time 5000 ms, and "[[0]]" for both end tokens when
      // an attribute is absent.
      int port = (int)script.GetAttributeValue(line, TypeName, AttributePort, nav.GetAttribute(AttributePort, ""), "d#", typeof(int), 23);
      string outputEndCharacter = (string)script.GetAttributeValue(line, TypeName, AttributeOutputEndToken, nav.GetAttribute(AttributeOutputEndToken, ""), "", typeof(string), "[[0]]");
      string expectedResponseEndToken = (string)script.GetAttributeValue(line, TypeName, AttributeInputEndToken, nav.GetAttribute(AttributeInputEndToken, ""), "", typeof(string), "[[0]]");
      int waitTime = (int)script.GetAttributeValue(line, TypeName, AttributeWaitTime, nav.GetAttribute(AttributeWaitTime, ""), "d#", typeof(int), 5000);

      SerialScriptTcpIpPortType serialScriptTcpIpPortType =
        new SerialScriptTcpIpPortType(line, script)
        {
          VariableName = variableName,
          TcpIpAddr = tcpipAddr,
          Port = port,
          OpenAtRun = openAtRun,
          OutputEndToken = outputEndCharacter,
          InputEndToken = expectedResponseEndToken,
          WaitTime = waitTime
        };
      // Refresh must run after the object initializer, because the end point is built from
      // TcpIpAddr and Port, which are only set there.
      serialScriptTcpIpPortType.Refresh();

      return serialScriptTcpIpPortType;
    }

    #region ICommPort

    public bool IsEthernet { get { return true; } }

    // The hardware class used to communicate with the product
    private TcpClient _Port;

    /// <summary>
    /// Defines tcp ip connection to the device
    /// </summary>
    private IPEndPoint _EndPoint;

    #endregion ICommPort

    /// <summary>
    /// Generic constructor
    /// </summary>
    protected SerialScriptTcpIpPortType(int line, Script script)
      : base(script, TypeName, line, "Script TCP/IP Type")
    {
      Attributes = new Dictionary<string, object>();
    }

    /// <summary>
    /// Recreates the tcp client and the end point of the device
    /// </summary>
    private void Refresh()
    {
      // A client that is not connected is simply replaced, not closed, before a new one is
      // created.
      if (_Port != null)
        if (_Port.Connected)
        {
          _Port.Close();
          _Port = null;
        }
      _Port = new TcpClient();
      _Port.ReceiveTimeout = 1000; // Only 1 second is required to detect if the port is available or not
      _Port.SendTimeout = 1000; // Only 1 second is required to detect if the port is available or not

      // The address string is turned into raw bytes for IPAddress, so it must hold 4 bytes for
      // IPv4 or 16 for IPv6, or the constructor throws.
      _EndPoint = new IPEndPoint(new IPAddress(ConversionHelper.StringToByteArray(TcpIpAddr, false)), Port);
    }

    public bool HasPing()
    {
      // Sends 3 pings and discards any progress messages.
      return EthernetUtil.Ping(_EndPoint.Address, 3, message => { });
    }

    #region ICommPort impl

    public bool IsOpen { get { return _Port.Connected; } }

    public void Open()
    {
      if(!_Port.Connected)
      {
        Refresh();
        _Port.Connect(_EndPoint);
      }
    }

    /// <summary>
    /// A TcpClient cannot reconnect once closed, so a new instance is always created before
    /// connecting again.
    /// </summary>
    public void Restart()
    {
      Refresh();
      _Port.Connect(_EndPoint);
    }

    public void Close()
    {
      // A closed TcpClient cannot connect again, so Refresh puts a new one in its place.
      if (_Port.Connected)
        Refresh();
    }

    public int Available
    {
      get
      {
        return _Port.Available;
      }
    }

    /// <summary>
    /// Same value as Available; both report the bytes already received and not yet read, without
    /// blocking.
    /// </summary>
    public int BytesToRead
    {
      get
      {
        return _Port.Available;
      }
    }

    public int ReadByte()
    {
      return _Port.GetStream().ReadByte();
    }

    public string ReadExisting()
    {
      // Returns an empty string rather than blocking when nothing has arrived.
      if (_Port.Available == 0)
        return "";

      // Reads at most the bytes present when the call starts; a single Read may return fewer, and
      // unread bytes stay in the stream.
      byte[] buff = new byte[_Port.Available];
      _Port.GetStream().Read(buff, 0, buff.Count());

      // ASCII decoding turns any byte above 0x7F into '?'.
      var encoder = new ASCIIEncoding();
      return encoder.GetString(buff);
    }

    public void BeginStackWrite()
    {
      // Nothing For TCP/IP port implementation
    }

    public void Write(string text)
    {
      ASCIIEncoding asen = new ASCIIEncoding();

      byte[] buff = asen.GetBytes(text);
      _Port.GetStream().Write(buff, 0, buff.Count());
    }

    public void Write(byte[] data, int indexStart, int length)
    {
      _Port.GetStream().Write(data, indexStart, length);
    }

    public void EndStackWrite()
    {
      // Nothing For TCP/IP Port Implementation
    }

    /// <summary>
    /// Flushing means throwing away pending input, not pushing pending output.
    /// </summary>
    public void Flush()
    {
      ReadExisting();
    }

    #endregion ICommPort impl

    public override string ToString()
    {
      return _EndPoint.ToString();
    }
  }
}
