// Stand-in for the store's billing service: lists products from its own data and answers every purchase unpaid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Billing
{
    /// <summary>
    /// One product as the store lists it.
    /// </summary>
    public class StoreProduct
    {
        public string id;
        public string title;
        public float price;
        public string currencyCode;
        public string currencySymbol;
    }

    public enum PurchaseResult
    {
        Purchased,
        /// <summary>No payment was made.</summary>
        Unpaid,
        /// <summary>The store lists no product with that id, or the client is not connected.</summary>
        Unavailable
    }

    /// <summary>
    /// A connection to the store. Every purchase is answered Unpaid unless a test has called
    /// AcceptNextPurchase. A paid purchase is owned until consumed by its token.
    /// </summary>
    public class BillingClient
    {
        /// <summary>
        /// The store's products: the gem packs, in the order the shop shows them, and the in-app
        /// character.
        /// </summary>
        private static readonly StoreProduct[] sProducts =
        {
            new StoreProduct { id = "gems_small", title = "Handful of Gems", price = 0.99f, currencyCode = "USD", currencySymbol = "$" },
            new StoreProduct { id = "gems_medium", title = "Pouch of Gems", price = 4.99f, currencyCode = "USD", currencySymbol = "$" },
            new StoreProduct { id = "gems_large", title = "Sack of Gems", price = 9.99f, currencyCode = "USD", currencySymbol = "$" },
            new StoreProduct { id = "gems_huge", title = "Chest of Gems", price = 19.99f, currencyCode = "USD", currencySymbol = "$" },
            new StoreProduct { id = "character_zombie_pirate", title = "Pirate Zombie", price = 1.99f, currencyCode = "USD", currencySymbol = "$" }
        };

        /// <summary>
        /// Owned purchases: token to product id. Shared by all clients, as the store is one.
        /// </summary>
        private static readonly Dictionary<string, string> sOwned = new Dictionary<string, string>();

        private static int sPurchasesToAccept;

        public bool isConnected { get; private set; }

        /// <summary>
        /// For tests only: the next purchase is answered Purchased.
        /// </summary>
        public static void AcceptNextPurchase()
        {
            lock (sOwned)
            {
                sPurchasesToAccept++;
            }
        }

        public bool Connect()
        {
            isConnected = true;
            return true;
        }

        public StoreProduct[] ListProducts()
        {
            return isConnected ? sProducts.ToArray() : new StoreProduct[0];
        }

        /// <summary>
        /// On Purchased, outToken names the purchase for Consume; otherwise it is null.
        /// </summary>
        public PurchaseResult Purchase(string iProductId, out string outToken)
        {
            outToken = null;
            if (!isConnected || !sProducts.Any(_product => _product.id == iProductId))
            {
                return PurchaseResult.Unavailable;
            }

            lock (sOwned)
            {
                if (sPurchasesToAccept == 0)
                {
                    return PurchaseResult.Unpaid;
                }

                sPurchasesToAccept--;
                outToken = Guid.NewGuid().ToString("N");
                sOwned.Add(outToken, iProductId);
                return PurchaseResult.Purchased;
            }
        }

        /// <summary>
        /// Uses up an owned purchase so it can be bought again; false for an unknown token.
        /// </summary>
        public bool Consume(string iToken)
        {
            lock (sOwned)
            {
                return isConnected && iToken != null && sOwned.Remove(iToken);
            }
        }
    }
}
