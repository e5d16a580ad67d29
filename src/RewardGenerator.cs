/*
 * Builds randomized resource rewards for chests and for monster captures. The constructor fills a
 * fixed table of reward groups, each a weighted set of resources, and two tables of level
 * patterns, one keyed by tileset name and one by chest type. Each generate call picks a pattern,
 * which is a list of group types. For each slot it rolls a resource from that group, retrying
 * until the resource is not yet in the result, then sizes the stack through
 * GetResourceRandomStack. Results are sorted by resource enum value, and an unknown key logs an
 * error and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class RewardGenerator
{
    /// <summary>
    /// One group per RewardGroupType value, indexed by the enum's int value. TypeCount sizes the
    /// array, so every group a pattern names needs its slot filled in the constructor before Roll
    /// is called on it.
    /// </summary>
    private RewardGroup[] mRewardGroups;

    /// <summary>
    /// Monster-capture patterns keyed by tileset name; the default string comparer makes lookups
    /// exact, case-sensitive matches on these names.
    /// </summary>
    private readonly Dictionary<string, RewardPatternContainer> mTilesetRewardPatternDictionary =
        new Dictionary<string, RewardPatternContainer>(3);

    private readonly Dictionary<ChestType, RewardPatternContainer> mChestRewardPatternDictionary =
        new Dictionary<ChestType, RewardPatternContainer>(3);

    public RewardGenerator()
    {
        mRewardGroups = new RewardGroup[(int) RewardGroup.RewardGroupType.TypeCount];
        // A single-element group can only ever roll its one resource, because mTypeIndexes has
        // just one entry.
        mRewardGroups[(int) RewardGroup.RewardGroupType.Coins] =
            new RewardGroup(new RewardGroup.ConstructorElement(Resource.Coins, 100));
        mRewardGroups[(int) RewardGroup.RewardGroupType.Gems] =
            new RewardGroup(new RewardGroup.ConstructorElement(Resource.Gems, 100));
        mRewardGroups[(int) RewardGroup.RewardGroupType.Keys] =
            new RewardGroup(new RewardGroup.ConstructorElement(Resource.Keys, 100));
        // Resources within a group must be distinct. A pattern may name a group no more times than
        // the group has resources, because the generators keep re-rolling until they draw a
        // resource not already in the result.
        mRewardGroups[(int) RewardGroup.RewardGroupType.ResourcesT1] = new RewardGroup(
            new RewardGroup.ConstructorElement(Resource.Wood, 50),
            new RewardGroup.ConstructorElement(Resource.Stone, 50)
        );
        mRewardGroups[(int) RewardGroup.RewardGroupType.ResourcesT2] = new RewardGroup(
            new RewardGroup.ConstructorElement(Resource.Cobweb, 45),
            new RewardGroup.ConstructorElement(Resource.Bone, 45),
            new RewardGroup.ConstructorElement(Resource.Oil, 10)
        );
        mRewardGroups[(int) RewardGroup.RewardGroupType.ResourcesT3] = new RewardGroup(
            new RewardGroup.ConstructorElement(Resource.Amber, 40),
            new RewardGroup.ConstructorElement(Resource.Eye, 40),
            new RewardGroup.ConstructorElement(Resource.Heart, 15),
            new RewardGroup.ConstructorElement(Resource.Brain, 5)
        );

        // Tileset pattern levels are matched against the loop count in GenerateMonsterCapture; for
        // example, a forest loop of 2 yields two T1 resources (Wood and Stone) plus one T2
        // resource.
        var _forest = new RewardPatternContainer();
        _forest.AddPattern(1, new[]
        {
            RewardGroup.RewardGroupType.ResourcesT1,
            RewardGroup.RewardGroupType.ResourcesT1
        });
        _forest.AddPattern(2, new[]
        {
            RewardGroup.RewardGroupType.ResourcesT1,
            RewardGroup.RewardGroupType.ResourcesT1,
            RewardGroup.RewardGroupType.ResourcesT2
        });
        mTilesetRewardPatternDictionary.Add("ZR Forest", _forest);

        var _castle = new RewardPatternContainer();
        _castle.AddPattern(1, new[]
        {
            RewardGroup.RewardGroupType.ResourcesT2,
            RewardGroup.RewardGroupType.ResourcesT2
        });
        _castle.AddPattern(2, new[]
        {
            RewardGroup.RewardGroupType.ResourcesT2,
            RewardGroup.RewardGroupType.ResourcesT2,
            RewardGroup.RewardGroupType.ResourcesT1
        });
        mTilesetRewardPatternDictionary.Add("ZR Castle", _castle);

        var _road = new RewardPatternContainer();
        _road.AddPattern(1, new[]
        {
            RewardGroup.RewardGroupType.ResourcesT1,
            RewardGroup.RewardGroupType.ResourcesT2,
            RewardGroup.RewardGroupType.ResourcesT3
        });
        _road.AddPattern(2, new[]
        {
            RewardGroup.RewardGroupType.ResourcesT2,
            RewardGroup.RewardGroupType.ResourcesT3,
            RewardGroup.RewardGroupType.ResourcesT3
        });
        // Three T3 slots fit here because the T3 group holds four distinct resources.
        _road.AddPattern(3, new[]
        {
            RewardGroup.RewardGroupType.ResourcesT2,
            RewardGroup.RewardGroupType.ResourcesT3,
            RewardGroup.RewardGroupType.ResourcesT3,
            RewardGroup.RewardGroupType.ResourcesT3
        });
        mTilesetRewardPatternDictionary.Add("ZR Road", _road);

        // Chest containers are never looked up by level: GenerateChestReward picks one of their
        // patterns at random, so a wood chest gets either pattern with equal chance.
        var _wood = new RewardPatternContainer();
        _wood.AddPattern(1, new[]
        {
            RewardGroup.RewardGroupType.ResourcesT1,
            RewardGroup.RewardGroupType.ResourcesT1,
            RewardGroup.RewardGroupType.ResourcesT2,
            RewardGroup.RewardGroupType.ResourcesT2
        });
        _wood.AddPattern(2, new[]
        {
            RewardGroup.RewardGroupType.Coins,
            RewardGroup.RewardGroupType.ResourcesT1,
            RewardGroup.RewardGroupType.ResourcesT1,
            RewardGroup.RewardGroupType.ResourcesT2
        });
        mChestRewardPatternDictionary.Add(ChestType.Wood, _wood);

        var _silver = new RewardPatternContainer();
        _silver.AddPattern(1, new[]
        {
            RewardGroup.RewardGroupType.ResourcesT1,
            RewardGroup.RewardGroupType.ResourcesT2,
            RewardGroup.RewardGroupType.ResourcesT2,
            RewardGroup.RewardGroupType.ResourcesT3,
            RewardGroup.RewardGroupType.ResourcesT3,
            RewardGroup.RewardGroupType.Gems
        });
        mChestRewardPatternDictionary.Add(ChestType.Silver, _silver);

        var _gold = new RewardPatternContainer();
        _gold.AddPattern(1, new[]
        {
            RewardGroup.RewardGroupType.ResourcesT1,
            RewardGroup.RewardGroupType.ResourcesT2,
            RewardGroup.RewardGroupType.ResourcesT2,
            RewardGroup.RewardGroupType.ResourcesT3,
            RewardGroup.RewardGroupType.ResourcesT3,
            RewardGroup.RewardGroupType.Coins
        });
        mChestRewardPatternDictionary.Add(ChestType.Gold, _gold);
    }

    /// <summary>
    /// Returns one entry per pattern slot, with no resource repeated. If iType has no container, it
    /// logs an error and returns null, so callers must check for null.
    /// </summary>
    public List<CastleManager.PriceConstructor> GenerateChestReward(ChestType iType)
    {
        if (!mChestRewardPatternDictionary.ContainsKey(iType))
        {
            Debug.LogError("Unable to get pattern container for " + iType);
            return null;
        }

        RewardPatternContainer _container = mChestRewardPatternDictionary[iType];
        RewardGroup.RewardGroupType[] _pattern = _container.GetPatternRandomLevel();
        var _result = new List<CastleManager.PriceConstructor>();
        for (int i = 0, _max = _pattern.Length; i < _max; i++)
        {
            RewardGroup.RewardGroupType _groupType = _pattern[i];
            Resource _reward;

            bool _contains;
            // With two ResourcesT1 slots, the first roll might give Wood; the second slot then
            // re-rolls until it gets Stone.
            do
            {
                _reward = mRewardGroups[(int) _groupType].Roll();
                _contains = _result.FirstOrDefault(_item => _item.resourceType == _reward) != null;
            } while (_contains);

            // A factor of 1 means no multiplier in GetResourceRandomStack, so any group a branch
            // leaves unset, such as Gems in a wood chest, gets exactly its base stack.
            int _minRandomFactor = 1;
            int _maxRandomFactor = 1;
            if (iType == ChestType.Wood)
            {
                switch (_groupType)
                {
                    case RewardGroup.RewardGroupType.Coins:
                        // Coins: base 500 times 1 or 2, giving 500 or 1000.
                        _maxRandomFactor = 2;
                        break;
                    case RewardGroup.RewardGroupType.Gems:
                        break;
                    case RewardGroup.RewardGroupType.ResourcesT1:
                        // For example, Wood: base 5 times a factor from 3 to 5, giving 15, 20 or
                        // 25.
                        _minRandomFactor = 3;
                        _maxRandomFactor = 5;
                        break;
                    case RewardGroup.RewardGroupType.ResourcesT2:
                        _minRandomFactor = 2;
                        _maxRandomFactor = 3;
                        break;
                }
            }
            else if (iType == ChestType.Silver)
            {
                switch (_groupType)
                {
                    case RewardGroup.RewardGroupType.Gems:
                        _minRandomFactor = 3;
                        _maxRandomFactor = 5;
                        break;
                    case RewardGroup.RewardGroupType.ResourcesT1:
                        _minRandomFactor = 10;
                        _maxRandomFactor = 14;
                        break;
                    case RewardGroup.RewardGroupType.ResourcesT2:
                        _minRandomFactor = 7;
                        _maxRandomFactor = 12;
                        break;
                    case RewardGroup.RewardGroupType.ResourcesT3:
                        _minRandomFactor = 2;
                        _maxRandomFactor = 3;
                        break;
                }

                // These overrides run after the switch, so they replace the tier range: a silver
                // Heart or Brain is a flat 1 times base 1, giving 1, instead of 2 to 3.
                if (_reward == Resource.Brain || _reward == Resource.Heart)
                {
                    _minRandomFactor = _maxRandomFactor = 1;
                }

                // Oil belongs to T2 but gets a fixed factor of 3, giving 9, rather than the T2
                // range of 7 to 12 times its base of 3.
                if (_reward == Resource.Oil)
                {
                    _minRandomFactor = _maxRandomFactor = 3;
                }
            }
            else if (iType == ChestType.Gold)
            {
                switch (_groupType)
                {
                    case RewardGroup.RewardGroupType.Coins:
                        // Coins: 500 times 16 to 24, giving 8000 to 12000.
                        _minRandomFactor = 16;
                        _maxRandomFactor = 24;
                        break;
                    case RewardGroup.RewardGroupType.Gems:
                        _minRandomFactor = 1;
                        _maxRandomFactor = 1;
                        break;
                    case RewardGroup.RewardGroupType.ResourcesT1:
                        _minRandomFactor = 30;
                        _maxRandomFactor = 40;
                        break;
                    case RewardGroup.RewardGroupType.ResourcesT2:
                        _minRandomFactor = 25;
                        _maxRandomFactor = 30;
                        break;
                    case RewardGroup.RewardGroupType.ResourcesT3:
                        _minRandomFactor = 6;
                        _maxRandomFactor = 9;
                        break;
                }

                // In gold chests, Heart and Brain are fixed at 3 times base 1, giving 3, and Oil
                // at 9 times base 3, giving 27.
                if (_reward == Resource.Brain || _reward == Resource.Heart)
                {
                    _minRandomFactor = _maxRandomFactor = 3;
                }

                if (_reward == Resource.Oil)
                {
                    _minRandomFactor = _maxRandomFactor = 9;
                }
            }

            // When min equals max and both are above 1, Random.Range(n, n + 1) can only return n,
            // so the stack is fixed.
            int _randomStack = GetResourceRandomStack(_reward, _minRandomFactor, _maxRandomFactor);
            _result.Add(new CastleManager.PriceConstructor(_reward, _randomStack));
        }

        // Sorting discards pattern order, so callers see resources ordered by enum value, not by
        // slot.
        List<CastleManager.PriceConstructor> _sortedResult = _result.OrderBy(_item => (int) _item.resourceType).ToList();

        return _sortedResult;
    }

    /// <summary>
    /// iSetLoop picks the pattern level, falling back as GetPattern does. Unlike chests, the
    /// multipliers here depend only on the group. Returns null after logging if the set name is
    /// unknown.
    /// </summary>
    public List<CastleManager.PriceConstructor> GenerateMonsterCapture(string iSetName, int iSetLoop)
    {
        if (!mTilesetRewardPatternDictionary.ContainsKey(iSetName))
        {
            Debug.LogError("Unable to get pattern container for " + iSetName);
            return null;
        }

        RewardPatternContainer _container = mTilesetRewardPatternDictionary[iSetName];
        RewardGroup.RewardGroupType[] _pattern = _container.GetPattern(iSetLoop);
        var _result = new List<CastleManager.PriceConstructor>();
        for (int i = 0, _max = _pattern.Length; i < _max; i++)
        {
            RewardGroup.RewardGroupType _groupType = _pattern[i];
            Resource _reward;

            bool _contains;
            do
            {
                _reward = mRewardGroups[(int) _groupType].Roll();
                _contains = _result.FirstOrDefault(_item => _item.resourceType == _reward) != null;
            } while (_contains);

            // T1 and T2 resources get 1 or 2 times their base stack; for example, Stone gives 5 or
            // 10. Other groups get their base stack only; for example, Amber gives 1.
            int _maxRandomFactor;
            if (_groupType == RewardGroup.RewardGroupType.ResourcesT1 ||
                _groupType == RewardGroup.RewardGroupType.ResourcesT2)
            {
                _maxRandomFactor = 2;
            }
            else
            {
                _maxRandomFactor = 1;
            }

            int _randomStack = GetResourceRandomStack(_reward, _maxRandomFactor);
            _result.Add(new CastleManager.PriceConstructor(_reward, _randomStack));
        }

        List<CastleManager.PriceConstructor> _sortedResult = _result.OrderBy(_item => (int) _item.resourceType).ToList();

        return _sortedResult;
    }

    /// <summary>
    /// Keeps a minimum factor of 1, so a max of 2 yields one or two times the base stack.
    /// </summary>
    public int GetResourceRandomStack(Resource iResource, int iMaxRandomFactor = 1)
    {
        return GetResourceRandomStack(iResource, 1, iMaxRandomFactor);
    }

    /// <summary>
    /// The stack is a per-resource base multiplied by an integer factor drawn from min to max
    /// inclusive.
    /// </summary>
    public int GetResourceRandomStack(Resource iResource, int iMinRandomFactor, int iMaxRandomFactor)
    {
        int _baseStack;
        switch (iResource)
        {
            case Resource.Coins:
                _baseStack = 500;
                break;
            case Resource.Gems:
                _baseStack = 2;
                break;
            case Resource.Keys:
                _baseStack = 1;
                break;
            case Resource.Wood:
            case Resource.Stone:
                _baseStack = 5;
                break;
            case Resource.Bone:
            case Resource.Cobweb:
            case Resource.Oil:
                _baseStack = 3;
                break;
            case Resource.Amber:
            case Resource.Eye:
            case Resource.Heart:
            case Resource.Brain:
                _baseStack = 1;
                break;
            // Any resource not listed throws, so a new Resource value needs a base stack here
            // before any group can roll it.
            default:
                throw new ArgumentOutOfRangeException("iResource", iResource, null);
        }

        int _randomStack;
        // This shortcut never reads the minimum, so a call with min 3 and max 1 still returns the
        // bare base stack.
        if (iMaxRandomFactor == 1)
        {
            _randomStack = _baseStack;
        }
        else
        {
            // The integer overload of Random.Range excludes its upper bound, hence the + 1: min 3
            // and max 5 give a factor of 3, 4 or 5.
            _randomStack = _baseStack * Random.Range(iMinRandomFactor, iMaxRandomFactor + 1);
        }

        return _randomStack;
    }

    /// <summary>
    /// Maps die results to resources. mTypeIndexes[i] and the i-th weight given to LoadedDie come
    /// from the same constructor element, so the two must stay aligned by position.
    /// </summary>
    public class RewardGroup
    {
        private LoadedDie mLoadedDie;
        private Resource[] mTypeIndexes;

        public RewardGroup(params ConstructorElement[] iConstructorElements)
        {
            mTypeIndexes = new Resource[iConstructorElements.Length];
            for (int i = 0; i < iConstructorElements.Length; i++)
            {
                mTypeIndexes[i] = iConstructorElements[i].resource;
            }

            // The weights reach LoadedDie in the same order that mTypeIndexes was filled.
            var _chances = iConstructorElements.Select(_item => _item.dropChance);
            mLoadedDie = new LoadedDie(_chances);
        }

        /// <summary>
        /// The die's value is used directly as an array index, so NextValue must return a value
        /// from 0 to element count minus 1.
        /// </summary>
        public Resource Roll()
        {
            return mTypeIndexes[mLoadedDie.NextValue()];
        }

        /// <summary>
        /// TypeCount is not a group; it sizes mRewardGroups, so it must remain the last member.
        /// </summary>
        public enum RewardGroupType
        {
            Coins,
            Gems,
            Keys,
            ResourcesT1,
            ResourcesT2,
            ResourcesT3,
            TypeCount
        }

        /// <summary>
        /// Pairs one resource with its drop weight for the group's die.
        /// </summary>
        public class ConstructorElement
        {
            public readonly Resource resource;
            public readonly int dropChance;

            public ConstructorElement(Resource iResource, int iDropChance)
            {
                resource = iResource;
                dropChance = iDropChance;
            }
        }
    }

    /// <summary>
    /// Holds one pattern of group types per integer level.
    /// </summary>
    public class RewardPatternContainer
    {
        private readonly Dictionary<int, RewardGroup.RewardGroupType[]> mLevelsPatternsDictionary =
            new Dictionary<int, RewardGroup.RewardGroupType[]>();

        /// <summary>
        /// A duplicate level logs an error and keeps the pattern that was added first.
        /// </summary>
        public void AddPattern(int iLevel, RewardGroup.RewardGroupType[] iPattern)
        {
            if (!mLevelsPatternsDictionary.ContainsKey(iLevel))
            {
                mLevelsPatternsDictionary.Add(iLevel, iPattern);
            }
            else
            {
                Debug.LogError("Container already contains pattern for level " + iLevel);
            }
        }

        /// <summary>
        /// For a missing level, returns the last value the dictionary enumerates, or null if the
        /// container is empty.
        /// </summary>
        public RewardGroup.RewardGroupType[] GetPattern(int iLevel)
        {
            if (mLevelsPatternsDictionary.ContainsKey(iLevel))
            {
                return mLevelsPatternsDictionary[iLevel];
            }
            else
            {
                return mLevelsPatternsDictionary.Values.LastOrDefault();
            }
        }

        /// <summary>
        /// The integer overload of Random.Range excludes the upper bound, so each stored pattern is
        /// equally likely; the container must hold at least one pattern.
        /// </summary>
        public RewardGroup.RewardGroupType[] GetPatternRandomLevel()
        {
            RewardGroup.RewardGroupType[][] _arrays = mLevelsPatternsDictionary.Values.ToArray();
            RewardGroup.RewardGroupType[] _pattern = _arrays[Random.Range(0, _arrays.Length)];
            return _pattern;
        }
    }
}
