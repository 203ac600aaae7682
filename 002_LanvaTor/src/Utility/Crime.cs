namespace LanvaTor.Utility
{
    /// <summary>
    /// What a crime costs: the fine, the jail sentence and how long the offense stays on record
    /// (seconds). The table is indexed by CrimeIndex. The sources hold no such table: these values
    /// are this build's own, each under an hour as the crime menu shows only minutes and seconds.
    /// </summary>
    public sealed class Crime
    {
        public readonly string crimeName;
        public readonly int fine;
        public readonly float jailtime;
        public readonly float expiration;

        public Crime(string crimeName, int fine, float jailtime, float expiration)
        {
            this.crimeName = crimeName;
            this.fine = fine;
            this.jailtime = jailtime;
            this.expiration = expiration;
        }

        public static readonly Crime[] crimes =
        {
            new Crime("None", 0, 0, 0),
            new Crime("Obstruction", 100, 30, 120),
            new Crime("Intoxication", 150, 30, 120),
            new Crime("Intimidation", 200, 45, 180),
            new Crime("DUI", 300, 60, 240),
            new Crime("Contraband", 400, 60, 300),
            new Crime("Auto Theft", 500, 90, 300),
            new Crime("Theft", 300, 60, 240),
            new Crime("Assault", 400, 90, 300),
            new Crime("Prison Break", 1000, 180, 600),
            new Crime("Armed Assault", 800, 120, 420),
            new Crime("Bombing", 2000, 300, 900),
            new Crime("Robbery", 1000, 180, 600),
            new Crime("Murder", 2500, 300, 900),
            new Crime("No License", 200, 30, 180),
            new Crime("Trespassing", 100, 30, 120)
        };
    }
}
