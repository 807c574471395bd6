// Stands in for com.zalnonix.RMCL's CheckIABValidate, the billing-validation component InAppStore
// requires (an unidentified plug-in). No purchase is validated here: it holds nothing and accepts
// nothing.
namespace com.zalnonix.RMCL
{
	public class CheckIABValidate : UnityEngine.MonoBehaviour
	{
	}
}
