/*
 * Four thin SOAP clients built on SoapHttpClientProtocol. Each takes its endpoint address in the
 * constructor and exposes methods that pass a data string and a signature string to the remote
 * operation of the same name. Invoke sends the call and returns the reply parts as an object
 * array. Each typed method casts element 0 to its return type, and the void methods ignore the
 * reply. The clients share no state beyond the address each one is given.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace ZalriDor.Security.com.zalridor.ServerTime
{
	/// <summary>
	/// Client of the licence server's time and nag service. Its address comes from UrlHelper.
	/// </summary>
	[WebServiceBinding(Name = "ServerTimeSoap")]
	public class ServerTime : SoapHttpClientProtocol
	{
		public ServerTime(string url)
		{
			// Invoke posts to whatever Url holds at the time of the call, so this address decides
			// which server every method reaches.
			this.Url = url;
		}

		[SoapDocumentMethod]
		public System.DateTime NagPingSHA(string data, string signature)
		{
			// Element 0 of the result is the operation's return value. If the reply holds another
			// type, the cast throws InvalidCastException, and a SOAP fault surfaces as an
			// exception from Invoke itself.
			return (System.DateTime)this.Invoke("NagPingSHA", new object[] { data, signature })[0];
		}

		[SoapDocumentMethod]
		public bool NagRunSHA(string data, string signature)
		{
			return (bool)this.Invoke("NagRunSHA", new object[] { data, signature })[0];
		}

		[SoapDocumentMethod]
		public XmlNode GetNagTextSHA(string data, string signature)
		{
			// The XmlNode is handed back exactly as received, and any reading of its content is
			// left to the caller.
			return (XmlNode)this.Invoke("GetNagTextSHA", new object[] { data, signature })[0];
		}

		[SoapDocumentMethod]
		public XmlNode CheckForUpdateSHA(string data, string signature)
		{
			return (XmlNode)this.Invoke("CheckForUpdateSHA", new object[] { data, signature })[0];
		}
	}
}

namespace ZalriDor.Security.com.zalridor.certrequest
{
	/// <summary>
	/// Client of the licence server's certificate service.
	/// </summary>
	[WebServiceBinding(Name = "CertRequestSoap")]
	public class CertRequest : SoapHttpClientProtocol
	{
		public CertRequest(string url)
		{
			this.Url = url;
		}

		[SoapDocumentMethod]
		public string RequestCertificateSHA(string data, string signature)
		{
			// A null reply element casts to a null string without an exception, so the caller must
			// handle null.
			return (string)this.Invoke("RequestCertificateSHA", new object[] { data, signature })[0];
		}
	}
}

namespace ZalriDor.Security.com.zalridor.userinfo
{
	/// <summary>
	/// Client of the licence server's user information service.
	/// </summary>
	[WebServiceBinding(Name = "UserInformationSoap")]
	public class UserInformation : SoapHttpClientProtocol
	{
		public UserInformation(string url)
		{
			this.Url = url;
		}

		[SoapDocumentMethod]
		public void UserAuthorizedInfoSHA(string data, string signature)
		{
			// Nothing is returned, so only an exception from Invoke tells the caller that the call
			// failed.
			this.Invoke("UserAuthorizedInfoSHA", new object[] { data, signature });
		}
	}
}

namespace ZalriDor.Security.com.zalridor.InstallStatus
{
	/// <summary>
	/// Client of the licence server's install status service.
	/// </summary>
	[WebServiceBinding(Name = "InstallStatusSoap")]
	public class InstallStatus : SoapHttpClientProtocol
	{
		public InstallStatus(string url)
		{
			this.Url = url;
		}

		[SoapDocumentMethod]
		public void InstallCurrentStateSHA(string data, string signature)
		{
			this.Invoke("InstallCurrentStateSHA", new object[] { data, signature });
		}
	}
}
