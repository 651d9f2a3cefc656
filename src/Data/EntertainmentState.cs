/*
 * Typed data set with one State table of text name and value pairs, keyed by StateName; it is
 * built empty, and rows come from code or from XML read into it.
 */
using System;
using System.Data;

namespace Torrimex.Obdatra.Data.LocalData
{
    /// <summary>
    /// Typed data set of this machine's entertainment settings: name and value pairs.
    /// </summary>
    public class EntertainmentState : DataSet
    {
        private StateDataTable _state;

        public EntertainmentState()
        {
            this.DataSetName = "EntertainmentState";
            this._state = new StateDataTable();
            // The table has to be in Tables for ReadXml and WriteXml to see it; "State" elements
            // map to it by table name.
            this.Tables.Add(this._state);
        }

        public StateDataTable State
        {
            get { return this._state; }
        }

        public class StateDataTable : DataTableBase<StateRow>
        {
            /// <summary>
            /// The string key gets no auto-increment, so each new row needs its StateName before
            /// AddStateRow; a missing name or one already present makes the add throw.
            /// </summary>
            internal StateDataTable() : base("State", "StateName", typeof(string))
            {
                this.AddColumns(typeof(string), "StateValue");
            }

            public StateRow NewStateRow() { return this.NewTypedRow(); }
            public void AddStateRow(StateRow row) { this.Rows.Add(row); }
            /// <summary>
            /// Returns null when no row has that name.
            /// </summary>
            public StateRow FindByStateName(string stateName) { return this.FindRow(stateName); }
        }

        public class StateRow : DataRowBase
        {
            internal StateRow(DataRowBuilder builder) : base(builder) { }

            public string StateName { get { return this.Get<string>("StateName"); } set { this["StateName"] = value; } }
            public string StateValue { get { return this.Get<string>("StateValue"); } set { this["StateValue"] = value; } }
        }
    }
}
