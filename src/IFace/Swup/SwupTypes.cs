namespace Ixvera.IFace.Swup
{
    /// <summary>
    /// Option for installing from USB on boot; Disabled and Enabled are the secure boot modes.
    /// </summary>
    public enum BootFromUsbEnabled
    {
        /// <summary>No installation from USB on boot.</summary>
        OffByDefault = 0,
        /// <summary>Installation from USB on the next boot only.</summary>
        NextBootOnly = 1,
        /// <summary>Installation from USB on every boot.</summary>
        OnAlways = 2,
        /// <summary>Booting from USB / SD is blocked.</summary>
        Disabled = OffByDefault,
        /// <summary>Booting from USB / SD is allowed.</summary>
        Enabled = NextBootOnly
    }

    /// <summary>
    /// Hansiplast status of the machine.
    /// </summary>
    public enum HansiPlastStatus
    {
        /// <summary>Status not defined.</summary>
        MachineUndefined,
        /// <summary>Machine is a candidate.</summary>
        MachineCandidate,
        /// <summary>Machine is not approved.</summary>
        MachineNotApproved,
        /// <summary>Machine is rejected.</summary>
        MachineRejected,
        /// <summary>Machine is approved.</summary>
        MachineApproved
    }

    /// <summary>
    /// Called when a software upgrade preference has changed.
    /// </summary>
    public delegate void OnSecurityValueChanged();

    /// <summary>
    /// A BST modification as stored on REM.
    /// </summary>
    public class BstModification
    {
        /// <summary>Id of the modification.</summary>
        public int Id { get; set; }

        /// <summary>Name of the modification.</summary>
        public string Name { get; set; }

        /// <summary>Description of the modification.</summary>
        public string Description { get; set; }

        /// <summary>True if the modification is enabled.</summary>
        public bool Enabled { get; set; }
    }
}
