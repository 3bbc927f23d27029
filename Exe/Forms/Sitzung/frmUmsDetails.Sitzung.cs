namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Die Umsatzdetails arbeiten auf der Datenbank und den Listen des angemeldeten Benutzers;
    /// kommt mit 004 (User) in den Build.
    /// </summary>
    public partial class frmUmsDetails
    {
        partial void SitzungLesen()
        {
            Db = User.Db;
            Kategorien = User.Kategorien;
            Kostenstellen = User.Kostenstellen;
        }
    }
}
