/*
 * Immutable record holding a server's name and two URLs, all set once in the constructor.
 */
using MvvmCross.Platform.Core;

namespace DorlaRix.Backend
{
	public class CsServerDescription
	{
		public CsServerDescription (string name, string wsURL, string ccURL)
		{
			this.Name = name;
			this.WsURL = wsURL;
			this.CcURL = ccURL;
		}

		public string Name { get; private set; }
		public string WsURL { get; private set; }
		public string CcURL { get; private set; }
	}
}
