namespace TorroTo {
    /// <summary>
    /// Security methods of the old kernel's user (User.SecModus), read from the same column as
    /// Mibelix.Syleno.Procs.HbSecModus and numbered like it.
    /// </summary>
    public enum HbSecModus {
        HB_RDH = 1,
        HB_BTX_PIN_TAN = 2,
        HB_HBCI_PIN_TAN = 3,
        HB_RDH_2 = 4,
        HB_RDH_10 = 5,
        HB_RAH_10 = 6,
    }

    /// <summary>
    /// Security media of the old kernel's user (User.Medium), numbered like Mibelix.Syleno.Procs.HbMedium.
    /// </summary>
    public enum HbMedium {
        HB_DISK = 0,
        HB_CHIP = 1,
    }
}
