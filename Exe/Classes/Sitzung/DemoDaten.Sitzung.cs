namespace Mibelix.Syleno.Exe.DemoDaten
{
    public static partial class DemoDaten
    {
        /// <summary>
        /// Füllt die geöffnete Demo-Datenbank (User.Db).
        /// </summary>
        public static void ErzeugeDemoDaten()
        {
            ErzeugeDemoDaten(User.Db);
        }
    }
}
