// Stand-in for the Deedle data-frame library: only the Series/Frame members PQA_PC calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Deedle
{
    internal static class Missing
    {
        /// <summary>Deedle's missing values: null, float.NaN and double.NaN.</summary>
        internal static bool Is(object v) => v == null || (v is float f && float.IsNaN(f)) || (v is double d && double.IsNaN(d));
    }

    /// <summary>
    /// Keys with optional values. As in Deedle, null, float.NaN and double.NaN are stored as
    /// missing: the key stays, but Values, ValueCount and Where skip it.
    /// </summary>
    public class Series<K, V>
    {
        internal readonly K[] keys;
        internal readonly V[] vals;
        internal readonly bool[] has;
        internal readonly int valueCount;

        public Series(IEnumerable<K> keys, IEnumerable<V> values)
            : this(keys.ToArray(), values.ToArray(), null)
        {
            if (this.keys.Length != vals.Length)
                throw new ArgumentException("The keys and values sequences must have the same length.", nameof(values));
        }

        internal Series(K[] keys, V[] vals, bool[] has)
        {
            this.keys = keys;
            this.vals = vals;
            this.has = has ?? vals.Select(v => !Missing.Is(v)).ToArray();
            valueCount = this.has.Count(h => h);
        }

        public IEnumerable<K> Keys => keys;
        public IEnumerable<V> Values => valueCount == vals.Length ? vals : vals.Where((v, i) => has[i]);
        public int KeyCount => keys.Length;
        public int ValueCount => valueCount;

        /// <summary>
        /// Keeps the present values the predicate accepts, in their order. Missing values are
        /// dropped without calling the predicate.
        /// </summary>
        public Series<K, V> Where(Func<KeyValuePair<K, V>, bool> f)
        {
            var idx = Enumerable.Range(0, keys.Length).Where(i => has[i] && f(new KeyValuePair<K, V>(keys[i], vals[i]))).ToArray();
            return new Series<K, V>(idx.Select(i => keys[i]).ToArray(), idx.Select(i => vals[i]).ToArray(), idx.Select(i => true).ToArray());
        }

        internal bool IsOrdered
        {
            get
            {
                var c = Comparer<K>.Default;
                for (int i = 1; i < keys.Length; i++)
                    if (c.Compare(keys[i - 1], keys[i]) > 0) return false;
                return true;
            }
        }
    }

    /// <summary>A row of a frame: column keys with boxed values.</summary>
    public class ObjectSeries<K> : Series<K, object>
    {
        internal ObjectSeries(K[] keys, object[] vals) : base(keys, vals, null) { }
    }

    public static class SeriesExtensions
    {
        /// <summary>
        /// Groups neighbouring observations whose keys project to the same value and collapses
        /// each group with aggregate. Only ordered series are supported, as in Deedle.
        /// </summary>
        public static Series<K2, V2> ResampleEquivalence<K, V, K2, V2>(this Series<K, V> series, Func<K, K2> keyProj, Func<Series<K, V>, V2> aggregate)
        {
            if (!series.IsOrdered)
                throw new InvalidOperationException("Resampling is only supported on ordered series.");
            var keys = new List<K2>();
            var vals = new List<V2>();
            var eq = EqualityComparer<K2>.Default;
            for (int start = 0, end; start < series.keys.Length; start = end)
            {
                var k = keyProj(series.keys[start]);
                for (end = start + 1; end < series.keys.Length && eq.Equals(keyProj(series.keys[end]), k); end++) { }
                var n = end - start;
                var chunk = new Series<K, V>(new ArraySegment<K>(series.keys, start, n).ToArray(), new ArraySegment<V>(series.vals, start, n).ToArray(), new ArraySegment<bool>(series.has, start, n).ToArray());
                keys.Add(k);
                vals.Add(aggregate(chunk));
            }
            return new Series<K2, V2>(keys.ToArray(), vals.ToArray(), null);
        }
    }

    public static class Frame
    {
        /// <summary>
        /// One row per series key and one column per public instance property of R (none for
        /// primitives such as int, which leaves a frame with row keys only).
        /// </summary>
        public static Frame<K, string> FromRecords<K, R>(Series<K, R> series)
        {
            var frame = new Frame<K, string>(series.keys);
            foreach (var p in typeof(R).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
                frame.Add(p.Name, p.PropertyType, series.vals.Select((v, i) => series.has[i] ? p.GetValue(v) : null).ToArray());
            return frame;
        }
    }

    public class Frame<R, C>
    {
        internal readonly R[] rowKeys;
        internal readonly List<C> colKeys = new List<C>();
        internal readonly List<Type> colTypes = new List<Type>();
        internal readonly List<object[]> cols = new List<object[]>();   // null = missing

        internal Frame(R[] rowKeys) { this.rowKeys = rowKeys; }

        internal void Add(C column, Type type, object[] data)
        {
            if (colKeys.Contains(column))
                throw new ArgumentException($"Column '{column}' already exists in the frame.", nameof(column));
            colKeys.Add(column);
            colTypes.Add(type);
            cols.Add(data);
        }

        /// <summary>
        /// Adds the values in row order. A shorter sequence leaves the last rows missing; a longer
        /// one is cut to the row count.
        /// </summary>
        public void AddColumn<V>(C column, IEnumerable<V> data)
        {
            var col = new object[rowKeys.Length];
            int i = 0;
            foreach (var v in data)
            {
                if (i == col.Length) break;
                col[i++] = Missing.Is(v) ? null : (object)v;
            }
            Add(column, typeof(V), col);
        }

        /// <summary>Keeps the rows the predicate accepts; each row is passed as an ObjectSeries.</summary>
        public Frame<R, C> Where(Func<KeyValuePair<R, ObjectSeries<C>>, bool> f)
        {
            var ck = colKeys.ToArray();
            var idx = Enumerable.Range(0, rowKeys.Length)
                .Where(r => f(new KeyValuePair<R, ObjectSeries<C>>(rowKeys[r], new ObjectSeries<C>(ck, cols.Select(c => c[r]).ToArray())))).ToArray();
            var res = new Frame<R, C>(idx.Select(r => rowKeys[r]).ToArray());
            for (int c = 0; c < ck.Length; c++)
                res.Add(ck[c], colTypes[c], idx.Select(r => cols[c][r]).ToArray());
            return res;
        }
    }

    public static class FrameExtensions
    {
        /// <summary>
        /// A table whose first column holds the row keys (named by rowKeyNames, typed R), then one
        /// column per frame column named by the column key and typed by its values; missing
        /// values become DBNull.
        /// </summary>
        public static DataTable ToDataTable<R, C>(this Frame<R, C> frame, IEnumerable<string> rowKeyNames)
        {
            var table = new DataTable();
            table.Columns.Add(rowKeyNames.Single(), typeof(R));
            for (int c = 0; c < frame.colKeys.Count; c++)
                table.Columns.Add(frame.colKeys[c].ToString(), frame.colTypes[c]);
            table.BeginLoadData();
            for (int r = 0; r < frame.rowKeys.Length; r++)
            {
                var row = new object[frame.cols.Count + 1];
                row[0] = frame.rowKeys[r];
                for (int c = 0; c < frame.cols.Count; c++)
                    row[c + 1] = frame.cols[c][r] ?? DBNull.Value;
                table.Rows.Add(row);
            }
            table.EndLoadData();
            return table;
        }
    }
}
