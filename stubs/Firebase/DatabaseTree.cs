// Stand-in for the data model of the Firebase Realtime Database SDK (Firebase.Database): how values
// are stored, ordered and handed back. A stored node is null, long, double, string, bool, or a
// non-empty Dictionary<string, object> of child nodes. Stored nodes are never changed in place:
// a write copies the dictionaries along its path, so snapshots can keep the nodes they were given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    internal static class DatabaseTree
    {
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>Keys in database order: 32-bit integer keys first by number, then the rest by text.</summary>
        internal static readonly IComparer<string> KeyOrder = Comparer<string>.Create(CompareKeys);

        /// <summary>Values in database order: null, false, true, numbers, strings, then nodes with children.</summary>
        internal static readonly IComparer<object> ValueOrder = Comparer<object>.Create(CompareValues);

        internal static string[] SplitPath(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            return path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>Turns a value given by a caller into a stored node (int becomes long, lists become index keys...).</summary>
        internal static object Normalize(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string text:
                    return text;
                case bool flag:
                    return flag;
                case sbyte or byte or short or ushort or int or uint or long:
                    return Convert.ToInt64(value, Invariant);
                case ulong big:
                    return big <= long.MaxValue ? (long)big : Number(big);
                case float or double or decimal:
                    return Number(Convert.ToDouble(value, Invariant));
                case BigInteger huge:
                    return huge >= long.MinValue && huge <= long.MaxValue ? (long)huge : Number((double)huge);
                case IDictionary map:
                    var node = new Dictionary<string, object>();
                    foreach (DictionaryEntry entry in map)
                        AddChild(node, Convert.ToString(entry.Key, Invariant), entry.Value);
                    return node.Count == 0 ? null : node;
                case IEnumerable items:
                    var indexed = new Dictionary<string, object>();
                    int index = 0;
                    foreach (object item in items)
                        AddChild(indexed, (index++).ToString(Invariant), item);
                    return indexed.Count == 0 ? null : indexed;
                default:
                    throw new ArgumentException("A value of type " + value.GetType().FullName + " cannot be stored in the database.");
            }
        }

        static void AddChild(Dictionary<string, object> node, string key, object value)
        {
            if (string.IsNullOrEmpty(key) || key.Contains('/'))
                throw new ArgumentException("\"" + key + "\" is not a valid database key.");
            object child = Normalize(value);
            if (child != null) node[key] = child;
        }

        /// <summary>Whole numbers are kept as long, the rest as double.</summary>
        static object Number(double number)
        {
            if (double.IsNaN(number) || double.IsInfinity(number))
                throw new ArgumentException("NaN and infinity cannot be stored in the database.");
            if (number == Math.Floor(number) && number >= -9.2e18 && number <= 9.2e18) return (long)number;
            return number;
        }

        internal static object FromJson(string json)
        {
            using var reader = new JsonTextReader(new StringReader(json))
            {
                DateParseHandling = DateParseHandling.None,
                FloatParseHandling = FloatParseHandling.Double,
            };
            JToken token = JToken.ReadFrom(reader);
            if (reader.Read()) throw new JsonReaderException("Unexpected text after the JSON value.");
            return Normalize(Plain(token));
        }

        static object Plain(JToken token) => token switch
        {
            JObject obj => obj.Properties().ToDictionary(p => p.Name, p => Plain(p.Value)),
            JArray array => array.Select(Plain).ToList(),
            JValue value => value.Value,
            _ => throw new JsonReaderException("Unexpected JSON token " + token.Type + "."),
        };

        internal static string ToJson(object node) =>
            JsonConvert.SerializeObject(node ?? new Dictionary<string, object>(), Formatting.Indented);

        internal static object Get(object node, IReadOnlyList<string> path)
        {
            foreach (string key in path)
            {
                if (!(node is Dictionary<string, object> children) || !children.TryGetValue(key, out node)) return null;
            }
            return node;
        }

        /// <summary>Returns a new tree with value at path; null removes it, and parents left empty go too.</summary>
        internal static object Set(object node, IReadOnlyList<string> path, object value, int depth = 0)
        {
            if (depth == path.Count) return value;
            var copy = node is Dictionary<string, object> children
                ? new Dictionary<string, object>(children)
                : new Dictionary<string, object>();
            copy.TryGetValue(path[depth], out object child);
            object next = Set(child, path, value, depth + 1);
            if (next == null) copy.Remove(path[depth]);
            else copy[path[depth]] = next;
            return copy.Count == 0 ? null : copy;
        }

        internal static IList<string> SortedKeys(Dictionary<string, object> children) =>
            children.Keys.OrderBy(k => k, KeyOrder).ToList();

        /// <summary>
        /// A stored node as the SDK hands it out: fresh Dictionary / List objects the caller may change.
        /// A node whose keys are exactly 0..n-1 becomes a List; order gives the children's order, if not by key.
        /// </summary>
        internal static object Export(object node, IList<string> order = null)
        {
            if (!(node is Dictionary<string, object> children)) return node;
            IList<string> keys = order ?? SortedKeys(children);
            if (keys.All(k => IsIntKey(k, out int i) && i >= 0 && i < keys.Count))
            {
                var list = new List<object>(new object[keys.Count]);
                foreach (string key in keys) list[int.Parse(key, Invariant)] = Export(children[key]);
                return list;
            }
            var result = new Dictionary<string, object>();
            foreach (string key in keys) result[key] = Export(children[key]);
            return result;
        }

        static bool IsIntKey(string key, out int number) =>
            int.TryParse(key, NumberStyles.AllowLeadingSign, Invariant, out number) && number.ToString(Invariant) == key;

        static int CompareKeys(string a, string b)
        {
            bool aInt = IsIntKey(a, out int x), bInt = IsIntKey(b, out int y);
            if (aInt && bInt) return x.CompareTo(y);
            if (aInt != bInt) return aInt ? -1 : 1;
            return string.CompareOrdinal(a, b);
        }

        static int Rank(object value) => value switch
        {
            null => 0,
            bool flag => flag ? 2 : 1,
            long or double => 3,
            string => 4,
            _ => 5,
        };

        static int CompareValues(object a, object b)
        {
            int byRank = Rank(a).CompareTo(Rank(b));
            if (byRank != 0) return byRank;
            if (a is long la && b is long lb) return la.CompareTo(lb);
            if (Rank(a) == 3) return Convert.ToDouble(a, Invariant).CompareTo(Convert.ToDouble(b, Invariant));
            if (a is string sa) return string.CompareOrdinal(sa, (string)b);
            return 0;
        }
    }
}
