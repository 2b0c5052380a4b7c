namespace Utilities
{
    /// <summary> Folders the program keeps its files in. </summary>
    public static class Dir
    {
        /// <summary> User-data folder (Documents/torsaFen), same as Settings.GetUserDataDirectory(). </summary>
        public static string UserData
        {
            get { return Settings.GetUserDataDirectory(); }
        }
    }
}
