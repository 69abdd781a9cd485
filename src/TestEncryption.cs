/*
 * Decrypts an embedded Base64 string with DES at Start and logs the result. The key is four fixed
 * ASCII characters followed by the first four characters of the device's unique identifier, so the
 * output depends on the device. Decrypt checks the key size and data length, switches to ECB with
 * PKCS7 padding and decodes the plaintext as UTF-8, logging details in debug builds.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

public class TestEncryption : MonoBehaviour {
	private byte[] bytes;

	string str = "hD12iUhZxKOTyg7jgO/95pxibZXJY0AJLGgQ1Yi0PtRzN3+/EZtyfRDi5dau4xdoIFWgm+aUc+tvP7slY9sR10aU5y0t3BnD/0DwCvUz//m7PsxJ76Ly5Y0Ip6/lxc6L6mPjBuZVavLOH9TcJHxnYEDkg+sqnYapNGDD74/5VUGIE/Bz5Mrb9f+07qioZsWx2W53Pt4F4ZHUyMf4jz+5yxk3fiu8GPzzsSCOLoKHoqKPhbP7DsWf3dDrmfXrtRgfwsDOxtSOxMJTZk1RClkEFA+mi4yEGWEW72PFfOOnhSrnutpTkunLwvfNRHKdbyiGujepqWBFZfGyVqp64xVhIM87Obj+pSQ1hxKrQDyjsxbYzhloskCQYeneUmEJB7SIhNZEfmOhUwxRolmr/nxfP737OYREUzEzWpzsZWrIegCVGsfzZ54Mwnjm6kfUR22oXPPPp6kl0NsBTO7rHqlyhhCAqX/yuy9p3U1jITNwfUj7WxoegRS9DIvst5qwu4vOZ9+QAPa4wPFKKK0mz3Lf3JkdcM5ixOdcbbys6gpxKfHcGZpC8XkmkTb0MroS2Awmhk9lcojZVJSqD+aSVs5OmNxEPTl7qGhXrcI+SF8PKuWzIW/JDdBZxjN4NHu5lay5/ujyxrNhy5af+vnceNy9u4fuzVrvgH6sN1rCUFeOHO9gvM6mxPDRWN03FpvKqWNiz6d4hMrlahgNWUf9g4NPLKlgufT7PZb0lTt5enpCW9hmaEaiRZ8SE/1/uhUElFHuv1AYwipcCTwUsvZ1FquU8kQD7rpTAX67b9CiPs9xGJcNDmXBRNk/SmYK1vP/8oLuajFRSIR2jFm0oHrn5yKMF1lkAYmJ/dkDaA+hRhX0zpz5BrB2CXeNcCDYfbnNTTMUdxUYbETMGBxE0dy7TF1BN41v11UE8/uyq6zXkr+VPs/9lSqJrJz13uRPFIiW776Mci8UtvKzgrGLBB7+aEovd+O9263s4PUoc1BUbne+lmBfuz5rBGqVIxIxdXr08Ed";

	// Use this for initialization
	void Start () {
		// Gives 8 bytes when the identifier's first four characters are ASCII; DES takes only a
		// 64-bit key, which ValidKeySize checks below.
		bytes = Encoding.ASCII.GetBytes("XXXX" + SystemInfo.deviceUniqueIdentifier.Substring(0, 4));
	
		Debug.Log(Decrypt(str));
	}

	public string Decrypt(string cryptedString)
	{
		if (String.IsNullOrEmpty(cryptedString))
		{
			return String.Empty;
		}

		// FromBase64String throws FormatException on malformed input.
		var cryptedData = Convert.FromBase64String(cryptedString);
		using (DESCryptoServiceProvider cryptography = new DESCryptoServiceProvider())
		{
			if (!cryptography.ValidKeySize(bytes.Length * 8))
				throw new CryptographicException("Key with invalid size has been specified");

			// Data no longer than the 8-byte DES IV is rejected before decrypting.
			if (cryptedData.Length <= cryptography.IV.Length)
				throw new CryptographicException("Too short encrypted data has been specified");

			if (Debug.isDebugBuild) Debug.Log(cryptedString);
			if (Debug.isDebugBuild) Debug.Log(" Key: "+cryptography.Key+" Key Size: "+ cryptography.KeySize + " IV: "+cryptography.IV+" Mode: "+cryptography.Mode+" Padding: "+cryptography.Padding+" BlockSize: "+cryptography.BlockSize+" FeedbackSize: "+cryptography.FeedbackSize);

			// Mode and padding are set before CreateDecryptor so the decryptor uses them; in ECB
			// mode the IV argument has no effect.
			cryptography.Mode = CipherMode.ECB;
			cryptography.Padding = PaddingMode.PKCS7;
			cryptography.BlockSize = 64;

			using (ICryptoTransform decryptor = cryptography.CreateDecryptor(bytes, bytes))
			{
				// Decrypts all blocks in one call and removes the PKCS7 padding; a wrong key
				// typically fails the padding check and throws CryptographicException.
				byte[] decryptedValue=decryptor.TransformFinalBlock(cryptedData, 0, cryptedData.Length);
				string result = Encoding.UTF8.GetString(decryptedValue);

				if (Debug.isDebugBuild) Debug.Log("IV Length: " + cryptography.IV.Length);
				if (Debug.isDebugBuild) Debug.Log(result);

				return result;
			}
		}
	}
}
