namespace MjLib.DB
{
    /// <summary>Engine behind a Database object; decides the SQL dialect its callers write.</summary>
    public enum DataBaseKind
    {
        MySQL = 0,
        MDB = 1,
    }

    /// <summary>What the SQL log of a Database records (see Database.InitLogWriter).</summary>
    public enum SqlLogWriteType
    {
        /// <summary>No log (before InitLogWriter).</summary>
        None = 0,
        /// <summary>Failed statements, with their message and the query.</summary>
        ERROR_WITH_QUERY = 1,
        /// <summary>Every statement run, and failures as above.</summary>
        OnlyRecord = 2,
    }
}
