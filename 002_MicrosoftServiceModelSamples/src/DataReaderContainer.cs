/*
 * Holds the SqlDataReader that the formatter returns as a call's result.
 */
using System.Runtime.Serialization;
using System.Data.SqlClient;

namespace Microsoft.ServiceModel.Samples
{
    [DataContract]
    public class DataReaderContainer
    {
        public SqlDataReader Reader;
    }
}
