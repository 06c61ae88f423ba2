/*
 * Checks and activates a product license bound to this machine. GetUniqueID builds an ID from the
 * two user-supplied identifiers and a SHA-1 hash of the first network adapter's MAC address.
 * Activate sends that ID, with hashes of the entry and executing assemblies, to a web service. It
 * stores the returned signature in the local-machine registry through SaveDetails and then calls
 * isLicensed. isLicensed reads the stored values back with GetDetails, rebuilds the same ID and
 * verifies the stored signature against an embedded RSA public key, so a license only validates
 * for the machine and identifiers it was issued for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Text;
using Microsoft.Win32;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System.Data;

namespace evlaTix.DVBLib.Common
{
	/// <summary>
	/// A very simple class to manage check whether product is Licensed.
	/// </summary>
	public static class Licensing
	{
		#region Check for license

        /// <summary>
        /// Checks whether the program is licensed.
        /// </summary>
		public static bool isLicensed()
		{
			
			// Every failure inside is caught below and reported as unlicensed rather than thrown,
			// including a registry error wrapped by GetDetails or a malformed Base64 signature.
			try
			{
                string license;
                string paypalid;
                string productkey;
                Licensing.GetDetails(out license, out paypalid, out productkey);
				
				// A missing registry value comes back as null, which passes this test, then fails
				// in Convert.FromBase64String and lands in the catch.
				if(license != string.Empty)
				{

					// The public key corresponding to the server's private key.

					string publicKey = "MIIBCgKCAQEA3XkQW4DimK/RUw7DwliAJS4oCcF0OTIpKJKc6oLFubaklRsFfLx6iURWcEuyZUZXAnHyBN8KgWLvgLj5FJJOyCgCQgnY8JLxjgZwaqDUf4l9XHjeBNVZhzwOSbP9Sg6i4S8swQ0npjcNXhvDWQtO7NlRJaKyTcJLBpWaef+q8SY/zTBTsbJ9cLM6Qcs7LVZiqYifRPpZ7AazeXhMYAI0APXI8myIh5ogYvTEfhTsZMst2vSgdshlqFscdYq0VaWcOQRPQ/brEItGVHDRKjn9ttTxVKFlLPWAkCKHBGIU8niGET9zej9NzamehF4D02d5izn/JIECH8I2tFURPmn7vwIDAQAB";

                    // The embedded Base64 text is a DER-encoded RSA public key structure; only its
                    // modulus and public exponent are kept to build the verification key.
                    RsaPublicKeyStructure rsaKey = RsaPublicKeyStructure.GetInstance(Convert.FromBase64String(publicKey));
                    RsaKeyParameters key = new RsaKeyParameters(false, rsaKey.Modulus, rsaKey.PublicExponent);

                    byte[] signature = Convert.FromBase64String(license);
					// The signed message is the ASCII form of the ID recomputed now, so a
					// different first MAC address or an edited stored identifier makes
					// verification fail.
					byte[] data = System.Text.Encoding.ASCII.GetBytes(GetUniqueID(paypalid,productkey));

                    // This must match the server's signing scheme: a SHA-1 digest with an RSA
                    // signature.
                    ISigner signer = SignerUtilities.GetSigner("SHA1withRSA");
					signer.Init(false, key);
					signer.BlockUpdate(data, 0, data.Length);
					
					if (signer.VerifySignature(signature))
                        return true;
                    else
						return false;
				}
				else{
					return false;
				}
					
			}
			catch
			{
				return false;
			}

		}
		#endregion
		
		#region Register with Purchaser Website
		
        /// <summary>
        /// Activates a license via the licensing web service.
        /// </summary>
        /// <param name="paypalId">Paypal ID</param>
        /// <param name="productKey">Product key</param>
        /// <returns>Returns whether the product is licensed after the activation.</returns>
        public static bool Activate(string paypalId, string productKey)
		{
            // The SHA-1 hashes of both assemblies are written back to back into one buffer, entry
            // assembly first, and sent Base64-encoded alongside the ID.
            var list = new List<Assembly>();
            var entryAssembly2 = Assembly.GetEntryAssembly();
            var executingAssembly2 = Assembly.GetExecutingAssembly();

            list.Add(entryAssembly2);
            list.Add(executingAssembly2);
            var memoryStream = new MemoryStream();
            foreach (Assembly assembly3 in list)
            {
                var sha = new Hash(assembly3);
                byte[] sha2 = sha.SHA1;
                memoryStream.Write(sha2, 0, sha2.Length);
            }
            string text = Convert.ToBase64String(memoryStream.ToArray());
            memoryStream.Close();
            // Both query values are escaped because Base64 text can contain '+', '/' and '='.
            string url = $"http://licensing.vendor.example/KeyLicensingHandler.ashx?id={Uri.EscapeDataString(GetUniqueID(paypalId, productKey))}&assembly={Uri.EscapeDataString(text)}";
            var httpWebRequest = (HttpWebRequest) WebRequest.Create(url);
            using (var httpWebResponse = (HttpWebResponse) httpWebRequest.GetResponse())
            {
                using (var streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
                {
                    var dataSet = new DataSet();
                    // The schema is inferred from the reply, so top-level XML elements become
                    // tables; the first table named Error or License decides the outcome and any
                    // others are skipped.
                    dataSet.ReadXml(streamReader, XmlReadMode.InferSchema);
                    foreach (DataTable dataTable in dataSet.Tables)
                    {
                        // Error table.
                        if (dataTable.TableName == "Error")
                        {
                            // A ResponseCode from 200 to 299 means no license but no error, so
                            // "250" returns false; any other code, such as "404", raises
                            // ResponseParameter as the exception message.
                            if ((300 > int.Parse((string)dataTable.Rows[0]["ResponseCode"])) &&
                                (int.Parse((string)dataTable.Rows[0]["ResponseCode"]) >= 200))
                                return false;

                            throw new ApplicationException((string)dataTable.Rows[0]["ResponseParameter"]);
                        }

                        // License table.
                        if (dataTable.TableName == "License")
                        {
                            // Only the first row's Data is stored, and success is decided by
                            // verifying it locally, not by the reply itself.
                            SaveDetails((string)dataTable.Rows[0]["Data"], paypalId, productKey);
                            return isLicensed();
                        }
                    }
                    throw new ApplicationException("XML doc must contain a table");
                }
            }
        }

        #endregion

        #region Unique ID Function
		
        /// <summary>
        /// The pieces are joined with no separator; for example, "YWI=", "Yw==" and "eA==" give
        /// "YWI=Yw==eA==".
        /// </summary>
        static string ConcatLicenseData(string str1, string str2, string str3)
		{
			return string.Format("{0}{1}{2}", str1, str2, str3);
		}

		/// <summary>
		/// Gets the unique ID for the NIC card of the pc.
		/// </summary>
		/// <returns>A unique ID for the NIC card of the pc.</returns>
		public static string GetUniqueID(string paypalId, string productKey)
		{
			const string MAC = "MACAddress";
			string hardId = string.Empty;

			var managementClass = new ManagementClass("Win32_NetworkAdapterConfiguration");

			ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();
			
			// Only the first adapter instance WMI returns is used, because the loop breaks after
			// it, so the ID depends on that enumeration order.
			foreach (ManagementObject managementObject in managementObjectCollection)
			{
				if (hardId == string.Empty)
				{
					hardId = managementObject.Properties[MAC].Value.ToString();
					break;
				}
			}

			var sha1 = SHA1.Create();
			
            // With no adapters, hardId stays empty and the hash covers zero bytes.
            sha1.TransformFinalBlock(Encoding.ASCII.GetBytes(hardId),0,hardId.Length);

		    // Each part is Base64-encoded separately; for example, a paypalId of "ab" contributes
		    // "YWI=".
		    return ConcatLicenseData(
		        Convert.ToBase64String(Encoding.ASCII.GetBytes(paypalId)),
                Convert.ToBase64String(Encoding.ASCII.GetBytes(productKey)),
                Convert.ToBase64String(sha1.Hash));
		}
		
		#endregion
		
		#region Settings functions
		/// <summary>
		/// Saves the details of the license
		/// </summary>
		/// <param name="Activation">Activation (License)</param>
		/// <param name="PaypalID">Paypal ID</param>
		/// <param name="ProductKey">Product key</param>
		public static void SaveDetails(string Activation, string PaypalID, string   ProductKey)
		{
			// The values live under HKEY_LOCAL_MACHINE, so they are shared by all users of the
			// machine and writing them needs access to that hive.
			RegistryKey root = Registry.LocalMachine;

			try
			{
				var key = root.CreateSubKey("SOFTWARE\\ExampleVendor\\Licensing");
				key.SetValue("Activation", Activation);
				key.SetValue("PaypalID", PaypalID);
				key.SetValue("ProductKey", ProductKey);
				key.Close();
				root.Close();
			}
			catch (Exception ex)
			{
				// The original registry exception is kept as the inner exception; Error:2 marks a
				// failed save, and Error:3 marks a failed read.
				throw new ApplicationException("Licensing (Error:2)", ex);
			}
		}
		
		/// <summary>
		/// Gets  the details of the license
		/// </summary>
		/// <param name="Activation">Activation (License)</param>
		/// <param name="PaypalID">Paypal ID</param>
		/// <param name="ProductKey">Product key</param>
        public static void GetDetails(out string Activation, out string PaypalID, out string ProductKey)
		{
			var root = Registry.LocalMachine; ;
			try
			{

				// CreateSubKey opens the key or creates it empty, so on a machine without an
				// activation the three values read back as null.
				var key = root.CreateSubKey("SOFTWARE\\ExampleVendor\\Licensing");
				Activation = (string)key.GetValue("Activation");
				PaypalID = (string)key.GetValue("PaypalID");
				ProductKey = (string)key.GetValue("ProductKey");
				key.Close();
				root.Close();
			}
			catch (Exception ex)
			{
				throw new ApplicationException("Licensing (Error:3)", ex);
			}
		}
		#endregion
	}
}
