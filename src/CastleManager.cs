/*
 * Keeps a fixed catalogue of castle upgrade nodes, tracks which ones are built and unlocked, and
 * sums the effects of built nodes into one CastleEffects snapshot. Initialize fills the node array
 * from LoadNodes; UpdateNodeStatus, GetCountOfPossibleUpgrades and GetCastleUpgradeBuilt all read
 * that array, so they rely on Initialize having run. TryBuild rejects a node whose name is already
 * saved, asks ShopManager to charge its price, and adds the name to the front of the profile's
 * builtNodes array. It then saves the profile, refreshes node status and effects, and raises
 * castleNodeBuilt. Price holds one amount per resource, filled from PriceConstructor pairs, and
 * turns those amounts back into GUI elements, icons or constructor lists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public static class CastleManager 
{
    /// <summary>
    /// Outcome of TryBuild: Error when the node's name is already in the saved list, NoResources
    /// when the shop purchase fails, Success once the name is recorded and saved.
    /// </summary>
    public enum BuildResult
    {
        Success,
        NoResources,
        Error
    }

    /// <summary>
    /// One upgrade in the castle tree. Its name is the key matched by exact string equality against
    /// the profile's builtNodes and against other nodes' mNodeUnlocks. isBuilt and isUnlocked are
    /// runtime flags that UpdateNodeStatus rewrites from the profile each time it runs.
    /// </summary>
    public class Node
    {
        public string name;
        public string description;
        public string menuIcon;
        public Vector2 menuPosition;
        /// <summary>
        /// Names of nodes that become unlocked while this node is built. A name that matches no
        /// node's name has no effect.
        /// </summary>
        public string[] mNodeUnlocks;
        /// <summary>
        /// When true, UpdateNodeStatus marks the node unlocked whatever else is built.
        /// </summary>
        public bool mUnlockedByDefault = false;

        public Price price;
        /// <summary>
        /// Applied in array order by RecalculateCastleEffects, and only while the node is built;
        /// null or empty means the node adds nothing.
        /// </summary>
        public NodeEffect[] effects;
        
        public Node(params PriceConstructor[] iPriceConstructors)
        {
            // A missing price only logs an error: construction goes on, and Price returns early,
            // leaving every amount at zero.
            if (iPriceConstructors == null || iPriceConstructors.Length == 0) Debug.LogError("Castle Manager: Unable to initialize castle node. Price params is null.");
            price = new Price(iPriceConstructors);
        }

        public bool isBuilt { get; set; }
        public bool isUnlocked { get; set; }
    }

    /// <summary>
    /// A change that a built node makes to the shared CastleEffects accumulator. In the shown
    /// subclasses, displayable is false only for UpgradeCastleSpriteInMenu.
    /// </summary>
    public abstract class NodeEffect
    {
        public abstract bool displayable { get; }
        /// <summary>
        /// Called once per effect of each built node during a recalculation, so counter effects add
        /// up across nodes. The shown overrides only change fields of the passed object and never
        /// replace it.
        /// </summary>
        public abstract void Affect(ref CastleEffects iCastleEffects);
    }

    public class EnableSuperCoin : NodeEffect
    {
        public override bool displayable
        {
            get { return true; }
        }

        public override void Affect(ref CastleEffects iCastleEffects)
        {
            // Setting a flag rather than counting, so two built nodes with this effect give the
            // same result as one.
            iCastleEffects.superCoinEnabled = true;
        }
    }

    public class UpgradeCastleSpriteInMenu : NodeEffect
    {
        public override bool displayable
        {
            get { return false; }
        }

        public override void Affect(ref CastleEffects iCastleEffects)
        {
            // In the shown catalogue only Castle Lv3 and Castle Lv5 carry this effect, so the
            // level ends between 0 and 2.
            iCastleEffects.menuCastleSpriteLevel++;
        }
    }

    public class MutagenPower : NodeEffect
    {
        public override bool displayable
        {
            get { return true; }
        }

        public override void Affect(ref CastleEffects iCastleEffects)
        {
            // Only Castle Lv5 carries this effect in the catalogue, so the value is 0 or 1.
            iCastleEffects.mutagenPower++;
        }
    }

    public class MutationTime : NodeEffect
    {
        public override bool displayable
        {
            get { return true; }
        }

        public override void Affect(ref CastleEffects iCastleEffects)
        {
            // Like mutagenPower, this is raised only by Castle Lv5 in the catalogue, giving 0 or
            // 1.
            iCastleEffects.mutationTime++;
        }
    }

    /// <summary>
    /// Raises the level of the one boost chosen at construction; a node that raises two boosts
    /// needs two instances.
    /// </summary>
    public class AddBoostLevel : NodeEffect
    {
        public enum Boost
        {
            Magnet,
            Enchanter,
            Shield,
            Score
        }

        public readonly Boost mBoost;

        public AddBoostLevel(Boost iBoost)
        {
            mBoost = iBoost;
        }

        public override bool displayable
        {
            get { return true; }
        }

        public override void Affect(ref CastleEffects iCastleEffects)
        {
            // The default branch is reached only by a Boost value outside the four named members.
            // It logs the error and leaves the accumulator unchanged.
            switch (mBoost)
            {
                    case Boost.Magnet:
                        iCastleEffects.magnetBoostLevel++;
                        break;
                    case Boost.Enchanter:
                        iCastleEffects.enchanterBoostLevel++;
                        break;
                    case Boost.Shield:
                        iCastleEffects.shieldBoostLevel++;
                        break;
                    case Boost.Score:
                        iCastleEffects.scoreBoostLevel++;
                        break;
                    default:
                        Debug.LogError("CastleEffects: Unable to affect " + mBoost);
                        return;
            }
        }
    }

    /// <summary>
    /// Every node in the catalogue carries one AddMultiplier, so with the base of 1 the multiplier
    /// equals 1 plus the number of built nodes; for example, Castle Lv1 and Wombie built gives 3.
    /// </summary>
    public class AddMultiplier : NodeEffect
    {
        public override bool displayable
        {
            get { return true; }
        }

        public override void Affect(ref CastleEffects iCastleEffects)
        {
            iCastleEffects.multiplier++;
        }
    }

    /// <summary>
    /// The defaults describe a castle with nothing built. multiplier starts at 1, not 0, so the
    /// effects add on top of a neutral factor.
    /// </summary>
    public class CastleEffects
    {
        public int multiplier = 1;
        public int magnetBoostLevel = 0;
        public int enchanterBoostLevel = 0;
        public int shieldBoostLevel = 0;
        public int maxChallenges = 0;
        public bool superCoinEnabled = false;
        public int mutagenPower = 0;
        public int mutationTime = 0;
        public int scoreBoostLevel = 0;
        public int menuCastleSpriteLevel = 0;
    }

    /// <summary>
    /// Cost of a node per resource. The fields are readonly and set only in the constructor; any
    /// resource not passed in stays 0.
    /// </summary>
    public class Price
    {
        public readonly int wood;
        public readonly int stone;
        public readonly int oil;
        public readonly int cobweb;
        public readonly int bone;
        public readonly int amber;
        public readonly int eye;
        public readonly int heart;
        public readonly int brain;

        public readonly int coins;
        public readonly int gems;

        public Price(params PriceConstructor[] iPriceConstructors)
        {
            if (iPriceConstructors == null || iPriceConstructors.Length == 0) return;
            // When a resource appears twice, the later pair overwrites the earlier one; (Wood,5)
            // followed by (Wood,8) gives wood 8, not 13.
            foreach (var _constructor in iPriceConstructors)
            {
                switch (_constructor.resourceType)
                {
                    case Resource.Wood:
                        wood = _constructor.value;
                        break;
                    case Resource.Stone:
                        stone = _constructor.value;
                        break;
                    case Resource.Bone:
                        bone = _constructor.value;
                        break;
                    case Resource.Cobweb:
                        cobweb = _constructor.value;
                        break;
                    case Resource.Oil:
                        oil = _constructor.value;
                        break;
                    case Resource.Amber:
                        amber = _constructor.value;
                        break;
                    case Resource.Eye:
                        eye = _constructor.value;
                        break;
                    case Resource.Heart:
                        heart = _constructor.value;
                        break;
                    case Resource.Brain:
                        brain = _constructor.value;
                        break;
                    case Resource.Coins:
                        coins = _constructor.value;
                        break;
                    case Resource.Gems:
                        gems = _constructor.value;
                        break;
                    default:
                        // A Resource value outside the handled cases throws here, which also
                        // aborts the Node constructor that created this Price.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// True when any of the nine crafting resources is positive. Coins and gems are left out,
        /// so a price of 100 coins alone gives false; zero or negative amounts count as absent.
        /// </summary>
        public bool isContainsResources
        {
            get
            {
                if (wood > 0 ||
                    stone > 0 ||
                    oil > 0 ||
                    cobweb > 0 ||
                    bone > 0 ||
                    amber > 0 ||
                    eye > 0 ||
                    heart > 0 ||
                    brain > 0) return true;
                return false;
            }
        }

        /// <summary>
        /// Builds one GuiPriceElement under iRoot for each positive amount, in the fixed order
        /// wood, stone, bone, cobweb, oil, amber, eye, heart, brain, coins, gems. A price with
        /// nothing positive yields an empty array.
        /// </summary>
        public GuiPriceElement[] CreatePriceElements(GameObject iRoot)
        {
            var _list = new List<GuiPriceElement>();
            if (wood > 0) _list.Add(new GuiPriceElement(iRoot, Resource.Wood, wood));
            if (stone > 0) _list.Add(new GuiPriceElement(iRoot, Resource.Stone, stone));
            if (bone > 0) _list.Add(new GuiPriceElement(iRoot, Resource.Bone, bone));
            if (cobweb > 0) _list.Add(new GuiPriceElement(iRoot, Resource.Cobweb, cobweb));
            if (oil > 0) _list.Add(new GuiPriceElement(iRoot, Resource.Oil, oil));
            if (amber > 0) _list.Add(new GuiPriceElement(iRoot, Resource.Amber, amber));
            if (eye > 0) _list.Add(new GuiPriceElement(iRoot, Resource.Eye, eye));
            if (heart > 0) _list.Add(new GuiPriceElement(iRoot, Resource.Heart, heart));
            if (brain > 0) _list.Add(new GuiPriceElement(iRoot, Resource.Brain, brain));
            if (coins > 0) _list.Add(new GuiPriceElement(iRoot, Resource.Coins, coins));
            if (gems > 0) _list.Add(new GuiPriceElement(iRoot, Resource.Gems, gems));
            return _list.ToArray();
        }

        /// <summary>
        /// Same filtering as CreatePriceElements, but oil and cobweb come before bone here. Every
        /// icon gets iSize, 0.15 by default, and false as its last argument.
        /// </summary>
        public GuiPriceIcon[] CreatePriceIcons(GameObject iRoot, float iSize = 0.15f)
        {
            var _list = new List<GuiPriceIcon>();
            if (wood > 0) _list.Add(new GuiPriceIcon(iRoot, Resource.Wood, wood, iSize, false));
            if (stone > 0) _list.Add(new GuiPriceIcon(iRoot, Resource.Stone, stone, iSize, false));
            if (oil > 0) _list.Add(new GuiPriceIcon(iRoot, Resource.Oil, oil, iSize, false));
            if (cobweb > 0) _list.Add(new GuiPriceIcon(iRoot, Resource.Cobweb, cobweb, iSize, false));
            if (bone > 0) _list.Add(new GuiPriceIcon(iRoot, Resource.Bone, bone, iSize, false));
            if (amber > 0) _list.Add(new GuiPriceIcon(iRoot, Resource.Amber, amber, iSize, false));
            if (eye > 0) _list.Add(new GuiPriceIcon(iRoot, Resource.Eye, eye, iSize, false));
            if (heart > 0) _list.Add(new GuiPriceIcon(iRoot, Resource.Heart, heart, iSize, false));
            if (brain > 0) _list.Add(new GuiPriceIcon(iRoot, Resource.Brain, brain, iSize, false));
            if (coins > 0) _list.Add(new GuiPriceIcon(iRoot, Resource.Coins, coins, iSize, false));
            if (gems > 0) _list.Add(new GuiPriceIcon(iRoot, Resource.Gems, gems, iSize, false));
            return _list.ToArray();
        }

        /// <summary>
        /// Array form of DeconstructToList, with the same order and filtering.
        /// </summary>
        public PriceConstructor[] DeconstructToArray()
        {
            return DeconstructToList().ToArray();
        }

        /// <summary>
        /// Turns the price back into pairs, with coins and gems first, then crafting resources.
        /// Only positive amounts are kept, so passing the result to the Price constructor rebuilds
        /// equal amounts, though any zero or negative amount is dropped. Each call returns a new
        /// list.
        /// </summary>
        public List<PriceConstructor> DeconstructToList()
        {
            var _list = new List<PriceConstructor>();
            if (coins > 0) _list.Add(new CastleManager.PriceConstructor(Resource.Coins, coins));
            if (gems > 0) _list.Add(new CastleManager.PriceConstructor(Resource.Gems, gems));
            if (wood > 0) _list.Add(new CastleManager.PriceConstructor(Resource.Wood, wood));
            if (stone > 0) _list.Add(new CastleManager.PriceConstructor(Resource.Stone, stone));
            if (bone > 0) _list.Add(new CastleManager.PriceConstructor(Resource.Bone, bone));
            if (cobweb > 0) _list.Add(new CastleManager.PriceConstructor(Resource.Cobweb, cobweb));
            if (oil > 0) _list.Add(new CastleManager.PriceConstructor(Resource.Oil, oil));
            if (amber > 0) _list.Add(new CastleManager.PriceConstructor(Resource.Amber, amber));
            if (eye > 0) _list.Add(new CastleManager.PriceConstructor(Resource.Eye, eye));
            if (heart > 0) _list.Add(new CastleManager.PriceConstructor(Resource.Heart, heart));
            if (brain > 0) _list.Add(new CastleManager.PriceConstructor(Resource.Brain, brain));
            return _list;
        }
    }

    /// <summary>
    /// One resource and amount pair used to build a Price. The parameterless constructor leaves
    /// both fields at their defaults so they can be assigned afterwards.
    /// </summary>
    public class PriceConstructor
    {
        public Resource resourceType;
        public int value;

        public PriceConstructor()
        {
        }

        public PriceConstructor(Resource iResourceType, int iValue)
        {
            resourceType = iResourceType;
            value = iValue;
        }
    }

    /// <summary>
    /// Raised by TryBuild only after the save and the status refresh, so handlers already see the
    /// new isBuilt flags and castleEffects.
    /// </summary>
    public delegate void  CastleNodeBuiltHandler(Node iNode);
    public static event CastleNodeBuiltHandler castleNodeBuilt;
    /// <summary>
    /// Returns the internal array itself, not a copy, so changes that callers make to nodes affect
    /// the manager's state.
    /// </summary>
    public static Node[] nodes
    {
        get { return mNodes; }
    }

    private static Node[] mNodes;
    /// <summary>
    /// A new CastleEffects object is created on every recalculation, so a reference kept elsewhere
    /// still points at the older totals. It is null until the first recalculation.
    /// </summary>
    public static CastleEffects castleEffects
    {
        get { return mCastleEffects; }
    }
    private static CastleEffects mCastleEffects;

    /// <summary>
    /// Creates fresh Node objects each time it is called, so Node references taken before a
    /// repeated call no longer match the array. Status must be computed straight away, because all
    /// flags start false.
    /// </summary>
    public static void Initialize()
    {
        mNodes = LoadNodes();
        UpdateNodeStatus();
    }

    /// <summary>
    /// Unlock state is not checked here; this method only guards against a duplicate build and an
    /// unpaid price.
    /// </summary>
    public static BuildResult TryBuild(Node iNode)
    {
        // Duplicate check by name against the saved list, not against the isBuilt flag, so it
        // holds even if status has not been refreshed.
        if (ProfileManager.profile.builtNodes != null && ProfileManager.profile.builtNodes.FirstOrDefault(_node => _node.Equals(iNode.name)) != null)
        {
            Debug.LogError("CastleManager: Trying to build already built node " + iNode.name);
            return BuildResult.Error;
        }

        // ShopManager decides whether the price can be paid and performs the purchase; on false
        // nothing is recorded or saved.
        var _result = ShopManager.TryPurchaseCastleUpgrade(iNode);

        if (!_result) return BuildResult.NoResources;

        // On the first build a one-element array is created, and the name is written into slot 0
        // below.
        if (ProfileManager.profile.builtNodes == null) ProfileManager.profile.builtNodes = new string[1];
        else
        {
            // Grows the array by one and copies the old entries shifted up by one, so the newest
            // name sits at index 0. For example, ["Castle Lv1"] becomes a length-2 array, one
            // entry is copied into index 1, and then "Wombie" fills index 0.
            var _lastArray = ProfileManager.profile.builtNodes;
            ProfileManager.profile.builtNodes = new string[ProfileManager.profile.builtNodes.Length + 1];
            Array.Copy(_lastArray, 0, ProfileManager.profile.builtNodes, 1, ProfileManager.profile.builtNodes.Length - 1);
        }

        ProfileManager.profile.builtNodes[0] = iNode.name;
        // The profile is saved before status is refreshed and listeners are told, so a handler
        // reading the saved profile finds the new node.
        ProfileManager.SaveActiveProfile();

        // Recomputes isBuilt, isUnlocked and castleEffects so that they include the node just
        // built.
        UpdateNodeStatus();

        if (castleNodeBuilt != null) castleNodeBuilt(iNode);

        return BuildResult.Success;
    }

    /// <summary>
    /// Works in two passes. The first sets isBuilt from the saved names and gathers the unlock
    /// lists of built nodes; the second sets isUnlocked. The second pass must wait for the first,
    /// because a node can be unlocked by a node later in the array. Saved names that match no node
    /// are ignored.
    /// </summary>
    public static void UpdateNodeStatus()
    {
        var _builtNodes = ProfileManager.profile.builtNodes;
        var _unlocks = new List<string>();
        foreach (var _node in mNodes)
        {
            // With no saved list, no node counts as built, and no unlocks are gathered.
            if (_builtNodes == null) _node.isBuilt = false;
            else
            {
                var _value = _builtNodes.FirstOrDefault(_name => _name.Equals(_node.name)) != null;
                _node.isBuilt = _value;
                // Only built nodes pass on their unlocks. A node that is built but has no unlock
                // list is skipped here.
                if (!_value) continue;
                if (_node.mNodeUnlocks == null) continue;
                foreach (var _unlock in _node.mNodeUnlocks)
                {
                    _unlocks.Add(_unlock);
                }
            }
        }

        foreach (var _node in mNodes)
        {
            // With nothing built, only nodes flagged by default are unlocked; in the catalogue
            // that is Castle Lv1 alone. Building it adds "Wombie" to the unlocks on the next pass.
            if (_node.mUnlockedByDefault) _node.isUnlocked = true;
            else if (_unlocks.Count == 0) _node.isUnlocked = false;
            else
            {
                // Duplicate names in the gathered list do no harm, because the check only asks
                // whether a match exists.
                var _value = _unlocks.FirstOrDefault(_name => _name.Equals(_node.name)) != null;
                _node.isUnlocked = _value;
            }
        }

        // Effects are rebuilt on every status update, so castleEffects always follows the current
        // isBuilt flags.
        RecalculateCastleEffects();
    }

    /// <summary>
    /// Counts nodes the player could buy right now: unlocked, not yet built, and affordable
    /// according to ShopManager. It relies on the flags from the last UpdateNodeStatus.
    /// </summary>
    public static int GetCountOfPossibleUpgrades()
    {
        return mNodes.Count(_node => _node.isUnlocked && !_node.isBuilt && ShopManager.CheckCanPurchaseNode(_node));
    }

    /// <summary>
    /// Hard-coded catalogue. The unlock chain runs from Castle Lv1 through Wombie and the Butcher
    /// Shop levels up to Castle Lv5, with each entry in mNodeUnlocks matched exactly against a name
    /// here. Every node's price includes coins, and array order sets the order in which nodes are
    /// evaluated and counted.
    /// </summary>
    private static Node[] LoadNodes()
    {
        var _nodes = new Node[]
        {
            new Node(new PriceConstructor(Resource.Coins, 100)) {menuPosition = new Vector2(0f, -0.15f), name = "Castle Lv1", menuIcon = "Gui/Prorotype/Castle Gui/NodeIcons/CastleNodeIcon_CastleLv1", mNodeUnlocks = new [] {"Wombie"}, description = "Everyone has to\nstart somewhere\nEnables Challenges", mUnlockedByDefault = true, effects = new [] {new AddMultiplier()}},
            new Node(new PriceConstructor(Resource.Coins, 700), new PriceConstructor(Resource.Wood, 5), new PriceConstructor(Resource.Stone, 5)) {name = "Wombie", menuIcon = "Characters/Player/Zombie_Base_F/Character Source/ShopAvatar", menuPosition = new Vector2(0f, 0.35f), mNodeUnlocks = new [] {"Butcher Shop Lv1"}, effects = new [] {new AddMultiplier()}},
            new Node(new PriceConstructor(Resource.Coins, 1000), new PriceConstructor(Resource.Wood, 10), new PriceConstructor(Resource.Stone, 10), new PriceConstructor(Resource.Cobweb, 6)) {name = "Butcher Shop Lv1", menuIcon = "Gui/Prorotype/Castle Gui/NodeIcons/CastleNodeIcon_ButcherShop", menuPosition = new Vector2(0f, 0.9f), mNodeUnlocks = new [] {"Castle Lv2", "Gue Vat"}, effects = new NodeEffect[] {new AddMultiplier(), new AddBoostLevel(AddBoostLevel.Boost.Magnet)}},
            new Node(new PriceConstructor(Resource.Coins, 1500), new PriceConstructor(Resource.Wood, 15), new PriceConstructor(Resource.Stone, 15), new PriceConstructor(Resource.Bone, 6)) {menuPosition = new Vector2(-0.35f, 1.2f), name = "Gue Vat", menuIcon = "Gui/Prorotype/Castle Gui/NodeIcons/CastleNodeIcon_EnchantedGue", description = "Enables\nSuper Gue", effects = new NodeEffect[] {new AddMultiplier(), new EnableSuperCoin()}},
            new Node(new PriceConstructor(Resource.Coins, 1500), new PriceConstructor(Resource.Stone, 30), new PriceConstructor(Resource.Cobweb, 12), new PriceConstructor(Resource.Bone, 12)) {menuPosition = new Vector2(0f, 1.5f), name = "Castle Lv2", menuIcon = "Gui/Prorotype/Castle Gui/NodeIcons/CastleNodeIcon_CastleLv1", mNodeUnlocks = new [] {"Fat Guy", "Fat Girl", "Alien"}, description = "Humble accommodation\nfor mad scientist\nEnables Magnet", effects = new NodeEffect[] {new AddMultiplier(), new AddBoostLevel(AddBoostLevel.Boost.Shield)}},
            new Node(new PriceConstructor(Resource.Coins, 3000), new PriceConstructor(Resource.Wood, 70), new PriceConstructor(Resource.Oil, 12), new PriceConstructor(Resource.Bone, 30)) {menuIcon = "Characters/Player/Zombie_Base_M_Fat/Character Source/ShopAvatar", menuPosition = new Vector2(-0.35f, 1.8f), name = "Fat Guy", effects = new NodeEffect[] {new AddMultiplier(), new AddBoostLevel(AddBoostLevel.Boost.Score)}},
            new Node(new PriceConstructor(Resource.Coins, 3000), new PriceConstructor(Resource.Stone, 70), new PriceConstructor(Resource.Cobweb, 30), new PriceConstructor(Resource.Oil, 12)) {menuIcon = "Characters/Player/Zombie_Base_F_Fat/Character Source/ShopAvatar", menuPosition = new Vector2(0.35f, 1.8f), name = "Fat Girl", effects = new NodeEffect[] {new AddMultiplier(), new AddBoostLevel(AddBoostLevel.Boost.Score)}},
            new Node(new PriceConstructor(Resource.Coins, 5000), new PriceConstructor(Resource.Cobweb, 35), new PriceConstructor(Resource.Oil, 14), new PriceConstructor(Resource.Amber, 2)) {menuIcon = "Characters/Mutant/Mutant_03/Character Source/ShopAvatar", menuPosition = new Vector2(0f, 2.15f), name = "Alien", mNodeUnlocks = new [] {"Butcher Shop Lv2"}, effects = new NodeEffect[] {new AddMultiplier()}},
            new Node(new PriceConstructor(Resource.Coins, 7000), new PriceConstructor(Resource.Wood, 140), new PriceConstructor(Resource.Cobweb, 45), new PriceConstructor(Resource.Bone, 45)) {name = "Butcher Shop Lv2", menuIcon = "Gui/Prorotype/Castle Gui/NodeIcons/CastleNodeIcon_ButcherShop", menuPosition = new Vector2(0f, 2.65f), mNodeUnlocks = new [] {"Droke", "Homer", "Butcher Shop Lv3"}, effects = new NodeEffect[] {new AddMultiplier(), new AddBoostLevel(AddBoostLevel.Boost.Enchanter)}},
            new Node(new PriceConstructor(Resource.Coins, 10000), new PriceConstructor(Resource.Bone, 65), new PriceConstructor(Resource.Oil, 16), new PriceConstructor(Resource.Heart, 2)) {menuIcon = "Characters/Player/Drake/Character Source/ShopAvatar", menuPosition = new Vector2(-0.35f, 3f), name = "Droke", effects = new NodeEffect[] {new AddBoostLevel(AddBoostLevel.Boost.Magnet), new AddMultiplier()}},
            new Node(new PriceConstructor(Resource.Coins, 10000), new PriceConstructor(Resource.Cobweb, 85), new PriceConstructor(Resource.Oil, 16), new PriceConstructor(Resource.Brain, 2)) {menuIcon = "Characters/Player/Zimpson/Character Source/ShopAvatar", menuPosition = new Vector2(0.35f, 3f), name = "Homer", effects = new NodeEffect[] {new AddBoostLevel(AddBoostLevel.Boost.Shield), new AddMultiplier()}},
            new Node(new PriceConstructor(Resource.Coins, 11000), new PriceConstructor(Resource.Wood, 160), new PriceConstructor(Resource.Stone, 160), new PriceConstructor(Resource.Bone, 90)) {name = "Butcher Shop Lv3", menuIcon = "Gui/Prorotype/Castle Gui/NodeIcons/CastleNodeIcon_ButcherShop", menuPosition = new Vector2(0f, 3.35f), mNodeUnlocks = new [] {"Kratoz", "Hunter", "Butcher Shop Lv4"}, effects = new NodeEffect[] {new AddMultiplier(), new AddBoostLevel(AddBoostLevel.Boost.Enchanter)}},
            new Node(new PriceConstructor(Resource.Coins, 13000), new PriceConstructor(Resource.Cobweb, 90), new PriceConstructor(Resource.Bone, 90), new PriceConstructor(Resource.Amber, 7)) {menuIcon = "Characters/Player/Kratos/Character Source/ShopAvatar", menuPosition = new Vector2(-0.35f, 3.7f), name = "Kratoz", effects = new NodeEffect[] {new AddBoostLevel(AddBoostLevel.Boost.Shield), new AddMultiplier()}},
            new Node(new PriceConstructor(Resource.Coins, 13000), new PriceConstructor(Resource.Cobweb, 100), new PriceConstructor(Resource.Bone, 100), new PriceConstructor(Resource.Eye, 7)) {menuIcon = "Characters/Player/Hunter/Character Source/ShopAvatar", menuPosition = new Vector2(0.35f, 3.7f), name = "Hunter", effects = new NodeEffect[] {new AddBoostLevel(AddBoostLevel.Boost.Magnet), new AddMultiplier()}},
            new Node(new PriceConstructor(Resource.Coins, 14000), new PriceConstructor(Resource.Wood, 300), new PriceConstructor(Resource.Stone, 300), new PriceConstructor(Resource.Cobweb, 110)) {name = "Butcher Shop Lv4", menuIcon = "Gui/Prorotype/Castle Gui/NodeIcons/CastleNodeIcon_ButcherShop", menuPosition = new Vector2(0f, 4.05f), mNodeUnlocks = new [] {"Zich King", "Invader", "Castle Lv3"}, effects = new NodeEffect[] {new AddMultiplier(), new AddBoostLevel(AddBoostLevel.Boost.Enchanter)}},
            new Node(new PriceConstructor(Resource.Coins, 16000), new PriceConstructor(Resource.Cobweb, 150), new PriceConstructor(Resource.Oil, 25), new PriceConstructor(Resource.Brain, 5)) {menuIcon = "Characters/Player/Lich_King/Character Source/ShopAvatar", menuPosition = new Vector2(-0.35f, 4.4f), name = "Zich King", effects = new NodeEffect[] {new AddBoostLevel(AddBoostLevel.Boost.Magnet), new AddMultiplier()}},
            new Node(new PriceConstructor(Resource.Coins, 16000), new PriceConstructor(Resource.Bone, 150), new PriceConstructor(Resource.Oil, 25), new PriceConstructor(Resource.Heart, 4)) {menuIcon = "Characters/Player/Invader/Character Source/ShopAvatar", menuPosition = new Vector2(0.35f, 4.4f), name = "Invader", effects = new NodeEffect[] {new AddBoostLevel(AddBoostLevel.Boost.Shield), new AddMultiplier()}},
            new Node(new PriceConstructor(Resource.Coins, 17000), new PriceConstructor(Resource.Stone, 400), new PriceConstructor(Resource.Oil, 30), new PriceConstructor(Resource.Bone, 150)) {menuPosition = new Vector2(0f, 4.75f), name = "Castle Lv3", menuIcon = "Gui/Prorotype/Castle Gui/NodeIcons/CastleNodeIcon_CastleLv2", mNodeUnlocks = new [] {"Zat Signal"}, effects = new NodeEffect[] {new AddMultiplier(), new UpgradeCastleSpriteInMenu(), new AddBoostLevel(AddBoostLevel.Boost.Score)}},
            new Node(new PriceConstructor(Resource.Coins, 22000), new PriceConstructor(Resource.Cobweb, 250), new PriceConstructor(Resource.Bone, 250), new PriceConstructor(Resource.Amber, 15)) {menuPosition = new Vector2(0f, 5.2f), name = "Zat Signal", menuIcon = "Gui/Prorotype/Castle Gui/NodeIcons/CastleNodeIcon_ZatSignal", mNodeUnlocks = new [] {"Rocket", "Iron Zombie", "Zatman"}, effects = new NodeEffect[] {new AddBoostLevel(AddBoostLevel.Boost.Score), new AddMultiplier()}},
            new Node(new PriceConstructor(Resource.Coins, 25000), new PriceConstructor(Resource.Oil, 35), new PriceConstructor(Resource.Amber, 28), new PriceConstructor(Resource.Brain, 9)) {menuPosition = new Vector2(0.35f, 5.55f), name = "Rocket", menuIcon = "Characters/Player/Rocket/Character Source/ShopAvatar", effects = new NodeEffect[] {new AddMultiplier(), new AddBoostLevel(AddBoostLevel.Boost.Enchanter)}},
            new Node(new PriceConstructor(Resource.Coins, 25000), new PriceConstructor(Resource.Oil, 35), new PriceConstructor(Resource.Eye, 27), new PriceConstructor(Resource.Heart, 9)) {menuPosition = new Vector2(-0.35f, 5.55f), name = "Iron Zombie", menuIcon = "Characters/Player/Ironman/Character Source/ShopAvatar", effects = new NodeEffect[] {new AddMultiplier(), new AddBoostLevel(AddBoostLevel.Boost.Shield)}},
            new Node(new PriceConstructor(Resource.Coins, 28000), new PriceConstructor(Resource.Oil, 38), new PriceConstructor(Resource.Heart, 13), new PriceConstructor(Resource.Brain, 11)) {menuPosition = new Vector2(0f, 5.9f), name = "Zatman", mNodeUnlocks = new [] {"Zario"}, menuIcon = "Characters/Player/Zatman/Character Source/ShopAvatar", effects = new NodeEffect[] {new AddMultiplier(), new AddBoostLevel(AddBoostLevel.Boost.Magnet)}},
            new Node(new PriceConstructor(Resource.Coins, 31000), new PriceConstructor(Resource.Eye, 40), new PriceConstructor(Resource.Heart, 17), new PriceConstructor(Resource.Brain, 14)) {menuPosition = new Vector2(0f, 6.45f), name = "Zario", mNodeUnlocks = new [] {"Castle Lv5"}, menuIcon = "Characters/Player/Zario/Character Source/ShopAvatar", effects = new NodeEffect[] {new AddMultiplier(), new AddBoostLevel(AddBoostLevel.Boost.Score)}},
            new Node(new PriceConstructor(Resource.Coins, 34000), new PriceConstructor(Resource.Stone, 900), new PriceConstructor(Resource.Oil, 60), new PriceConstructor(Resource.Brain, 22)) {menuPosition = new Vector2(0f, 7.1f), name = "Castle Lv5", menuIcon = "Gui/Prorotype/Castle Gui/NodeIcons/CastleNodeIcon_CastleLv3", effects = new NodeEffect[] {new AddMultiplier(), new MutagenPower(), new MutationTime(), new UpgradeCastleSpriteInMenu()}}
        };

        // A new array is returned on each call, so Initialize always starts from unbuilt, locked
        // nodes.
        return _nodes;
    }

    /// <summary>
    /// Answers from the cached isBuilt flag, not from the profile. An unknown name gives false
    /// rather than an error.
    /// </summary>
    public static bool GetCastleUpgradeBuilt(string iNodeName)
    {
        var _node = mNodes.FirstOrDefault(_n => _n.name.Equals(iNodeName));
        if (_node == null) return false;
        return _node.isBuilt;
    }

    /// <summary>
    /// Rebuilds the totals from scratch, starting from default values, so repeated calls never add
    /// the same effects twice. For example, with Castle Lv1, Wombie and Butcher Shop Lv1 built, the
    /// multiplier is 1+3=4 and magnetBoostLevel is 1.
    /// </summary>
    private static void RecalculateCastleEffects()
    {
        // Before Initialize there are no nodes, so the previous castleEffects, possibly null, is
        // left as it is.
        if (mNodes == null) return;
        var _effects = new CastleEffects();

        foreach (var _node in mNodes)
        {
            if (!_node.isBuilt) continue;
            if (_node.effects == null || _node.effects.Length == 0) continue;
            foreach (var _effect in _node.effects)
            {
                _effect.Affect(ref _effects);
            }
        }

        // The new totals replace the old object only after every built node has been applied.
        mCastleEffects = _effects;
    }
}
