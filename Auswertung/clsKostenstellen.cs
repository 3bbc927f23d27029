/*
 * Plain data holder with settable Name, ID, Parent, Flags and Einnahme properties and no behaviour
 * of its own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime;

namespace Mibelix.Syleno.Auswertung
{
    public class clsKostenstellen
    {
        public string Name { set; get; }
        public int ID { set; get; }
        public int Parent { set; get; }
        public int Flags { set; get; }
        public bool Einnahme { set; get; }
    }
}
