using System;
using System.Collections.Generic;
using AlveNix.Mellalio.Core.Util;

namespace AlveNix.Mellalio.Core.Messaging
{
  internal sealed class XmlRpcMethod : IEquatable<XmlRpcMethod>
	{
    private static readonly Dictionary<string, XmlRpcMethod> _lookUp = new Dictionary<string, XmlRpcMethod>();
    public static readonly XmlRpcMethod Empty = new XmlRpcMethod(string.Empty);
    public static readonly XmlRpcMethod Ping = new XmlRpcMethod("ping");
    public static readonly XmlRpcMethod Pong = new XmlRpcMethod("pong");
    public static readonly XmlRpcMethod HeartBeat = new XmlRpcMethod("heartbeat"); 
    public static readonly XmlRpcMethod CbDiscover = new XmlRpcMethod("cbdiscover");
    public static readonly XmlRpcMethod MellalioInstallDiscover = new XmlRpcMethod("caginstalldiscover");
    public static readonly XmlRpcMethod LoggedOutDevice = new XmlRpcMethod("loggedoutdevice");
    public static readonly XmlRpcMethod LoggedInDevice = new XmlRpcMethod("loggedindevices");
    public static readonly XmlRpcMethod WebPortOk = new XmlRpcMethod("webportok");
    public static readonly XmlRpcMethod Authenticate = new XmlRpcMethod("authenticate");
    public static readonly XmlRpcMethod Disconnect = new XmlRpcMethod("disconnect");
    public static readonly XmlRpcMethod Vnc = new XmlRpcMethod("vnc");
    public static readonly XmlRpcMethod Ready = new XmlRpcMethod("ready");
    public static readonly XmlRpcMethod Rdp = new XmlRpcMethod("rdp");
    public static readonly XmlRpcMethod Direct = new XmlRpcMethod("direct");
    public static readonly XmlRpcMethod Reset = new XmlRpcMethod("reset");
    public static readonly XmlRpcMethod GetDeviceInfo = new XmlRpcMethod("getdeviceinfo");
    public static readonly XmlRpcMethod ScreenShot = new XmlRpcMethod("screenshot");
    public static readonly XmlRpcMethod NetworkScan = new XmlRpcMethod("networkscan");
    public static readonly XmlRpcMethod Deploy = new XmlRpcMethod("deploy");
    public static readonly XmlRpcMethod DeployQueue = new XmlRpcMethod("deployqueue");
		public static readonly XmlRpcMethod DeploySettings = new XmlRpcMethod("deploysettings");
		public static readonly XmlRpcMethod ServiceProperty = new XmlRpcMethod("serviceproperty");
    public static readonly XmlRpcMethod CmdShellWrite = new XmlRpcMethod("cmdshellwrite");
		public static readonly XmlRpcMethod CmdShellReceive = new XmlRpcMethod("cmdshellreceive");
    public static readonly XmlRpcMethod CmdShellAutoComplete = new XmlRpcMethod("cmdshellautocomplete");
		public static readonly XmlRpcMethod CmdShellClose = new XmlRpcMethod("cmdshellclose");
		public static readonly XmlRpcMethod VncSession = new XmlRpcMethod("vncsession");
    public static readonly XmlRpcMethod KillProcesses = new XmlRpcMethod("killprocesses");
    public static readonly XmlRpcMethod FileTransferRequest = new XmlRpcMethod("ftrequest");
    public static readonly XmlRpcMethod FileTransferData = new XmlRpcMethod("ftdata");
    public static readonly XmlRpcMethod DefaultHandler = new XmlRpcMethod(".");
    public static readonly XmlRpcMethod CacheRequest = new XmlRpcMethod("cacherequest");

    private readonly string _methodName;

    private XmlRpcMethod(string methodName)
    {
      _methodName = methodName;
    }

    public static void Register(string methodName)
    {
      lock (_lookUp)
      {
        _lookUp[methodName] = new XmlRpcMethod(methodName);
      }
    }

    public static XmlRpcMethod FromString(string methodName)
    {
      XmlRpcMethod xmlRpcMethod;
      bool found;

      lock (_lookUp)
      {
        found = _lookUp.TryGetValue(methodName, out xmlRpcMethod);
      }

      if (!found)
      {
        Logger.Warning(string.Format("XmlRpcMethod method '{0}' not found", methodName));
        return new XmlRpcMethod(methodName);
      }

      return xmlRpcMethod;
    }

		public bool Equals(XmlRpcMethod other)
		{
		  if (ReferenceEquals(this, other)) { return true; }
		  if ((object) other != null)
		  {
		    return string.CompareOrdinal(_methodName, other._methodName) == 0;
		  }
		  return false;
		}

		public override bool Equals(object obj)
		{
		  var param = obj as XmlRpcMethod;
		  return Equals(param);
		}

		public static implicit operator string(XmlRpcMethod b)
		{
		  return b._methodName;
		}

		public static bool operator ==(XmlRpcMethod a, XmlRpcMethod b)
		{
		  return a.Equals(b);
		}

		public static bool operator !=(XmlRpcMethod a, XmlRpcMethod b)
		{
		  return !a.Equals(b);
		}

		public override int GetHashCode()
		{
		  return _methodName.GetHashCode();
		}

		public override string ToString()
		{
			return _methodName;
		}
	}
}
