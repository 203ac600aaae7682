/*
 * Stores values under two or three keys as nested Dictionary levels. The indexer setter creates
 * inner dictionaries on demand, and Remove deletes any level it leaves empty. The enumerator
 * classes walk those nested maps by integer position through ElementAt and yield values only,
 * never keys. The pruning done by Remove holds only for changes made through the indexer and
 * Remove, because Map is exposed directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LanvaTor.Collections
{
    /// <summary>Represents dictionary with two keys.</summary>
    public class MultiDictionary<K1, K2, V> : IEnumerable
    {
        /// <summary>
        /// Each outer key maps to an inner dictionary, and an outer key stays present only while
        /// its inner dictionary has at least one entry.
        /// </summary>
        public Dictionary<K1, Dictionary<K2, V>> Map { get; } = new Dictionary<K1, Dictionary<K2, V>>();

        public V this[K1 key1, K2 key2]
        {
            // The getter does no presence check, so a missing key at either level throws
            // KeyNotFoundException; call ContainsKey first when unsure.
            get { return Map[key1][key2]; }
            set
            {
                // The setter creates the inner dictionary on first use of key1, then adds or
                // overwrites the value under key2.
                if (!Map.ContainsKey(key1)) {
                    Map[key1] = new Dictionary<K2, V>();
                }

                Map[key1][key2] = value;
            }
        }
        
        public bool ContainsKey(K1 key1, K2 key2) {
            // Short-circuits, so Map[key1] is read only after key1 is known to be present.
            return Map.ContainsKey(key1) && Map[key1].ContainsKey(key2);
        }

        public bool Remove(K1 key1, K2 key2)
        {
            if (ContainsKey(key1, key2))
            {
                Map[key1].Remove(key2);
                
                // Drops the outer key once its last inner entry is gone, keeping the
                // no-empty-level rule the enumerator relies on.
                if (Map[key1].Count == 0)
                {
                    Map.Remove(key1);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a fresh enumerator on each call, so every foreach starts from the first value.
        /// </summary>
        public MultiDictionaryEnum<K1, K2, V> GetEnumerator()
        {
            return new MultiDictionaryEnum<K1, K2, V>(Map);
        }

        public void Clear()
        {
            Map.Clear();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
    
    /// <summary>Represents dictionary with three keys.</summary>
    public class MultiDictionary<K1, K2, K3, V> : IEnumerable
    {
        public Dictionary<K1, Dictionary<K2, Dictionary<K3, V>>> Map { get; } = new Dictionary<K1, Dictionary<K2, Dictionary<K3, V>>>();

        public V this[K1 key1, K2 key2, K3 key3]
        {
            get { return Map[key1][key2][key3]; }
            set
            {
                if (!Map.ContainsKey(key1))
                {
                    Map[key1] = new Dictionary<K2, Dictionary<K3, V>>();
                }

                // The second level is created separately from the first, so setting a new key2
                // under an existing key1 also works.
                if (!Map[key1].ContainsKey(key2))
                {
                    Map[key1][key2] = new Dictionary<K3, V>();
                }

                Map[key1][key2][key3] = value;
            }
        }

        public bool ContainsKey(K1 key1, K2 key2, K3 key3)
        {
            return Map.ContainsKey(key1) && Map[key1].ContainsKey(key2) && Map[key1][key2].ContainsKey(key3);
        }
        
        public bool Remove(K1 key1, K2 key2, K3 key3)
        {
            if (ContainsKey(key1, key2, key3))
            {
                Map[key1][key2].Remove(key3);
                
                // Prunes bottom-up: an emptied key2 level is removed first, which may then empty
                // key1's level, checked next.
                if (Map[key1][key2].Count == 0)
                {
                    Map[key1].Remove(key2);
                }
                
                if (Map[key1].Count == 0)
                {
                    Map.Remove(key1);
                }

                return true;
            }

            return false;
        }

        public MultiDictionaryEnum<K1, K2, K3, V> GetEnumerator()
        {
            return new MultiDictionaryEnum<K1, K2, K3, V>(Map);
        }

        public void Clear()
        {
            Map.Clear();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class MultiDictionaryEnum<K1, K2, V> : IEnumerator
    {
        public Dictionary<K1, Dictionary<K2, V>> Map { get; }
        
        /// <summary>
        /// i1 is the outer position and i2 the inner one. i2 starts at -1 so the first MoveNext
        /// lands on inner position 0.
        /// </summary>
        private int i1;
        private int i2 = -1;
        
        public MultiDictionaryEnum(Dictionary<K1, Dictionary<K2, V>> map)
        {
            Map = map;
        }
        
        public bool MoveNext()
        {
            // Once i1 has run past the outer map, the enumerator stays finished until Reset.
            if (i1 >= Map.Count) return false;
            
            i2++;

            // Trace with two outer entries whose inner maps hold 2 and 1 values: MoveNext gives
            // (0,0), then (0,1). Then i2 reaches 2, so i1 becomes 1 and i2 becomes 0, giving
            // (1,0). The next call moves i1 to 2 and returns false.
            if (i2 >= Map.ElementAt(i1).Value.Count)
            {
                i1++;
                
                if (i1 >= Map.Count) return false;

                i2 = 0;
            }
            
            return true;
        }
        
        public void Reset()
        {
            i1 = 0;
            i2 = -1;
        }

        object IEnumerator.Current => Current;

        /// <summary>
        /// Resolves both positions through ElementAt on every read, so Current is meaningful only
        /// after MoveNext has returned true.
        /// </summary>
        public V Current => Map.ElementAt(i1).Value.ElementAt(i2).Value;
    }

    /// <summary>
    /// The three-key walk of MultiDictionaryEnum: the innermost position moves first, then the
    /// middle, then the outer one.
    /// </summary>
    public sealed class MultiDictionaryEnum<K1, K2, K3, V> : IEnumerator
    {
        public Dictionary<K1, Dictionary<K2, Dictionary<K3, V>>> Map { get; }

        /// <summary>
        /// Starts before the first innermost element (i3 = -1); Remove keeps no empty level, so
        /// position 0 exists at every depth.
        /// </summary>
        private int i1;
        private int i2;
        private int i3 = -1;

        public MultiDictionaryEnum(Dictionary<K1, Dictionary<K2, Dictionary<K3, V>>> map)
        {
            Map = map;
        }

        public bool MoveNext()
        {
            if (i1 >= Map.Count) return false;

            i3++;

            // Trace with one key1 whose key2 maps hold 1 and 2 values: positions run (0,0,0),
            // (0,1,0), (0,1,1). On the next call i2 reaches 2, so i1 becomes 1 and the call
            // returns false.
            if (i3 >= Map.ElementAt(i1).Value.ElementAt(i2).Value.Count)
            {
                i3 = 0;
                i2++;

                if (i2 >= Map.ElementAt(i1).Value.Count)
                {
                    i2 = 0;
                    i1++;

                    if (i1 >= Map.Count) return false;
                }
            }

            return true;
        }

        public void Reset()
        {
            i1 = 0;
            i2 = 0;
            i3 = -1;
        }

        object IEnumerator.Current => Current;

        public V Current => Map.ElementAt(i1).Value.ElementAt(i2).Value.ElementAt(i3).Value;
    }
}
