namespace FenmeZo
{
    /// <summary>
    ///     One NAV database of the SQL Server, as listed in the database list.
    /// </summary>
    public class NAVDB
    {
        public string Name { get; set; }
        public NAVVersion Version { get; set; }
    }
}
