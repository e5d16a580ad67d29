/*
 * Wraps the store connection made by InAppServerCommunication.Create. It caches the product list
 * that connection reports and re-raises it as ProductsListUpdated, and it passes purchase requests
 * straight through.
 */
using UnityEngine;

public class InAppManager
{
	private readonly InAppServerCommunication mServerCommunication;
	/// <summary>
	/// Null until the first product list arrives.
	/// </summary>
	private InAppProduct[] mInAppProductList;

	public InAppManager()
	{
		mServerCommunication = InAppServerCommunication.Create();
		mServerCommunication.ProductsListUpdated += OnProductsListReceived;
	}

	public event System.Action<InAppProduct[]> ProductsListUpdated;

	public event System.Action<InAppProduct> ProductsPurchaseReceived;

	public InAppProduct[] InAppProducts
	{
		get { return mInAppProductList; }
	}

	private void OnProductsListReceived(InAppProduct[] iProducts)
	{
		// The list is cached before the event is raised, so handlers reading InAppProducts see the
		// new list.
		mInAppProductList = iProducts;

		if (ProductsListUpdated != null)
		{
			ProductsListUpdated(iProducts);
		}
	}

	private void OnProductsPurchaseReceived(InAppProduct iProduct)
	{
		if (ProductsPurchaseReceived != null)
		{
			ProductsPurchaseReceived(iProduct);
		}
	}

	private void OnNetworkStatusChanged(InternetReachabilityVerifier.Status iStatus)
	{
		if (iStatus != InternetReachabilityVerifier.Status.NetVerified)
		{
			return;
		}

		if (mServerCommunication.connectionStatus != InAppServerCommunication.ConnectionStatus.Disconnected)
		{
			return;
		}

		mServerCommunication.Connect();
	}

	public void TryPurchaseInApp(InAppProduct iProduct)
	{
		mServerCommunication.TryPurchaseInApp(iProduct);
	}
}
