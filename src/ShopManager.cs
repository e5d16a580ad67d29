/*
 * Static shop logic that checks and spends the active profile's currencies and resources for
 * avatars, monster charges, chests, castle upgrades and resurrection, and that forwards in-app
 * purchases. Initialize must run first: it creates the reward generator and the in-app server
 * link, and it wires the link's purchase, consume, error and product-list events back into this
 * class. An in-app purchase opens a popup held in one static field. The purchase callback either
 * asks the server to consume the product (gems, packs) or grants the avatar, the consume callback
 * credits gems, and the popup is then ended; a transaction error ends it in its error state. Most
 * spending methods check affordability first, then deduct, save the profile and record an
 * analytics sink.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Actions available in shop.
/// </summary>
public static class ShopManager {
    /// <summary>
    /// Defines pricing check.
    /// </summary>
    public enum PriceCheck {
        /// <summary>
        /// All types of resources/coins/gems will be checked.
        /// </summary>
        AllValues,

        /// <summary>
        /// All resources according to parameters will be checked.
        /// </summary>
        OnlyResources,

        /// <summary>
        /// Only amount of gems will be checked only.
        /// </summary>
        OnlyGems,

        /// <summary>
        /// Only value of coins will be checked.
        /// </summary>
        OnlyCoins
    }
    
    /// <summary>
    /// Monster Charge price constant in successfull transaction.
    /// </summary>
    public const int MonsterChargeGemPrice = 8;

    /// <summary>
    /// Value of keys and gems for opening chests.
    /// </summary>
    public const int KeyChestPrice = 5, GoldChestPrice = 100;

    /// <summary>
    /// Local instance of RewardGenerator.
    /// </summary>
    private static RewardGenerator mRewardGenerator;

    /// <summary>
    /// Created in Initialize. Every property and method that touches the in-app system dereferences
    /// it, so they need Initialize to have run.
    /// </summary>
    private static InAppServerCommunication mInAppServerCommunication;

    /// <summary>
    /// The single popup for the in-app purchase in progress. A new TryPurchaseInApp replaces it,
    /// and it is cleared once it ends or when a transaction error arrives.
    /// </summary>
    private static InAppPurchasePopUp mOngoingInAppPurchasePopUp;

    #region Properties
    /// <summary>
    /// Is free chest available.
    /// </summary>
    public static bool freeChestAvailable { get { return ProfileManager.profile.freeChestCharged; } }

    /// <summary>
    /// Left time for free chest recharge if chest is not recharged.
    /// </summary>
    public static TimeSpan freeChestRechargeTimeLeft { get { return TimeManager.freeChestRechargeTimeLeft; } }

    public static bool isInAppSystemConnected {
        // True only when the server reports Connected and has also delivered a product list. A
        // connected link with a null list still counts as not connected.
        get { return mInAppServerCommunication.connectionStatus == InAppServerCommunication.ConnectionStatus.Connected && mInAppServerCommunication.inAppProducts != null; }
    }

    /// <summary>
    /// Returns list of available InApp product only if isInAppSystemConnected is true.
    /// </summary>
    public static InAppProduct[] inAppProducts {
        get {
            // When the system is not connected, placeholder products are returned instead, so
            // callers always get the placeholder list to show.
            if(isInAppSystemConnected == true)
                return mInAppServerCommunication.inAppProducts;
            else
                return mInAppServerCommunication.inAppPlaceholderProducts;
        }
    }
    #endregion
    #region Delegates
    /// <summary>
    /// Represents delegate on notify about updated list of InApp products.
    /// </summary>
    public static event System.Action<InAppProduct[]> InAppProductsListUpdated;

    /// <summary>
    /// Represents delegate on notify about amount of monster capture.
    /// </summary>
    public static event System.Action<List<CastleManager.PriceConstructor>> MonsterCaptureRewarded;
    #endregion

    /// <summary>
    /// Initializing shop manager;
    /// </summary>
    public static void Initialize() {
        mRewardGenerator = new RewardGenerator();
        mInAppServerCommunication = InAppServerCommunication.Create();
        mInAppServerCommunication.ProductPurchaseReceived += OnInAppPurchaseReceived;
        mInAppServerCommunication.ProductConsumeReceived += OnInAppConsumeReceived;
        mInAppServerCommunication.TransactionError += OnInAppTransactionError;
        // Relays product-list updates to this class's own event, so UI code can subscribe without
        // reaching the server object. The null check skips the relay when nobody listens.
        mInAppServerCommunication.ProductsListUpdated += (InAppProduct[] iProducts) => {
            if(InAppProductsListUpdated != null)
                InAppProductsListUpdated(iProducts);
        };
    }

    public static void TryPurchaseInApp(InAppProduct iProduct, Camera iPopUpCamera, System.Action OnCompletionCallback = null) {
        // Character products are refused with a logged error when they match no in-app avatar in
        // the database or when the avatar is already owned; other product types go straight
        // through.
        if (iProduct.inAppType == InAppProduct.InAppType.Character) {
            CharacterData characterData = GetProductMatchedAvatar(iProduct);
            if(characterData == null) {
                Debug.LogError("Unable to match Avatar InApp product with characters in database " + iProduct.characterName);
                return;
            }

            if(ProfileManager.GetAvatarPurchased(characterData.characterName) == true) {
                Debug.LogError("Trying to initialize inApp for already purchased character");
                return;
            }
        }

        // The popup is stored before the server request is sent, so purchase, consume and error
        // callbacks can find and end it.
        mOngoingInAppPurchasePopUp = new InAppPurchasePopUp(iPopUpCamera, iProduct, OnCompletionCallback);
        mInAppServerCommunication.TryPurchaseInApp(iProduct);
    }

    public static InAppProduct GetInAppProductForCharacter(string iCharacterInAppName) {
        if(string.IsNullOrEmpty(iCharacterInAppName) == true || inAppProducts == null) {
            return null;
        }

        // Matches characterName by exact, case-sensitive comparison against inAppProducts, which
        // may be the placeholder list when disconnected. Returns null for an empty name, a missing
        // list or no match.
        return inAppProducts.FirstOrDefault(_item => _item != null && string.IsNullOrEmpty(_item.characterName) == false && _item.characterName.Equals(iCharacterInAppName) == true);
    }

    /// <summary>
    /// Returns matching gems in app product. product must have price bigger or equal to iGemPrice.
    /// </summary>
    /// <param name="iGemPrice"></param>
    /// <returns></returns>
    public static InAppProduct GetGemsInAppSuggestion(int iGemPrice) {
        // Only real server products are considered, so a disconnected system yields null rather
        // than a placeholder.
        if(isInAppSystemConnected == false) {
            return null;
        }

        // Takes the first gems product in list order whose value covers the price, not the
        // smallest one. With packs of 50, 500 and 200 gems in that order and a price of 150, the
        // 500 pack is returned.
        return mInAppServerCommunication.inAppProducts.FirstOrDefault(_item => _item != null && _item.inAppType == InAppProduct.InAppType.Gems && _item.inAppValue >= iGemPrice);
    }
    #region InApp Callbacks
    private static void OnInAppPurchaseReceived(InAppProduct iPurchasedProduct) {
        Debug.Log("Received purchased product: " + iPurchasedProduct.name);
        // Gems and Pack purchases are only sent for consumption here; their crediting and popup
        // end happen in OnInAppConsumeReceived. Character purchases are not consumed: the avatar
        // is granted, saved and the popup ended in this method. Products of any other type are
        // only logged.
        if(iPurchasedProduct.inAppType == InAppProduct.InAppType.Gems) {
            mInAppServerCommunication.TryConsumeInApp(iPurchasedProduct);
            return;
        }

        if(iPurchasedProduct.inAppType == InAppProduct.InAppType.Pack) {
            mInAppServerCommunication.TryConsumeInApp(iPurchasedProduct);
            return;
        }

        if(iPurchasedProduct.inAppType == InAppProduct.InAppType.Character) {
            CharacterData characterData = GetProductMatchedAvatar(iPurchasedProduct);
            if(characterData == null) {
                Debug.LogError("Unable to match Avatar InApp product with characters in database " + iPurchasedProduct.characterName);
                return;
            }

            ProfileManager.AddPurchasedAvatar(characterData);
            ProfileManager.SaveActiveProfile();
            TryEndInAppPopup(iPurchasedProduct);
        }
    }

    /// <summary>
    /// Returns coresponding character data in <see cref="Database"/>, if avatar data is not find it will reture null;
    /// </summary>
    /// <param name="iPurchasedProduct"></param>
    /// <returns></returns>
    private static CharacterData GetProductMatchedAvatar(InAppProduct iPurchasedProduct) {
        // Compares the product's characterName with each InApp-priced character's
        // inAppAndroidName. When nothing matches, FirstOrDefault gives a default KeyValuePair
        // whose Value is null, which callers test for.
        KeyValuePair<string, CharacterData> matchedEntry = Database.Characters.mCharacterDatas.FirstOrDefault(_item => _item.Value.priceType == CharacterData.CharacterPriceType.InApp && string.IsNullOrEmpty(_item.Value.inAppAndroidName) == false && _item.Value.inAppAndroidName.Equals(iPurchasedProduct.characterName));
        return matchedEntry.Value;
    }

    private static void OnInAppConsumeReceived(InAppProduct iPurchasedProduct) {
        Debug.Log("Received consumed product: " + iPurchasedProduct.name);
        // Only Gems products add value here: inAppValue is credited, saved and recorded as an
        // analytics source. Every other type, after a logged error for Character, only reaches the
        // popup end below.
        if(iPurchasedProduct.inAppType == InAppProduct.InAppType.Gems) {
            ProfileManager.profile.gems += iPurchasedProduct.inAppValue;
            ProfileManager.SaveActiveProfile();
            AnalyticsManager.RecordResource(AnalyticsManager.FlowType.Source, Resource.Gems, iPurchasedProduct.inAppValue, "InApp", iPurchasedProduct.name);
        }
        else if(iPurchasedProduct.inAppType == InAppProduct.InAppType.Character) {
            Debug.LogError("Unexpected consumed InApp of type Character: " + iPurchasedProduct.name);
        }

        TryEndInAppPopup(iPurchasedProduct);
    }

    private static void TryEndInAppPopup(InAppProduct iPurchasedProduct) {
        // Does nothing when no popup is open. The popup itself decides whether the product belongs
        // to it; the field is cleared only when it agrees, otherwise it stays referenced and an
        // error is logged.
        if(mOngoingInAppPurchasePopUp != null) {
            bool popupEnded = mOngoingInAppPurchasePopUp.TryEndPopup(iPurchasedProduct);
            if(popupEnded == true) {
                mOngoingInAppPurchasePopUp = null;
            }
            else {
                Debug.LogError("Unable to end InApp Popup with product " + iPurchasedProduct);
            }
        }
    }

    private static void OnInAppTransactionError() {
        // Closes the open popup in its error state and forgets it; an error with no popup open is
        // ignored.
        if(mOngoingInAppPurchasePopUp != null) {
            mOngoingInAppPurchasePopUp.ErrorEnd();
            mOngoingInAppPurchasePopUp = null;
        }
    }
    #endregion
    /// <summary>
    /// Character specified by iCharacterName is purchased if amount of resource is sufficient.
    /// </summary>
    /// <param name="iCharacterData"></param>
    /// <returns>True if purchase was successful. When iCharacterName is invalid, avatar is already purchased or there is insufficiant amount of resource then false is returned.</returns>
    public static bool TryPurchaseAvatar(CharacterData iCharacterData) {
        // Checks run in order and return false at the first failure. The character must be a value
        // in the database and not already owned. It must not be priced as CastleUpgrade, InApp or
        // Free, and the matching balance must cover the price.
        if(!Database.Characters.mCharacterDatas.ContainsValue(iCharacterData)) {
            Debug.LogError("ProfileManager: Unable to purchase avatar " + iCharacterData.characterName + ". Character database does not countain target avatar.");
            return false;
        }

        if(GetAvatarPurchased(iCharacterData.characterName)) {
            Debug.LogError("ProfileManager: Unable to purchase avatar " + iCharacterData.characterName + ". Target avatar already purchased.");
            return false;
        }

        if((iCharacterData.priceType == CharacterData.CharacterPriceType.CastleUpgrade)) {
            Debug.LogError("ProfileManager: Unable to purchase avatar " + iCharacterData.characterName + ". CastleUpgrade price type not implemented.");
            return false;
        }

        if((iCharacterData.priceType == CharacterData.CharacterPriceType.InApp)) {
            Debug.LogError("ProfileManager: Unable to purchase avatar " + iCharacterData.characterName + ". InApp price type not implemented.");
            return false;
        }

        if((iCharacterData.priceType == CharacterData.CharacterPriceType.Free)) {
            Debug.LogError("ProfileManager: Unable to purchase avatar " + iCharacterData.characterName + ". Avatar is free and don't need to be purchased.");
            return false;
        }

        // Affordability is checked before any deduction, so a failed purchase changes nothing. A
        // price type other than Coins or Gems skips both this check and the deduction below.
        if(iCharacterData.priceType == CharacterData.CharacterPriceType.Coins) {
            if(ProfileManager.profile.coins < iCharacterData.coinPrice) {
                return false;
            }
        } else if(iCharacterData.priceType == CharacterData.CharacterPriceType.Gems) {
            if(ProfileManager.profile.gems < iCharacterData.gemPrice) {
                return false;
            }
        }

        if(iCharacterData.priceType == CharacterData.CharacterPriceType.Coins) {
            ProfileManager.profile.coins -= iCharacterData.coinPrice;
        }
        else if(iCharacterData.priceType == CharacterData.CharacterPriceType.Gems) {
            // Gem spending is recorded as an analytics sink; the coin branch above records none.
            ProfileManager.profile.gems -= iCharacterData.gemPrice;
            AnalyticsManager.RecordResource(AnalyticsManager.FlowType.Sink, Resource.Gems, iCharacterData.gemPrice, "Character Purchase", iCharacterData.characterName);
        }

        ProfileManager.AddPurchasedAvatar(iCharacterData);
        ProfileManager.SaveActiveProfile();
        return true;
    }

    /// <summary>
    /// Returns True if character was fully recharged.
    /// Returns False if character is already recharged or there is insufficiant amount of gems.
    /// </summary>
    /// <returns></returns>
    public static bool TryPurchaseMonsterCharges() {
        // Refuses when charges are already at or above MaxCharges. That keeps the price computed
        // next positive, since at least one charge is missing.
        if(ProfileManager.profile.monsterCharges >= MonsterComponent.MaxCharges) {
            return false;
        }

        int monsterChargeGemPrice = GetMonsterFullRechargePrice();
        if(ProfileManager.profile.gems < monsterChargeGemPrice) {
            return false;
        }

        ProfileManager.profile.gems -= monsterChargeGemPrice;
        // A purchase always refills to the maximum; partial top-ups are not offered.
        ProfileManager.profile.monsterCharges = MonsterComponent.MaxCharges;
        ProfileManager.SaveActiveProfile();
        AnalyticsManager.RecordResource(AnalyticsManager.FlowType.Sink, Resource.Gems, monsterChargeGemPrice, "Monster", "Buy Charges");
        return true;
    }

    /// <summary>
    /// Returns True if chest is successfully opened and outRewardsList will containt chest content.
    /// </summary>
    /// <returns></returns>
    public static bool TryConsumeChest( ChestType iType, out CastleManager.PriceConstructor[] outRewardsList ) {
        
        // Assigned first because an out parameter must be set on every return path. Callers get
        // null whenever false is returned.
        outRewardsList = null;

        // Each chest has its own gate. Wood needs the free chest to be charged, Silver needs
        // KeyChestPrice keys, and Gold needs GoldChestPrice gems.
        if(iType == ChestType.Wood && freeChestAvailable == false) {
            return false;
        }

        if(iType == ChestType.Silver && CheckCanBuySilverChest() == false) {
            return false;
        }

        if(iType == ChestType.Gold && CheckCanBuyGoldChest() == false) {
            return false;
        }

        // The reward is generated before anything is paid, so a null or empty reward aborts with
        // the free charge and balances untouched.
        List<CastleManager.PriceConstructor> reward = mRewardGenerator.GenerateChestReward(iType);
        if(reward == null || reward.Count == 0) {
            Debug.LogError("ShopManger: Unable to generate reward for " + iType);
            return false;
        }

        if(iType == ChestType.Wood) {
            // Opening the wood chest uses up the free charge and stores the current UTC time in
            // the profile.
            ProfileManager.profile.freeChestCharged = false;
            ProfileManager.profile.mFreeChestRechargeTimestamp = DateTimeOffset.UtcNow;
        }
        else if(iType == ChestType.Silver) {
            ProfileManager.profile.keys -= KeyChestPrice;
            AnalyticsManager.RecordResource(AnalyticsManager.FlowType.Sink, Resource.Keys, KeyChestPrice, "Chest", "Open Silver");
        }
        else if(iType == ChestType.Gold) {
            ProfileManager.profile.gems -= GoldChestPrice;
            AnalyticsManager.RecordResource(AnalyticsManager.FlowType.Sink, Resource.Gems, GoldChestPrice, "Chest", "Open Gold");
        }

        // The reward is written into the profile before the single save, so cost and gain are
        // persisted together.
        ProfileManager.SaveResources(reward);
        ProfileManager.SaveActiveProfile();
        AnalyticsManager.RecordResources(AnalyticsManager.FlowType.Source, reward, "Chest", iType.ToString());
        outRewardsList = reward.ToArray();
        return true;
    }

    /// <summary>
    /// Returns True if node purchase was succesful.
    /// </summary>
    /// <param name="iNode"></param>
    /// <returns></returns>
    public static bool TryPurchaseCastleUpgrade( CastleManager.Node iNode ) {
        PlayerProfile profile = ProfileManager.profile;
        // Payment follows only after CheckCanPurchaseNode confirms that every price component is
        // covered. No SaveActiveProfile call happens in this method.
        if(!CheckCanPurchaseNode(iNode))
            return false;

        // Each component is subtracted only when positive, so zero or negative entries leave that
        // balance as it is.
        if(iNode.price.coins > 0)
            profile.coins -= iNode.price.coins;
        if(iNode.price.gems > 0)
            profile.gems -= iNode.price.gems;
        if(iNode.price.wood > 0)
            profile.resourcesWood -= iNode.price.wood;
        if(iNode.price.stone > 0)
            profile.resourcesStone -= iNode.price.stone;
        if(iNode.price.oil > 0)
            profile.resourcesOil -= iNode.price.oil;
        if(iNode.price.cobweb > 0)
            profile.resourcesCobweb -= iNode.price.cobweb;
        if(iNode.price.bone > 0)
            profile.resourcesBone -= iNode.price.bone;
        if(iNode.price.amber > 0)
            profile.resourcesAmber -= iNode.price.amber;
        if(iNode.price.eye > 0)
            profile.resourcesEye -= iNode.price.eye;
        if(iNode.price.heart > 0)
            profile.resourcesHeart -= iNode.price.heart;
        if(iNode.price.brain > 0)
            profile.resourcesBrain -= iNode.price.brain;

        // The whole price becomes a list of resource entries for one analytics sink record.
        List<CastleManager.PriceConstructor> constructs = iNode.price.DeconstructToList();
        AnalyticsManager.RecordResources(AnalyticsManager.FlowType.Sink, constructs, "Castle Upgrade", iNode.name);
        return true;
    }

    /// <summary>
    /// Returns True if level is succesfully resurrected.
    /// </summary>
    /// <param name="iResurrectionPrice"></param>
    /// <returns></returns>
    public static bool TryResurrect(int iResurrectionPrice) {
        // The caller supplies the gem price. With 30 gems, a price of 40 fails and nothing is
        // spent, while a price of 25 leaves 5 gems and is saved.
        if(ProfileManager.profile.gems < iResurrectionPrice)
            return false;
        
        ProfileManager.profile.gems -= iResurrectionPrice;
        ProfileManager.SaveActiveProfile();
        AnalyticsManager.RecordResource(AnalyticsManager.FlowType.Sink, Resource.Gems, iResurrectionPrice, "Run Session", "Resurrection");
        return true;
    }

    /// <summary>
    /// Returns true if the specified Avatar is purchased.
    /// </summary>
    /// <param name="iName"></param>
    /// <returns></returns>
    public static bool GetAvatarPurchased(string iName) { return ProfileManager.GetAvatarPurchased(iName); }

    /// <summary>
    /// Returns gem price for fully recharging monster charges.
    /// </summary>
    /// <returns></returns>
    public static int GetMonsterFullRechargePrice() {
        // The cost scales with the missing charges. If MaxCharges were 5 and 2 charges remain, the
        // 3 missing ones at MonsterChargeGemPrice 8 cost 24 gems. With full charges the result is
        // 0.
        int monsterChargesToBuy = MonsterComponent.MaxCharges - ProfileManager.profile.monsterCharges;
        return monsterChargesToBuy * MonsterChargeGemPrice;
    }

    /// <summary>
    /// Checks if node can be purchased.
    /// </summary>
    /// <param name="iNode"></param>
    /// <returns></returns>
    public static bool CheckCanPurchaseNode( CastleManager.Node iNode ) {
        // Components are checked in a fixed order, stopping at the first one the profile can't
        // cover. Keys are not part of a node price.
        if(!CheckHasSufficientResource(Resource.Coins, iNode.price.coins))
            return false;
        if(!CheckHasSufficientResource(Resource.Gems, iNode.price.gems))
            return false;
        if(!CheckHasSufficientResource(Resource.Wood, iNode.price.wood))
            return false;
        if(!CheckHasSufficientResource(Resource.Stone, iNode.price.stone))
            return false;
        if(!CheckHasSufficientResource(Resource.Oil, iNode.price.oil))
            return false;
        if(!CheckHasSufficientResource(Resource.Cobweb, iNode.price.cobweb))
            return false;
        if(!CheckHasSufficientResource(Resource.Bone, iNode.price.bone))
            return false;
        if(!CheckHasSufficientResource(Resource.Amber, iNode.price.amber))
            return false;
        if(!CheckHasSufficientResource(Resource.Eye, iNode.price.eye))
            return false;
        if(!CheckHasSufficientResource(Resource.Heart, iNode.price.heart))
            return false;
        if(!CheckHasSufficientResource(Resource.Brain, iNode.price.brain))
            return false;
        return true;
    }

    /// <summary>
    /// Checks if the player can afford the given amount of resource.
    /// </summary>
    /// <param name="iResource"></param>
    /// <param name="iValue"></param>
    /// <returns></returns>
    public static bool CheckHasSufficientResource( Resource iResource, int iValue ) {
        PlayerProfile profile = ProfileManager.profile;
        // Compares the matching profile balance using >=, so an exact balance is enough; 100 coins
        // afford a price of 100. A Resource value not listed here throws
        // ArgumentOutOfRangeException.
        switch(iResource) {
        case Resource.Coins: return profile.coins >= iValue;
        case Resource.Gems: return profile.gems >= iValue;
        case Resource.Keys: return profile.keys >= iValue;
        case Resource.Wood: return profile.resourcesWood >= iValue;
        case Resource.Stone: return profile.resourcesStone >= iValue;
        case Resource.Oil: return profile.resourcesOil >= iValue;
        case Resource.Cobweb: return profile.resourcesCobweb >= iValue;
        case Resource.Bone: return profile.resourcesBone >= iValue;
        case Resource.Amber: return profile.resourcesAmber >= iValue;
        case Resource.Eye: return profile.resourcesEye >= iValue;
        case Resource.Heart: return profile.resourcesHeart >= iValue;
        case Resource.Brain: return profile.resourcesBrain >= iValue;
        default: throw new ArgumentOutOfRangeException("iResource", iResource, null);
        }
    }

    /// <summary>
    /// Does player have enough amount of keys to open a silver chest.
    /// </summary>
    /// <returns></returns>
    public static bool CheckCanBuySilverChest() {
        // Exactly KeyChestPrice (5) keys is enough; the keys are only spent in TryConsumeChest.
        return (ProfileManager.profile.keys >= KeyChestPrice);
    }

    /// <summary>
    /// Does player have enough amount of gems to open a gold chest.
    /// </summary>
    /// <returns></returns>
    public static bool CheckCanBuyGoldChest() {
        // Exactly GoldChestPrice (100) gems is enough; the gems are only spent in TryConsumeChest.
        return (ProfileManager.profile.gems >= GoldChestPrice);
    }

    /// <summary>
    /// Returns true if the player can afford the price. Otherwise returns false and fills outInsufficientResources.
    /// </summary>
    /// <param name="iPrice"></param>
    /// <param name="outInsufficientResources"></param>
    /// <returns></returns>
    public static bool CheckCanAffordPrice( CastleManager.Price iPrice, out List<CastleManager.PriceConstructor> outInsufficientResources, PriceCheck iPriceCheck = PriceCheck.AllValues ) {
        PlayerProfile profile = ProfileManager.profile;
        // Unlike CheckCanPurchaseNode, this does not stop at the first shortfall. Every checked
        // component that falls short is listed with the missing amount. With a price of 300 coins
        // and 10 stone, and a profile holding 120 coins and 4 stone, AllValues yields Coins 180
        // and Stone 6.
        List<CastleManager.PriceConstructor> insufficientResources = new List<CastleManager.PriceConstructor>();

        if(iPriceCheck == PriceCheck.AllValues || iPriceCheck == PriceCheck.OnlyCoins) {
            if(!CheckHasSufficientResource(Resource.Coins, iPrice.coins)) {
                insufficientResources.Add(new CastleManager.PriceConstructor(Resource.Coins, iPrice.coins - profile.coins));
            }
        }

        if(iPriceCheck == PriceCheck.AllValues || iPriceCheck == PriceCheck.OnlyGems) {
            if(!CheckHasSufficientResource(Resource.Gems, iPrice.gems)) {
                insufficientResources.Add(new CastleManager.PriceConstructor(Resource.Gems, iPrice.gems - profile.gems));
            }
        }

        // OnlyResources covers the nine material resources but neither coins nor gems.
        if(iPriceCheck == PriceCheck.AllValues || iPriceCheck == PriceCheck.OnlyResources) {
            if(!CheckHasSufficientResource(Resource.Wood, iPrice.wood)) {
                insufficientResources.Add(new CastleManager.PriceConstructor(Resource.Wood, iPrice.wood - profile.resourcesWood));
            }
            if(!CheckHasSufficientResource(Resource.Stone, iPrice.stone)) {
                insufficientResources.Add(new CastleManager.PriceConstructor(Resource.Stone, iPrice.stone - profile.resourcesStone));
            }
            if(!CheckHasSufficientResource(Resource.Oil, iPrice.oil)) {
                insufficientResources.Add(new CastleManager.PriceConstructor(Resource.Oil, iPrice.oil - profile.resourcesOil));
            }
            if(!CheckHasSufficientResource(Resource.Cobweb, iPrice.cobweb)) {
                insufficientResources.Add(new CastleManager.PriceConstructor(Resource.Cobweb, iPrice.cobweb - profile.resourcesCobweb));
            }
            if(!CheckHasSufficientResource(Resource.Bone, iPrice.bone)) {
                insufficientResources.Add(new CastleManager.PriceConstructor(Resource.Bone, iPrice.bone - profile.resourcesBone));
            }
            if(!CheckHasSufficientResource(Resource.Amber, iPrice.amber)) {
                insufficientResources.Add(new CastleManager.PriceConstructor(Resource.Amber, iPrice.amber - profile.resourcesAmber));
            }
            if(!CheckHasSufficientResource(Resource.Eye, iPrice.eye)) {
                insufficientResources.Add(new CastleManager.PriceConstructor(Resource.Eye, iPrice.eye - profile.resourcesEye));
            }
            if(!CheckHasSufficientResource(Resource.Heart, iPrice.heart)) {
                insufficientResources.Add(new CastleManager.PriceConstructor(Resource.Heart, iPrice.heart - profile.resourcesHeart));
            }
            if(!CheckHasSufficientResource(Resource.Brain, iPrice.brain)) {
                insufficientResources.Add(new CastleManager.PriceConstructor(Resource.Brain, iPrice.brain - profile.resourcesBrain));
            }
        }
        // The output list is always assigned, and it is empty exactly when the method returns
        // true.
        outInsufficientResources = insufficientResources;
        return insufficientResources.Count == 0;
    }

    public static void RewardMonsterCapture(string iSetName, int iSetLoop) {
        // The reward is not added to the profile here. It is only passed to MonsterCaptureRewarded
        // subscribers, and with no subscriber it is dropped after an error is logged.
        List<CastleManager.PriceConstructor> rewards = mRewardGenerator.GenerateMonsterCapture(iSetName, iSetLoop);
        if(MonsterCaptureRewarded != null)
            MonsterCaptureRewarded(rewards);
        else
            Debug.LogError("ShopManager: No subscribers to RewardMonsterCapture, rewards hasn't been broadcasted");
    }

    /// <summary>
    /// Returns amount of "buttons" that are available for player to click, returns 0 when there is nothing for this moment.
    /// </summary>
    /// <returns></returns>
    public static int GetShopWindowIndication() {
        // Counts at most two actions, an available free chest and enough keys for a silver chest,
        // so the result is 0, 1 or 2. Gold chest affordability is not counted.
        int counter = 0;
        if(freeChestAvailable == true) {
            counter++;
        }

        if(CheckCanBuySilverChest() == true) {
            counter++;
        }

        return counter;
    }
}
