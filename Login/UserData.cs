/*
 * Holds one login profile: its database and options-file paths, ID, name and flags; IsAllDBUser is
 * true when DbPath contains either of two fixed install folders.
 */
using System;
using System.Linq;

namespace Mibelix.Syleno.Login
{
    public class UserData
    {
        public bool ADO { get; set; }
        public bool Aktiv { get; set; }
        public int DbId { get; set; }
        public string DbPath { get; set; }
        public string IniFile { get; set; }
        public bool Eingeschr { get; set; }
        public bool HasPassword { get; set; }
        /// <summary>
        /// DbPath must be set before this is read.
        /// </summary>
        public bool IsAllDBUser { get { return this.DbPath.Contains(@"C:\MIBELIX-SyleNo\DB") || this.DbPath.Contains(@"C:\MIBELIX-SyleNo\Reisen"); } }
        public bool PwdResetAllowed { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
    }
}
