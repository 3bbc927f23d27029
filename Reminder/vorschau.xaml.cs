/*
 * Wizard page that lists a reminder's preview entries; Init binds the data, the page's load and
 * validation hooks always succeed, and closing drops the stored reminder.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Syleno.Reminder
{
    public partial class Vorschau : Mibelix.Syleno.Wizard.MibelixWizardPage
    {
        clsReminder mReminder = null;

        public Vorschau()
        {
            InitializeComponent();
        }

        public void Init(clsReminder remind)
        {
            try
            {
                mReminder = remind;
                // A null reminder throws here, before the list is bound, and the catch below
                // reports it instead of letting it propagate.
                this.lvVorschau.ItemsSource = remind.Vorschau;
            }
            catch(Exception e)
            {
                MessageBox.Show("Fehler:\n" + e.ToString(), "Reminder_InitVorschau");
            }
        }

        public Grid GetGrid()
        {
            return this.grd;
        }

        public override bool OnLoad()
        {
           return true;
        }

        /// <summary>
        /// Always returns true, so the page never blocks the wizard.
        /// </summary>
        public override bool Plausi()
        {
            return true;
        }

        private void MibelixWizardPage_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clears the stored reminder when the page closes.
            mReminder = null;
        }
    }
}
