/*
 * Named integer codes; 0 to 5 run consecutively, while aufSkipTAN sits apart at 0x63, which is 99.
 */
namespace TorroTo {
    using System.Runtime.InteropServices;

    [Guid("C4A2FB05-FACA-4CFC-B56F-0B873C1413DF")]
    [TypeIdentifier("c5b7fae4-b763-40a6-acc3-770996a5b67d", "TorroTo.eAuftragTyp")]
    public enum eAuftragTyp {
        aufDlgIE = 0,
        aufTrans = 1,
        aufAbhol = 2,
        aufHKTAN = 3,
        aufTANP1 = 4,
        aufAdmin = 5,
        aufSkipTAN = 0x00000063,
    }
}
