/*
 * StoreHandler and InAppStore each require the other, so adding either adds both. Purchase only
 * holds one purchase's order, token, payload, state, time and raw JSON.
 */
using UnityEngine;

[RequireComponent(typeof(InAppStore))]
public class StoreHandler : MonoBehaviour
{
	public string payload;
	private AndroidJavaObject pluginUtilsClass;
	private AndroidJavaObject activityContext;
}
	

public class Purchase
{
	public string orderId;
	public string purchaseToken;
	public string payload;
	public string packageName;
	public int purchaseState;
	public string purchaseTime;
	public string productId;
	public string json;
}
