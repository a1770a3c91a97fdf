/*
 * Holds the SqlDataReader that the formatter returns as a call's result. The Oblaria client names it
 * Oblaria.DataReaderContainer and disposes it when done, which closes the reader.
 */
using System;
using System.Runtime.Serialization;
using System.Data.SqlClient;

namespace Oblaria
{
    [DataContract]
    public class DataReaderContainer : IDisposable
    {
        public SqlDataReader Reader;

        public void Dispose()
        {
            if (Reader != null)
            {
                Reader.Close();
            }
        }
    }
}
