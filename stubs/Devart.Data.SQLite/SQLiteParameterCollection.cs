// Stand-in for the Devart SQLite ADO.NET driver (Devart.Data.SQLite): the parameters of a command,
// kept in the wrapped System.Data.SQLite command.
using System;
using System.Collections;
using System.Data.Common;

namespace Devart.Data.SQLite
{
    public class SQLiteParameterCollection : DbParameterCollection
    {
        private readonly System.Data.SQLite.SQLiteParameterCollection inner;

        internal SQLiteParameterCollection(System.Data.SQLite.SQLiteParameterCollection inner)
        {
            this.inner = inner;
        }

        public DbParameter AddWithValue(string parameterName, object value) => inner.AddWithValue(parameterName, value);

        public override int Count => inner.Count;

        public override object SyncRoot => inner.SyncRoot;

        public override int Add(object value) => inner.Add(value);

        public override void AddRange(Array values) => inner.AddRange(values);

        public override void Clear() => inner.Clear();

        public override bool Contains(object value) => inner.Contains(value);

        public override bool Contains(string value) => inner.Contains(value);

        public override void CopyTo(Array array, int index) => inner.CopyTo(array, index);

        public override IEnumerator GetEnumerator() => inner.GetEnumerator();

        public override int IndexOf(object value) => inner.IndexOf(value);

        public override int IndexOf(string parameterName) => inner.IndexOf(parameterName);

        public override void Insert(int index, object value) => inner.Insert(index, value);

        public override void Remove(object value) => inner.Remove(value);

        public override void RemoveAt(int index) => inner.RemoveAt(index);

        public override void RemoveAt(string parameterName) => inner.RemoveAt(parameterName);

        protected override DbParameter GetParameter(int index) => inner[index];

        protected override DbParameter GetParameter(string parameterName) => inner[parameterName];

        protected override void SetParameter(int index, DbParameter value) => inner[index] = (System.Data.SQLite.SQLiteParameter)value;

        protected override void SetParameter(string parameterName, DbParameter value) => inner[parameterName] = (System.Data.SQLite.SQLiteParameter)value;
    }
}
