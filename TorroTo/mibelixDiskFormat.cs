/*
 * Named integer codes 0 to 8; HbDFormatUnknown is 0, the enum default, so an unset value reads as
 * unknown.
 */
namespace TorroTo {
    using System.Runtime.InteropServices;

    [Guid("B272361D-824C-4B2B-A9B6-F869DC858F97")]
    [TypeIdentifier("c5b7fae4-b763-40a6-acc3-770996a5b67d", "TorroTo.mibelixDiskFormat")]
    public enum mibelixDiskFormat {
        HbDFormatUnknown = 0,
        HbDFormatMibelix = 1,
        HbDFormatDataDesign = 2,
        HbDFormatSIZ = 3,
        HbDFormatMibelix_RDH_2 = 4,
        HbDFormatSIZ_RDH_2 = 5,
        HbDFormatSIZ_RDH_10 = 6,
        HbDFormatMibelix_RDH_10 = 7,
        HbDFormatMibelix_RAH_10 = 8,
    }
}
