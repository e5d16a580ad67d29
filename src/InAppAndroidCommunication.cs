using System.Collections.Generic;
using System.Linq;
using Billing;
using UnityEngine;

/// <summary>
/// Store backend for Android, over the store's billing client. A store product whose id is one of
/// the gem packs below is sold as gems; any other is the in-app character of that name.
/// </summary>
public class InAppAndroidCommunication : InAppServerCommunication
{
	/// <summary>
	/// Gem packs the shop offers, in display order: store product id, name shown while the store is
	/// not connected, gems given.
	/// </summary>
	private static readonly GemPack[] GemPacks =
	{
		new GemPack("gems_small", "Handful of Gems", 50),
		new GemPack("gems_medium", "Pouch of Gems", 300),
		new GemPack("gems_large", "Sack of Gems", 650),
		new GemPack("gems_huge", "Chest of Gems", 1400)
	};

	#region variables
	// Fields are set by their initializers, which run before the base constructor: that
	// constructor may already call Connect.
	private readonly BillingClient mBillingClient = new BillingClient();

	private ConnectionStatus mConnectionStatus = ConnectionStatus.Disconnected;

	/// <summary>
	/// Purchase tokens of bought products not yet consumed, by product id.
	/// </summary>
	private readonly Dictionary<string, string> mPurchaseTokens = new Dictionary<string, string>();

	private readonly InAppProduct[] mInAppPlaceholderProducts = GemPacks.Select(_pack => new InAppProduct {
		name = _pack.name,
		platformSpecificMeta = _pack.productId,
		inAppType = InAppProduct.InAppType.Gems,
		inAppValue = _pack.gems
	}).ToArray();
	#endregion


	#region properties
	public override InAppProduct[] inAppPlaceholderProducts
	{
		get { return mInAppPlaceholderProducts; }
	}

	public override ConnectionStatus connectionStatus
	{
		get { return mConnectionStatus; }
	}
	#endregion


	#region methods
	public override void Connect()
	{
		mConnectionStatus = ConnectionStatus.EstablishingConnection;

		if (mBillingClient.Connect() == false)
		{
			mConnectionStatus = ConnectionStatus.Disconnected;
			return;
		}

		mInAppProducts = mBillingClient.ListProducts().Select(CreateProduct).ToArray();
		mConnectionStatus = ConnectionStatus.Connected;

		OnProductsListUpdated(mInAppProducts);
	}

	/// <summary>
	/// Reports OnProductPurchased once paid; an unpaid or unavailable purchase reports
	/// OnTransactionError.
	/// </summary>
	public override void TryPurchaseInApp(InAppProduct iProduct)
	{
		string lToken;
		PurchaseResult lResult = mBillingClient.Purchase(iProduct.platformSpecificMeta, out lToken);

		if (lResult != PurchaseResult.Purchased)
		{
			Debug.Log("InApp purchase of " + iProduct.platformSpecificMeta + " not made: " + lResult);
			OnTransactionError();
			return;
		}

		mPurchaseTokens[iProduct.platformSpecificMeta] = lToken;
		OnProductPurchased(iProduct);
	}

	public override void TryConsumeInApp(InAppProduct iPurchasedProduct)
	{
		string lToken;
		if (mPurchaseTokens.TryGetValue(iPurchasedProduct.platformSpecificMeta, out lToken) == false || mBillingClient.Consume(lToken) == false)
		{
			OnTransactionError();
			return;
		}

		mPurchaseTokens.Remove(iPurchasedProduct.platformSpecificMeta);
		OnProductConsumed(iPurchasedProduct);
	}

	private static InAppProduct CreateProduct(StoreProduct iStoreProduct)
	{
		InAppProduct lProduct = new InAppProduct {
			name = iStoreProduct.title,
			platformSpecificMeta = iStoreProduct.id,
			price = iStoreProduct.price,
			currencyCode = iStoreProduct.currencyCode,
			currencySymbol = iStoreProduct.currencySymbol
		};

		GemPack lGemPack = GemPacks.FirstOrDefault(_pack => _pack.productId == iStoreProduct.id);
		if (lGemPack != null)
		{
			lProduct.inAppType = InAppProduct.InAppType.Gems;
			lProduct.inAppValue = lGemPack.gems;
		}
		else
		{
			lProduct.inAppType = InAppProduct.InAppType.Character;
			lProduct.characterName = iStoreProduct.id;
		}
		return lProduct;
	}
	#endregion


	private class GemPack
	{
		public readonly string productId;
		public readonly string name;
		public readonly int gems;

		public GemPack(string iProductId, string iName, int iGems)
		{
			productId = iProductId;
			name = iName;
			gems = iGems;
		}
	}
}
