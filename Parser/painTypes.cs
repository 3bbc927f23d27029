namespace Mibelix.Syleno.Parser
{
    /// <summary>
    /// Credit is 0 and debit is 1.
    /// </summary>
    public enum mibelixGutLastKennung {
        mibelixParserGutschrift = 0,
        mibelixParserLastschrift = 1,
        Gutschrift = mibelixParserGutschrift,
        Lastschrift = mibelixParserLastschrift,
        GUT = mibelixParserGutschrift,
        /// <summary>A single credit transfer (HKCCS, HKCSE, HKCDE).</summary>
        EINZEL = 2
    };

    /// <summary>
    /// Numeric values follow the appendix order from 3 upward; 3.3.0 continues at 10, so values are
    /// not derived from the revision digits.
    /// </summary>
    public enum mibelixXMLVersion
    {
        anlage_3_2_3 = 3,
        anlage_3_2_4 = 4,
        anlage_3_2_5 = 5,
        anlage_3_2_6 = 6,
        anlage_3_2_7 = 7,
        anlage_3_2_8 = 8,
        anlage_3_2_9 = 9,
        anlage_3_3_0 = 10,
        anlage_3_3_1 = 11,
        anlage_3_3_7 = 12,
        /// <summary>The bank names no pain version: the writer's default.</summary>
        PainDefault = 0,
        Pain001001002 = 13,
        Pain001001003 = 14,
        Pain001002002 = 15,
        Pain001002003 = 16,
        Pain001003003 = 17
    };

    public enum mibelixXMLFormat
    {
        standard = 0,
        container = 1,
        EpcIso = 2,
        /// <summary>The XML as a string (what the FinTS segments carry).</summary>
        StringXML = 3
    };
}
