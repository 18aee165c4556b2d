namespace Ixvera.ctlrsvc.Persist.Types
{
    /// <summary>
    /// Hansiplast status as REM stores it.
    /// </summary>
    public enum RemHansiplastStatusEnum
    {
        /// <summary>Not defined.</summary>
        undefined,
        /// <summary>Candidate.</summary>
        candidate,
        /// <summary>Not approved.</summary>
        notapproved,
        /// <summary>Rejected.</summary>
        rejected,
        /// <summary>Approved.</summary>
        approved
    }

    /// <summary>
    /// USB installation on boot as REM stores it.
    /// </summary>
    public enum RemUsbInstallationOnBootEnum
    {
        /// <summary>Off.</summary>
        off,
        /// <summary>On for the first boot only.</summary>
        onFirst,
        /// <summary>Always on.</summary>
        on
    }

    /// <summary>
    /// PRI state as REM stores it.
    /// </summary>
    public enum RemPriStateEnum
    {
        /// <summary>Start state.</summary>
        PRI_STATE_START,
        /// <summary>Register state.</summary>
        PRI_STATE_REGISTER,
        /// <summary>Infra register state.</summary>
        PRI_STATE_INFRA_REGISTER
    }
}
