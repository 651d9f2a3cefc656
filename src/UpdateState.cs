/*
 * Stores one named state value in a cached EntertainmentState dataset: the constructor captures
 * the name, value and required dataset name, and AccessCache adds or updates the row.
 */
using System;
using Torrimex.Obdatra.DataCaching;

namespace Torrimex.Obdatra.Applications.Entertainment
{
    [Serializable()]
    public class UpdateState : BaseCacheAccessor
    {
        string _stateName;
        string _stateValue;

        public UpdateState(string stateName, string stateValue)
        {
            _stateName = stateName;
            _stateValue = stateValue;
            // Matches the typed dataset that AccessCache casts its argument to.
            _RequiredDataSetName = "Torrimex.Obdatra.Data.LocalData.EntertainmentState";
        }

        public override object AccessCache(System.Data.DataSet dataSet)
        {
            Torrimex.Obdatra.Data.LocalData.EntertainmentState localDataset = dataSet as Torrimex.Obdatra.Data.LocalData.EntertainmentState;

            Torrimex.Obdatra.Data.LocalData.EntertainmentState.StateRow row = localDataset.State.FindByStateName(_stateName);
            // A new name gets a new row; an existing name only has its value replaced.
            if (row == null)
            {
                row = localDataset.State.NewStateRow();
                row.StateName = _stateName;
                row.StateValue = _stateValue;
                localDataset.State.AddStateRow(row);
            }
            else
            {
                row.StateValue = _stateValue;
            }

            // Returns no result.
            return null;
        }
    }
}
