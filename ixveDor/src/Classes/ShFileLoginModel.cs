/*
 * Plain settable holder for client id and secret, user name, password and subdomain.
 */
namespace ixveDor.Classes
{
	public class ShFileLoginModel
	{
		public string ClientId { get; set; }
		public string ClientSecret { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string Subdomain { get; set; }
	}
}
