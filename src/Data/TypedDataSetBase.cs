using System;
using System.Data;
using System.Reflection;

namespace Torrimex.Obdatra.Data
{
    /// <summary>
    /// The shared part of a typed table: key column, typed rows, lookup by key.
    /// </summary>
    public abstract class DataTableBase<TRow> : DataTable where TRow : DataRow
    {
        /// <summary>
        /// Creates the table with its key column; an Int32 key counts up from 1, so a new row has
        /// its ID before it is added.
        /// </summary>
        protected DataTableBase(string tableName, string keyName, Type keyType) : base(tableName)
        {
            DataColumn key = this.Columns.Add(keyName, keyType);
            if (keyType == typeof(int))
            {
                key.AutoIncrement = true;
                key.AutoIncrementSeed = 1;
                key.AutoIncrementStep = 1;
            }
            this.PrimaryKey = new DataColumn[] { key };
        }

        /// <summary>
        /// Adds columns of one type. Text columns default to empty and flags to false.
        /// </summary>
        protected void AddColumns(Type type, params string[] names)
        {
            foreach (string name in names)
            {
                DataColumn column = this.Columns.Add(name, type);
                if (type == typeof(string))
                    column.DefaultValue = string.Empty;
                else if (type == typeof(bool))
                    column.DefaultValue = false;
            }
        }

        protected override Type GetRowType()
        {
            return typeof(TRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return (DataRow)Activator.CreateInstance(typeof(TRow), BindingFlags.Instance | BindingFlags.NonPublic,
                null, new object[] { builder }, null);
        }

        /// <summary>
        /// A new detached row with its defaults (and its ID).
        /// </summary>
        protected TRow NewTypedRow()
        {
            return (TRow)this.NewRow();
        }

        /// <summary>
        /// The row with this key, or null.
        /// </summary>
        protected TRow FindRow(object key)
        {
            return (TRow)this.Rows.Find(key);
        }
    }

    /// <summary>
    /// The shared part of a typed row: typed values, parent and child rows by relation name.
    /// </summary>
    public abstract class DataRowBase : DataRow
    {
        protected DataRowBase(DataRowBuilder builder) : base(builder)
        {
        }

        protected T Get<T>(string column)
        {
            return (T)this[column];
        }

        protected T Parent<T>(string relation) where T : DataRow
        {
            return (T)this.GetParentRow(relation);
        }

        protected T[] Children<T>(string relation) where T : DataRow
        {
            DataRow[] rows = this.GetChildRows(relation);
            T[] typed = new T[rows.Length];
            Array.Copy(rows, typed, rows.Length);
            return typed;
        }
    }
}
