/*
 * Checks clsVertragsart's mapping between contract item types and their German display names, and
 * which types IncludeItem offers depending on its boolean argument. One test pins single cases,
 * one maps fixed pairs both ways, and one walks every enum value offered with true and expects its
 * name to map back to the same value.
 */
using Mibelix.Syleno.Vertraege;
using Mibelix.Vvw.Classes;
using Xunit;

namespace MibelixSyleno.Tests
{
    public class VertragsartTests
    {
        [Fact]
        public void Firmenvertraege_nur_fuer_VVW2_angeboten()
        {
            // Leasingvertrag is offered only with true, Personalausweis not even then, and
            // Rundfunkbeitrag already with false.
            Assert.True(clsVertragsart.IncludeItem(MyEnums.EnumItemType.eLeasingvertrag, true));
            Assert.False(clsVertragsart.IncludeItem(MyEnums.EnumItemType.eLeasingvertrag, false));
            Assert.False(clsVertragsart.IncludeItem(MyEnums.EnumItemType.ePersonalausweis, true));
            Assert.True(clsVertragsart.IncludeItem(MyEnums.EnumItemType.eRundfunkbeitrag, false));
        }

        [Theory]
        [InlineData(MyEnums.EnumItemType.eAuslaendischesAusweisdokument, "Ausländisches Ausweisdokument")]
        [InlineData(MyEnums.EnumItemType.eGebaeudeversicherung, "Gebäudeversicherung")]
        [InlineData(MyEnums.EnumItemType.eFuehrerschein, "Führerschein")]
        [InlineData(MyEnums.EnumItemType.ePerson, "Vertragsnehmer")]
        public void Name_hin_und_zurueck(MyEnums.EnumItemType typ, string name)
        {
            // The names carry umlauts and need not follow the enum name, as ePerson shows with
            // Vertragsnehmer.
            Assert.Equal(name, clsVertragsart.mapItemTypeToString(typ));
            Assert.Equal(typ, clsVertragsart.mapStringToItemType(name));
        }

        [Fact]
        public void Jede_angebotene_Art_kommt_zurueck()
        {
            foreach (MyEnums.EnumItemType typ in System.Enum.GetValues(typeof(MyEnums.EnumItemType)))
            {
                // Types not offered with true are skipped, so they need no name that maps back.
                if (clsVertragsart.IncludeItem(typ, true))
                    Assert.Equal(typ, clsVertragsart.mapStringToItemType(clsVertragsart.mapItemTypeToString(typ)));
            }
            // A name with no matching type gives eNone rather than an exception.
            Assert.Equal(MyEnums.EnumItemType.eNone, clsVertragsart.mapStringToItemType("Unbekannt"));
        }
    }
}
