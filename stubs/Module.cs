// Stand-in for the controller's module host base class Ixvera.IFace.Pri2.Module: the host runs each phase and learns whether the module confirmed it.
using System;

namespace Ixvera.IFace.Pri2
{
    /// <summary>
    /// A module started and stopped by the module host.
    /// </summary>
    public abstract class Module
    {
        private string mConfirmed;

        /// <summary>Starts the module.</summary>
        protected abstract void Init();

        /// <summary>Disconnects the module from its servers.</summary>
        protected abstract void Disconnect();

        /// <summary>Terminates the module.</summary>
        protected abstract void Terminate();

        /// <summary>Confirms the start.</summary>
        protected void ConfirmInit()
        {
            mConfirmed = nameof(Init);
        }

        /// <summary>Confirms the disconnection.</summary>
        protected void ConfirmDisconnect()
        {
            mConfirmed = nameof(Disconnect);
        }

        /// <summary>Confirms the termination.</summary>
        protected void ConfirmTerminate()
        {
            mConfirmed = nameof(Terminate);
        }

        /// <summary>Runs Init; true if the module confirmed it.</summary>
        public bool RunInit()
        {
            return Run(Init, nameof(Init));
        }

        /// <summary>Runs Disconnect; true if the module confirmed it.</summary>
        public bool RunDisconnect()
        {
            return Run(Disconnect, nameof(Disconnect));
        }

        /// <summary>Runs Terminate; true if the module confirmed it.</summary>
        public bool RunTerminate()
        {
            return Run(Terminate, nameof(Terminate));
        }

        private bool Run(Action phase, string name)
        {
            mConfirmed = null;
            phase();
            return mConfirmed == name;
        }
    }
}
