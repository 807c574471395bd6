/*
 * Declares a purchase-validation result shape and a store component built on IAPWrapper. Adding
 * InAppStore also adds StoreHandler and CheckIABValidate.
 */
using UnityEngine;
using com.zalnonix.RMCL;
using UnityEngine.UI;

using validate = validateResult;

public class validateResult
{
	public bool isConsumed;
	public bool isRefund;
	public string kind;
	public string payload;
	public string time;
}

[RequireComponent(typeof(StoreHandler))]
[RequireComponent(typeof(CheckIABValidate))]
public class InAppStore : IAPWrapper
{

	Purchase currentPurchase;

	/// <summary>
	/// Overrides the wrapper's Buy with an empty body.
	/// </summary>
	public override void Buy(string pBundle)
	{

	}


}
