/*
 * Holds one FTP host with its user name and password. ToString returns only the host, which list
 * controls show by default.
 */
namespace AspDotNetProjectFtp
{
	public class FtpHostItem
	{
		private string _host;
		private string _username;
		private string _password;


		public string UserName
		{
			get {return _username;}
		}

		public string Password
		{
			get {return _password;}
		}

		public FtpHostItem( string host, string username, string password )
		{
			_host = host;
			_username = username;
			_password = password;
		}

		public override string ToString()
		{
			return _host;
		}
	}
}
