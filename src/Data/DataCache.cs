using System;
using System.Collections;
using System.Data;
using System.IO;

namespace Torrimex.Obdatra.DataCaching
{
    /// <summary>
    /// A change or query run on one cached typed data set, named by its full type name.
    /// </summary>
    [Serializable()]
    public abstract class BaseCacheAccessor
    {
        /// <summary>
        /// Full type name of the typed data set the accessor works on.
        /// </summary>
        protected string _RequiredDataSetName;

        internal string RequiredDataSetName
        {
            get { return this._RequiredDataSetName; }
        }

        public abstract object AccessCache(DataSet dataSet);
    }

    /// <summary>
    /// Holds one shared instance of each typed data set, kept in the data folder as
    /// "&lt;full type name&gt;.xml".
    /// </summary>
    public sealed class DataCache
    {
        private static readonly DataCache _instance = new DataCache();
        private Hashtable _dataSets = new Hashtable();

        private DataCache()
        {
        }

        public static DataCache Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The shared instance of a typed data set, read from its file on first use.
        /// </summary>
        public DataSet GetDataSet(Type dataSetType)
        {
            lock (this._dataSets)
            {
                DataSet dataSet = (DataSet)this._dataSets[dataSetType];
                if (dataSet == null)
                {
                    dataSet = (DataSet)Activator.CreateInstance(dataSetType);
                    string file = FileOf(dataSetType);
                    if (File.Exists(file))
                        dataSet.ReadXml(file);
                    dataSet.AcceptChanges();
                    this._dataSets[dataSetType] = dataSet;
                }
                return dataSet;
            }
        }

        /// <summary>
        /// Runs the accessor on the data set it names, under a lock on that data set, saves the
        /// data set and returns the accessor's result.
        /// </summary>
        public object AccessDataCache(BaseCacheAccessor accessor)
        {
            Type dataSetType = typeof(DataCache).Assembly.GetType(accessor.RequiredDataSetName, true);
            DataSet dataSet = this.GetDataSet(dataSetType);
            lock (dataSet)
            {
                object result = accessor.AccessCache(dataSet);
                dataSet.AcceptChanges();
                dataSet.WriteXml(FileOf(dataSetType));
                return result;
            }
        }

        private static string FileOf(Type dataSetType)
        {
            return DataFolder.GetFilePath(dataSetType.FullName + ".xml");
        }
    }
}
