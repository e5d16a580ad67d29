/*
 * Base for a store connection. It watches network status and calls Connect once the network is
 * verified while the link is disconnected. Derived classes get protected helpers that raise the
 * product list, purchase, consume and error events. Create decides which concrete class is used.
 */
using System;
using Assets.Scripts.Network;

public abstract class InAppServerCommunication
{
	public enum ConnectionStatus
	{
		Disconnected = 0,
		EstablishingConnection,
		Connected
	}

	#region variables
	protected InAppProduct[] mInAppProducts;

	public abstract InAppProduct[] inAppPlaceholderProducts { get; }

	public abstract ConnectionStatus connectionStatus { get; }


	public InAppServerCommunication()
	{
		// The handler is called at once with the current state, so a connection can start without
		// waiting for a change. This runs inside the base constructor, so derived overrides of
		// connectionStatus and Connect execute before the derived constructor body.
		NetworkController.networkStatusChanged += OnNetworkStatusChanged;

		OnNetworkStatusChanged(NetworkController.networkState);
	}

	public abstract void Connect();

	public abstract void TryPurchaseInApp(InAppProduct iProduct);

	public abstract void TryConsumeInApp(InAppProduct iPurchasedProduct);

	public event Action<InAppProduct[]> ProductsListUpdated;

	public event Action<InAppProduct> ProductPurchaseReceived;

	public event Action<InAppProduct> ProductConsumeReceived;

	public event Action TransactionError;
	#endregion


	#region properties
	public InAppProduct[] inAppProducts
	{
		// Null until a derived class assigns mInAppProducts.
		get { return mInAppProducts; }
	}

	#endregion


	#region methods
	public static InAppServerCommunication Create()
	{
		// Always returns the Android implementation.
		return new InAppAndroidCommunication();
	}

	private void OnNetworkStatusChanged(InternetReachabilityVerifier.Status iStatus)
	{
		if (iStatus != InternetReachabilityVerifier.Status.NetVerified)
		{
			return;
		}

		// Only a Disconnected link reconnects. An attempt in progress or a live connection is left
		// alone.
		if (connectionStatus == ConnectionStatus.Disconnected)
		{
			Connect();
		}
	}

	/// <summary>
	/// Each raiser checks for subscribers first, so raising an event with no handlers attached does
	/// nothing.
	/// </summary>
	protected void OnProductsListUpdated(InAppProduct[] iAppProducts)
	{
		if (ProductsListUpdated != null)
		{
			ProductsListUpdated(iAppProducts);
		}
	}

	protected void OnProductPurchased(InAppProduct iAppProduct)
	{
		if (ProductPurchaseReceived != null)
		{
			ProductPurchaseReceived(iAppProduct);
		}
	}

	protected void OnProductConsumed(InAppProduct iAppProduct)
	{
		if (ProductConsumeReceived != null)
		{
			ProductConsumeReceived(iAppProduct);
		}
	}

	protected void OnTransactionError()
	{
		if (TransactionError != null)
		{
			TransactionError();
		}
	}
	#endregion
}
