using System;
using System.Collections.Generic;
using System.Configuration;
using MySqlConnector;

/// <summary>
/// The product's data tier: one pooled MariaDB connection per instance, opened by the constructor.
/// Members return bool and hand back an ERROR_CODE value through their uint parameter; the
/// other parts of this partial class hold the members of each program's area.
/// </summary>
public partial class DBProvider : IDisposable
{
    #region Constants

    /// <summary>Name of the connection string in the calling program's config file.</summary>
    public const string CONNECTION_STRING_NAME = "PMDB";

    // ERROR_CODE values (PELVEMEX.Data.ERROR_CODE lives in each program, not here).
    protected const uint ERROR_PELVEMEX_SUCCESS = 0;
    protected const uint ERROR_PELVEMEX_INVALID_PARAMETER = 0x66;
    protected const uint ERROR_PELVEMEX_EXCEPTION_OCCURED = 114;
    protected const uint ERROR_PELVEMEX_NO_EPS_PM_MAPPING = 1031;
    protected const uint ERROR_PELVEMEX_RECORD_NOT_FOUND = 0xFB4;
    protected const uint ERROR_MYSQL_EXCEPTION = 0x1B5C;
    protected const uint ERROR_MYSQL_EXECUTE_NONQUERY = 0x1B5D;

    // MariaDB's "Too many connections".
    private const int ER_CON_COUNT_ERROR = 1040;

    #endregion

    #region Members

    protected MySqlConnection m_Connection;

    #endregion

    #region Constructor / Dispose

    /// <summary>
    /// Opens a pooled connection; throws PMDBConnExceedException when the pool or the server's
    /// connection limit is exhausted, anything else propagates.
    /// </summary>
    public DBProvider()
    {
        ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[CONNECTION_STRING_NAME];
        if (setting == null)
            throw new ConfigurationErrorsException("Connection string '" + CONNECTION_STRING_NAME + "' is missing from the config file.");

        // The product joins no System.Transactions scope: each statement commits on its own.
        MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(setting.ConnectionString) { AutoEnlist = false };
        m_Connection = new MySqlConnection(builder.ConnectionString);
        try
        {
            m_Connection.Open();
        }
        catch (MySqlException ex) when (ex.Number == ER_CON_COUNT_ERROR
                                        || ex.Message.IndexOf("pooled connections", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            m_Connection.Dispose();
            throw new PMDBConnExceedException(ex.Message, ex);
        }
    }

    public void Dispose()
    {
        if (m_Connection != null)
        {
            m_Connection.Dispose();
            m_Connection = null;
        }
    }

    #endregion

    #region Helpers

    /// <summary>A command on this instance's connection; args are name/value pairs ("@id", id, ...).</summary>
    protected MySqlCommand CreateCommand(string strSql, params object[] args)
    {
        MySqlCommand cmd = m_Connection.CreateCommand();
        cmd.CommandText = strSql;
        for (int i = 0; i + 1 < args.Length; i += 2)
            cmd.Parameters.AddWithValue((string)args[i], args[i + 1] ?? DBNull.Value);
        return cmd;
    }

    protected int ExecuteNonQuery(string strSql, params object[] args)
    {
        using (MySqlCommand cmd = CreateCommand(strSql, args))
            return cmd.ExecuteNonQuery();
    }

    protected object ExecuteScalar(string strSql, params object[] args)
    {
        using (MySqlCommand cmd = CreateCommand(strSql, args))
        {
            object obj = cmd.ExecuteScalar();
            return obj == DBNull.Value ? null : obj;
        }
    }

    /// <summary>Runs a query and maps every row with the given reader function.</summary>
    protected List<T> Query<T>(string strSql, Func<MySqlDataReader, T> map, params object[] args)
    {
        List<T> lst = new List<T>();
        using (MySqlCommand cmd = CreateCommand(strSql, args))
        using (MySqlDataReader reader = cmd.ExecuteReader())
        {
            while (reader.Read())
                lst.Add(map(reader));
        }
        return lst;
    }

    /// <summary>MariaDB DATETIME cannot hold DateTime.MinValue: values before 1970-01-01 are clamped to 1970-01-01.</summary>
    protected static DateTime ClampDate(DateTime dt)
    {
        DateTime dtMin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        if (dt < dtMin)
            return dtMin;
        return DateTime.SpecifyKind(dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime() : dt, DateTimeKind.Unspecified);
    }

    /// <summary>A DATETIME read from the database, which stores UTC.</summary>
    protected static DateTime UtcFromDb(object obj)
    {
        if (obj == null || obj == DBNull.Value)
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        return DateTime.SpecifyKind(Convert.ToDateTime(obj), DateTimeKind.Utc);
    }

    #endregion
}

/// <summary>Thrown by the DBProvider constructor when no connection can be had: callers retry or answer 503.</summary>
public class PMDBConnExceedException : Exception
{
    public PMDBConnExceedException(string strMessage, Exception inner) : base(strMessage, inner) { }
}
