/*
 * Holds a ShareFile OAuth token set and turns it to and from DataContract XML text. It is filled
 * either from a JSON token response or from the API client's OAuthToken. Both filling constructors
 * store the expiry through SetExpirationSeconds, and Deserialize reads back the text that
 * Serialize writes.
 */
namespace ixveDor.Classes
{
	using System;
	using System.Runtime.Serialization;
	using System.IO;
	using System.Text;
	using Newtonsoft.Json.Linq;
	using ShareFile.Api.Client.Security.Authentication.OAuth2;

	/// <summary>
	/// This is just a basic model to encapsulate the ShareFile accessTokens and provide a way to serialzie them.
	/// </summary>
	[DataContract]
	public class AccessTokensModel
	{
		/// <summary>
		/// AccessCode is written to the XML like the others, but neither filling constructor sets
		/// it, so it only holds a value when assigned directly.
		/// </summary>
		[DataMember]
		public string AccessCode { get; set; }
		[DataMember]
		public string AccessToken { get; set; }
		[DataMember]
		public string RefreshToken { get; set; }
		[DataMember]
		public string Subdomain { get; set; }
		[DataMember]
		public DateTime? TokenExpiration { get; set; }
		/// <summary>
		/// This is the API domain
		/// </summary>
		[DataMember]
		public string Apicp { get; set; }
		/// <summary>
		/// This is the Authentication domain
		/// </summary>
		[DataMember]
		public string Appcp { get; set; }

		public void SetExpirationSeconds(long expiresIn)
		{
			// Turns a lifetime into an absolute UTC time one minute short of it: expiresIn 3600
			// gives now plus 59 minutes.
			TokenExpiration = DateTime.UtcNow.AddSeconds(expiresIn).AddMinutes(-1);
		}

		public AccessTokensModel()
		{
		}

		public AccessTokensModel(JObject json)
		{
			// A null object leaves every member null, and missing string keys also come out null,
			// but a missing or non-numeric expires_in makes the int cast throw.
			if (json != null)
			{
				this.AccessToken = (string)json["access_token"];
				this.RefreshToken = (string)json["refresh_token"];
				this.Subdomain = (string)json["subdomain"];
				this.Apicp = (string)json["apicp"];
				this.Appcp = (string)json["appcp"];
				int expiresIn = (int)json["expires_in"];
				this.SetExpirationSeconds(expiresIn);
			}
		}

		public AccessTokensModel(OAuthToken token)
		{
			this.AccessToken = token.AccessToken;
			this.RefreshToken = token.RefreshToken;
			this.Subdomain = token.Subdomain;
			this.Apicp = token.ApiControlPlane;
			this.Appcp = token.ApplicationControlPlane;
			this.SetExpirationSeconds(token.ExpiresIn);
		}

		public static string Serialize(AccessTokensModel modelToSerialize)
		{
			MemoryStream stream = new MemoryStream();
			DataContractSerializer serializer = new DataContractSerializer(typeof(AccessTokensModel));
			serializer.WriteObject(stream, modelToSerialize);
			StreamReader sr = new StreamReader(stream);
			// WriteObject leaves the stream at its end, so without rewinding ReadToEnd would
			// return an empty string.
			sr.BaseStream.Position = 0;

			return sr.ReadToEnd();
		}

		public static AccessTokensModel Deserialize(string data)
		{
			DataContractSerializer deserializer = new DataContractSerializer(typeof(AccessTokensModel));
			MemoryStream memoryStream = new MemoryStream(ASCIIEncoding.ASCII.GetBytes(data));
			memoryStream.Position = 0;
			return deserializer.ReadObject(memoryStream) as AccessTokensModel;
		}
	}
}
