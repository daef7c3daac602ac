/*
 * Accepts files from two external applications over anonymous endpoints, but only after checking
 * an RSA SHA-256 signature on a token in JWT form. Both actions split the token and read its
 * appname claim. That claim picks a public key from app settings and an external application code.
 * PushXml decodes a base64 XML body and saves it under a new name, while UploadFile moves a file
 * from a multipart form. In both, the target folder comes from the master database row that
 * matches the application code and a database qualifier.
 */
using AppModel;
using AppModel.Master;
using AppUow.Master;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Web.Http;
using System.Xml;

namespace AppApi.Controllers
{
	/// <summary>
	/// Request body for PushXml: token is the signed header.payload.signature string and data is
	/// the XML document as base64 text.
	/// </summary>
	public class XmlTestModel
	{
		public string token { get; set; }
		public string data { get; set; }
	}

	[AllowAnonymous]
	public class ProcessXmlController : ApiController
	{
		protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
		{
			base.Initialize(controllerContext);
		}

		/// <summary>
		/// Maps '-' and '_' back to '+' and '/' and restores the '=' padding that base64url drops,
		/// then decodes. For example, a 6-character segment gives 6 % 4 = 2, so '==' is appended to
		/// reach 8.
		/// </summary>
		private static byte[] FromBase64Url(string input)
		{
			var incoming = input;
			incoming = incoming.Replace('-', '+'); // 62nd char of encoding
			incoming = incoming.Replace('_', '/'); // 63rd char of encoding
			switch (incoming.Length % 4) // Pad with trailing '='s
			{
				case 0:
					break; // No pad chars in this case
				case 1:
					incoming += "===";
					break; // Three pad chars
				case 2:
					incoming += "==";
					break; // Two pad chars
				case 3:
					incoming += "=";
					break; // One pad char
				default:
					throw new Exception("Illegal base64url string!");
			}
			var decone = Convert.FromBase64String(incoming);
			return decone;
		}



		[HttpPost]
		[Route("api/processxml/0/postxml")]
		[ActionName("PostXml")]
		public void PushXml(XmlTestModel tmp)
		{
			string jwtToken = tmp.token;
			string s = tmp.data;
			string publicKey = null;

			// A token with fewer than two dots makes the segment indexing below throw.
			string[] parts = jwtToken.Split('.');

			string header = parts[0];
			string payload = parts[1];
			byte[] crypto = FromBase64Url(parts[2]);

			string headerJson = Encoding.UTF8.GetString(FromBase64Url(header));
			var headerData = JObject.Parse(headerJson);

			string payloadJson = Encoding.UTF8.GetString(FromBase64Url(payload));
			var payloadData = JObject.Parse(payloadJson);

			// First throws if the payload has no appname. Only WinBeat and Entsia set a key and
			// code; any other name leaves publicKey null, so the base64 decode below throws.
			var extAppName = payloadData.SelectTokens("appname").First().Value<string>();
			string extAppCode = null;
			string databaseQualifier = null;

			if (extAppName == "WinBeat")
			{
				publicKey =
					System.Configuration.ConfigurationManager.AppSettings["WinbeatPublic"];

				extAppCode = AppModel.Master.External.ExternalApplicationCodeEnum.WB.ToString();
			}
			else if (extAppName == "Entsia")
			{
				publicKey =
					System.Configuration.ConfigurationManager.AppSettings["EntsiaPublic"];

				extAppCode = AppModel.Master.External.ExternalApplicationCodeEnum.EN.ToString();
			}

			// The setting holds a base64 DER public key that BouncyCastle parses, and the cast
			// fails for a non-RSA key. ToByteArrayUnsigned gives big-endian bytes without a sign
			// byte, the form RSAParameters takes.
			byte[] keyBytes = Convert.FromBase64String(publicKey);
			AsymmetricKeyParameter asymmetricKeyParameter = PublicKeyFactory.CreateKey(keyBytes);
			RsaKeyParameters rsaKeyParameters = (RsaKeyParameters)asymmetricKeyParameter;

			RSAParameters rsaParameters = new RSAParameters();
			rsaParameters.Modulus = rsaKeyParameters.Modulus.ToByteArrayUnsigned();
			rsaParameters.Exponent = rsaKeyParameters.Exponent.ToByteArrayUnsigned();

			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			rsa.ImportParameters(rsaParameters);

			SHA256 sha256 = SHA256.Create();
			// The signed input is the header and payload text exactly as sent, joined by a dot,
			// not the decoded JSON.
			byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(parts[0] + "." + parts[1]));

			RSAPKCS1SignatureDeformatter rsaDeformatter = new RSAPKCS1SignatureDeformatter(rsa);
			rsaDeformatter.SetHashAlgorithm("SHA256");

			// A PKCS#1 v1.5 mismatch throws before the data is decoded or anything is written.
			if (!rsaDeformatter.VerifySignature(hash, FromBase64Url(parts[2])))
				throw new ApplicationException(string.Format("Invalid signature"));

			byte[] b = Convert.FromBase64String(s);
			string decodedString = Encoding.ASCII.GetString(b);

			XmlDocument doc = new XmlDocument();
			// With no resolver, DTDs and entities referenced by URI are not fetched during
			// loading.
			doc.XmlResolver = null;
			doc.LoadXml(decodedString);

			//Need to get the winbeat database based on other external application logic
			if (extAppCode == AppModel.Master.External.ExternalApplicationCodeEnum.WB.ToString())
			{
				// WinBeat documents name their target database in the first /DMI/Header/Database
				// element. If that element is absent, the indexer yields null and reading
				// InnerText throws.
				databaseQualifier = doc.SelectNodes("/DMI/Header/Database")[0].InnerText;
			}
			else if (extAppCode == AppModel.Master.External.ExternalApplicationCodeEnum.EN.ToString())
			{
				databaseQualifier = "Default";
			}


			using (var db = new MasterDbContext())
			{
				// With no matching folder row, FirstOrDefault gives null and Save throws. The file
				// name is the UTC time as 14 digits, a dash and a new GUID, so posts in the same
				// second do not collide.
				var windowsFolder =
					db.MstExtenalApplicationWindowsFolders.FirstOrDefault(p =>
						p.DatabaseQualifier == databaseQualifier && p.ExternalApplicationCd == extAppCode);
				doc.Save(System.IO.Path.Combine(windowsFolder.WindowsFolder,
					DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "-" + Guid.NewGuid().ToString() + ".xml"));
			}
		}

		[HttpPost]
		[Route("api/processxml/0/uploadfile")]
		[ActionName("uploadfile")]
		public async System.Threading.Tasks.Task<IHttpActionResult> UploadFile()
		{
			string root = AppUow.Helpers.RegistryHelper.GetSettingValue("ServerWorkingFolder");
			var dir = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, "3rdparty"));
			var provider = new MultipartFormDataStreamProvider(dir.FullName);

			try
			{
				// Reading the body writes every file part into 3rdparty and puts the plain fields
				// into FormData, so the upload is already on disk when the token is checked.
				await Request.Content.ReadAsMultipartAsync(provider);

				var formData = provider.FormData;
				// Extract form data parameters
				string jwtToken = formData["token"];
				string databaseQualifier = formData["databaseName"];
				if (string.IsNullOrEmpty(databaseQualifier))
				{
					databaseQualifier = "Default";
				}

				string fileType = formData["fileType"];


				string publicKey = null;

				// This repeats the PushXml token check, but here any failure, including a null
				// token or a bad signature, is caught and returned as a 400.
				string[] parts = jwtToken.Split('.');

				string header = parts[0];
				string payload = parts[1];
				byte[] crypto = FromBase64Url(parts[2]);

				string headerJson = Encoding.UTF8.GetString(FromBase64Url(header));
				var headerData = JObject.Parse(headerJson);

				string payloadJson = Encoding.UTF8.GetString(FromBase64Url(payload));
				var payloadData = JObject.Parse(payloadJson);

				var extAppName = payloadData.SelectTokens("appname").First().Value<string>();
				string extAppCode = null;


				if (extAppName == "WinBeat")
				{
					publicKey =
						System.Configuration.ConfigurationManager.AppSettings["WinbeatPublic"];

					extAppCode = AppModel.Master.External.ExternalApplicationCodeEnum.WB.ToString();
				}
				else if (extAppName == "Entsia")
				{
					publicKey =
						System.Configuration.ConfigurationManager.AppSettings["EntsiaPublic"];

					extAppCode = AppModel.Master.External.ExternalApplicationCodeEnum.EN.ToString();
				}

				byte[] keyBytes = Convert.FromBase64String(publicKey);
				AsymmetricKeyParameter asymmetricKeyParameter = PublicKeyFactory.CreateKey(keyBytes);
				RsaKeyParameters rsaKeyParameters = (RsaKeyParameters)asymmetricKeyParameter;

				RSAParameters rsaParameters = new RSAParameters();
				rsaParameters.Modulus = rsaKeyParameters.Modulus.ToByteArrayUnsigned();
				rsaParameters.Exponent = rsaKeyParameters.Exponent.ToByteArrayUnsigned();

				RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
				rsa.ImportParameters(rsaParameters);

				SHA256 sha256 = SHA256.Create();
				byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(parts[0] + "." + parts[1]));

				RSAPKCS1SignatureDeformatter rsaDeformatter = new RSAPKCS1SignatureDeformatter(rsa);
				rsaDeformatter.SetHashAlgorithm("SHA256");

				if (!rsaDeformatter.VerifySignature(hash, FromBase64Url(parts[2])))
					throw new ApplicationException(string.Format("Invalid signature"));


				// Only the fileType values xml and data move the file; any other value leaves it
				// in 3rdparty and still returns 200.
				if (fileType == "xml")
				{
					using (var db = new MasterDbContext())
					{
						var windowsFolder =
							db.MstExtenalApplicationWindowsFolders.FirstOrDefault(p =>
								p.DatabaseQualifier == databaseQualifier && p.ExternalApplicationCd == extAppCode);

						// Only the first uploaded file is used. The quotes are trimmed because
						// Content-Disposition file names may be sent quoted.
						var fileData = provider.FileData[0];
						string fileName = fileData.Headers.ContentDisposition.FileName.Trim('\"');

						//Strip extension
						string[] nameParts = fileName.Split('.');
						// Only the last dot-separated part is dropped: report.v2.xml becomes
						// report.v2, and then a dash, a GUID and .xml are added. A name with no
						// dot is kept whole.
						if (nameParts.Length > 1)
						{
							fileName = string.Join(".", nameParts.Take(nameParts.Length - 1));
						}

						System.IO.File.Move(fileData.LocalFileName,
							System.IO.Path.Combine(windowsFolder.WindowsFolder,
													fileName + "-" + Guid.NewGuid().ToString() + ".xml"));
					}
				}
				else if (fileType == "data")
				{
					using (var db = new MasterDbContext())
					{
						var windowsFolder =
							db.MstExtenalApplicationWindowsFolders.FirstOrDefault(p =>
								p.DatabaseQualifier == databaseQualifier && p.ExternalApplicationCd == extAppCode);

						var fileData = provider.FileData[0];
						string fileName = fileData.Headers.ContentDisposition.FileName.Trim('\"');

						// Data files keep the client's name, so File.Move throws if that name
						// already exists in the folder.
						System.IO.File.Move(fileData.LocalFileName,
							System.IO.Path.Combine(windowsFolder.WindowsFolder, fileName));
					}
				}




				return Ok(new { });
			}
			catch (Exception ex)
			{
				return BadRequest("An error occurred: " + ex.Message);
			}
		}
	}
}
