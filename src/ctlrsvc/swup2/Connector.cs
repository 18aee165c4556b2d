using Ixvera.IFace.Swup;
using Ixvera.Proglibs.Dus;

namespace Ixvera.Ctlrsvc.Swup
{
    /// <summary>
    /// The SWUP2 singleton through which its parts reach each other.
    /// </summary>
    public sealed class Connector
    {
        private static readonly Connector mInstance = new Connector();
        private ISwupPersist mSwupPersist;

        /// <summary>
        /// Gets the single instance.
        /// </summary>
        public static Connector GetInstance()
        {
            return mInstance;
        }

        /// <summary>
        /// Registers the persistence module.
        /// </summary>
        public void SetISwupPersist(ISwupPersist swupPersist)
        {
            Dus.Assert(swupPersist != null, "Swup persist cannot be null");
            mSwupPersist = swupPersist;
        }

        /// <summary>
        /// Removes the persistence module.
        /// </summary>
        public void ClearISwupPersist()
        {
            mSwupPersist = null;
        }

        /// <summary>
        /// Gets the persistence module, null when none is registered.
        /// </summary>
        public ISwupPersist GetISwupPersist()
        {
            return mSwupPersist;
        }
    }
}
