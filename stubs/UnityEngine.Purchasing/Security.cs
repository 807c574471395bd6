// Stands in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security) and the tangle
// classes Unity generates to hold the obfuscated store keys. No key is made here: the tangles
// hold no data, and CrossPlatformValidator refuses every receipt (IAPSecurityException).
using System;

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException() { }

		public IAPSecurityException(string message) : base(message) { }
	}

	/// <summary>A validated receipt (never made here: validation always refuses).</summary>
	public interface IPurchaseReceipt
	{
	}

	public class GooglePlayReceipt : IPurchaseReceipt
	{
	}

	public class UnityChannelReceipt : IPurchaseReceipt
	{
	}

	public class AppleInAppPurchaseReceipt : IPurchaseReceipt
	{
	}

	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
		}

		/// <summary>Refuses every receipt: there is no key to check a signature with.</summary>
		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			throw new IAPSecurityException("No store key here: the receipt cannot be validated");
		}
	}

	/// <summary>Generated holder of the Google Play public key: empty here.</summary>
	public class GooglePlayTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}

	/// <summary>Generated holder of Apple's root certificate: empty here.</summary>
	public class AppleTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}
}
