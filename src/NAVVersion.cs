namespace FenmeZo
{
    /// <summary>
    ///     The NAV product line of a database, told from its [databaseversionno].
    /// </summary>
    public enum NAVVersion
    {
        Older,
        version2009R2,
        version2013,
        version2013r2,
        version2015,
        version2016
    }
}
