/*
 * Keeps the software upgrade preferences in three attributes of one persistence resource: USB
 * installation on boot, hansi plast confirmation and hansi plast candidate status. Paired lookup
 * tables translate between the swup enums and the Rem enums. The constructor reads the boot option
 * and confirmation into an UpgradePreferencesData cache guarded by the active object's lock, and
 * their getters answer from that cache. Their setters write the resource, update the cache and
 * fire the change event, but only when the value differs. The candidate status is never cached and
 * goes straight to or from the resource, while boot option changes are also passed to
 * SecureOSPersistor.SecureBoot.
 */
using System.Collections.Generic;
using Dus = Ixvera.Proglibs.Dus.Dus;
using Ixvera.IFace.Persisti;
using Ixvera.IFace.Swup;

/// <summary>
/// Defines all common translations used by persistor for upgrade control.
/// </summary>
internal struct Defines
{
    /// <summary>
    /// Declared at global scope, outside the namespace, so it is reachable as Defines.ModuleName by
    /// simple name.
    /// </summary>
    public const string ModuleName = "SWUP2";
}

namespace Ixvera.Ctlrsvc.Swup
{
    /// <summary>
    /// Represents an object which realizes software upgrade data access layer.
    /// </summary>
    public sealed class SoftwareUpgradePreferencesPersistor : ISwupSoftwareUpgradePersistor
    {
        /// <summary>
        /// Attribute ids inside the security resource; the constructor asserts all three exist
        /// before any read, and each is used with one value type: int for the boot option and
        /// candidate status, bool for the confirmation.
        /// </summary>
        private const int INT32_SWUP_USB_SECURED_BOOT = 1244;
        private const int BOOL_SWUP_CONFIRM_HANSI_PLAST = 1245;
        private const int INT32_SWUP_CANDIDATE_STATUS = 1246;

        /// <summary>
        /// Supplies the lock that guards mOuter and is handed to UpgradePreferencesData, whose Fire
        /// schedules change notifications on it.
        /// </summary>
        private readonly Ixvera.IFace.AO.IActiveObject mAO = Ixvera.IFace.AO.ActiveObjectFactory.CreateActiveObject();
        /// <summary>
        /// Wraps the cached preferences; every access here goes through mOuter.Get with a lock
        /// taken from mAO.Lock().
        /// </summary>
        private readonly Ixvera.IFace.AO.Outer<UpgradePreferencesData> mOuter;
        private readonly Ixvera.IFace.Persisti.IResource mSecurityResource;
        private readonly SecureOSPersistor mOsPersistor = new SecureOSPersistor();

        /// <summary>
        /// Used when writing the candidate status; it must stay the exact inverse of
        /// mHansiStatusRem2Swup, otherwise a written status would read back as a different one or
        /// fail the lookup in GetHansiPlastStatus.
        /// </summary>
        private static readonly IDictionary<HansiPlastStatus, Ixvera.ctlrsvc.Persist.Types.RemHansiplastStatusEnum> mHansiStatusSwup2Rem = new Dictionary<HansiPlastStatus, Ixvera.ctlrsvc.Persist.Types.RemHansiplastStatusEnum>()
        {
            {HansiPlastStatus.MachineUndefined, Ixvera.ctlrsvc.Persist.Types.RemHansiplastStatusEnum.undefined},
            {HansiPlastStatus.MachineCandidate, Ixvera.ctlrsvc.Persist.Types.RemHansiplastStatusEnum.candidate},
            {HansiPlastStatus.MachineNotApproved, Ixvera.ctlrsvc.Persist.Types.RemHansiplastStatusEnum.notapproved},
            {HansiPlastStatus.MachineRejected, Ixvera.ctlrsvc.Persist.Types.RemHansiplastStatusEnum.rejected},
            {HansiPlastStatus.MachineApproved, Ixvera.ctlrsvc.Persist.Types.RemHansiplastStatusEnum.approved},
        };

        /// <summary>
        /// Inverse of mUsbInstallationOnBootRem2Swup, used by the setter; for example NextBootOnly
        /// is written as onFirst and decodes back to NextBootOnly.
        /// </summary>
        private static readonly IDictionary<BootFromUsbEnabled, Ixvera.ctlrsvc.Persist.Types.RemUsbInstallationOnBootEnum> mUsbInstallationOnBootSwup2Rem = new Dictionary<BootFromUsbEnabled, Ixvera.ctlrsvc.Persist.Types.RemUsbInstallationOnBootEnum>()
        {
            {BootFromUsbEnabled.OffByDefault, Ixvera.ctlrsvc.Persist.Types.RemUsbInstallationOnBootEnum.off},
            {BootFromUsbEnabled.NextBootOnly, Ixvera.ctlrsvc.Persist.Types.RemUsbInstallationOnBootEnum.onFirst},
            {BootFromUsbEnabled.OnAlways, Ixvera.ctlrsvc.Persist.Types.RemUsbInstallationOnBootEnum.on},
        };

        /// <summary>
        /// A stored integer whose Rem enum value has no entry here fails the TryGetValue in
        /// GetHansiPlastStatus and trips its assert.
        /// </summary>
        private static readonly IDictionary<Ixvera.ctlrsvc.Persist.Types.RemHansiplastStatusEnum, HansiPlastStatus> mHansiStatusRem2Swup = new Dictionary<Ixvera.ctlrsvc.Persist.Types.RemHansiplastStatusEnum, HansiPlastStatus>()
        {
            {Ixvera.ctlrsvc.Persist.Types.RemHansiplastStatusEnum.undefined, HansiPlastStatus.MachineUndefined},
            {Ixvera.ctlrsvc.Persist.Types.RemHansiplastStatusEnum.candidate, HansiPlastStatus.MachineCandidate},
            {Ixvera.ctlrsvc.Persist.Types.RemHansiplastStatusEnum.notapproved, HansiPlastStatus.MachineNotApproved},
            {Ixvera.ctlrsvc.Persist.Types.RemHansiplastStatusEnum.rejected, HansiPlastStatus.MachineRejected},
            {Ixvera.ctlrsvc.Persist.Types.RemHansiplastStatusEnum.approved, HansiPlastStatus.MachineApproved}
        };

        /// <summary>
        /// Used only by the constructor, to decode the stored boot option.
        /// </summary>
        private static readonly IDictionary<Ixvera.ctlrsvc.Persist.Types.RemUsbInstallationOnBootEnum, BootFromUsbEnabled> mUsbInstallationOnBootRem2Swup = new Dictionary<Ixvera.ctlrsvc.Persist.Types.RemUsbInstallationOnBootEnum, BootFromUsbEnabled>()
        {
            {Ixvera.ctlrsvc.Persist.Types.RemUsbInstallationOnBootEnum.off, BootFromUsbEnabled.OffByDefault},
            {Ixvera.ctlrsvc.Persist.Types.RemUsbInstallationOnBootEnum.onFirst, BootFromUsbEnabled.NextBootOnly},
            {Ixvera.ctlrsvc.Persist.Types.RemUsbInstallationOnBootEnum.on, BootFromUsbEnabled.OnAlways}
        };

        /// <summary>
        /// Cache of the two preferences plus the change event; within this class its fields are
        /// touched only while holding the active object's lock obtained through mOuter.Get.
        /// </summary>
        private class UpgradePreferencesData
        {
            /// <summary>
            /// Holds NextBootOnly rather than OnAlways right after construction because the
            /// constructor rewrites it, but SetUsbInstallationOnBootDisabled can still store
            /// OnAlways later.
            /// </summary>
            internal BootFromUsbEnabled mSecuredOption;
            internal bool mHansiConfirm;

            private readonly Ixvera.IFace.AO.IActiveObject mAo;
            /// <summary>
            /// Changed with += and -= only inside the outer event accessors, which hold the lock.
            /// </summary>
            internal event OnSecurityValueChanged mOnValueChangedEventHandler;

            /// <summary>
            /// Initializes a new instance of the <see cref="UpgradePreferencesData"/> class.
            /// </summary>
            /// <param name="ao">Active object instance.</param>
            /// <param name="securedOption">Secured option.</param>
            /// <param name="hansiConfirm">Hansiconfirm.</param>
            public UpgradePreferencesData(Ixvera.IFace.AO.IActiveObject ao, BootFromUsbEnabled securedOption, bool hansiConfirm)
            {
                // The instance must exist because Fire schedules every notification on it.
                Dus.Assert(null != ao, "Active object instance is not initialized");
                mAo = ao;
                mSecuredOption = securedOption;
                mHansiConfirm = hansiConfirm;
            }

            internal void Fire()
            {
                // Copies the delegate so the null check and the scheduled call use the same
                // invocation list; since the lambda captures this copy, a handler removed after
                // Fire but before the scheduled call still runs.
                var h = mOnValueChangedEventHandler;
                if (null != h)
                {
                    // Handlers are handed to Schedule rather than invoked here; the setters call
                    // Fire while still holding the lock.
                    mAo.Schedule(() => h());
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwareUpgradePreferencesPersistor"/> class.
        /// </summary>
        /// <param name="resSecurity">Security resource containing persistence values for: secured boot, hansiplast confirmation and hansiplast candidate.</param>
        public SoftwareUpgradePreferencesPersistor(Ixvera.IFace.Persisti.IResource resSecurity)
        {
            Dus.Trace2("SoftwareUpgradePreferencesPersistor c'tor");
            Dus.Assert(null != resSecurity, "Security resource not initialized");
            mSecurityResource = resSecurity;

            // Presence is checked before any Get call so a resource lacking an attribute is
            // reported here rather than at the first read.
            Dus.Assert(
                mSecurityResource.HasAttribute(INT32_SWUP_USB_SECURED_BOOT),
                "Attr Usb installation on boot could not be found");
            Dus.Assert(
                mSecurityResource.HasAttribute(BOOL_SWUP_CONFIRM_HANSI_PLAST),
                "Attr Hansi plast confirmation could not be found");
            Dus.Assert(
                mSecurityResource.HasAttribute(INT32_SWUP_CANDIDATE_STATUS),
                "Attr Hansi plast confirmation could not be found");

            // The stored int is cast to the Rem enum without a range check; the TryGetValue on the
            // next line is what rejects an unmapped value.
            var remUsbInstOnBootStatus = (Ixvera.ctlrsvc.Persist.Types.RemUsbInstallationOnBootEnum)mSecurityResource.GetIntAttribute(INT32_SWUP_USB_SECURED_BOOT);
            BootFromUsbEnabled securedOption;
            Dus.Assert(mUsbInstallationOnBootRem2Swup.TryGetValue(remUsbInstOnBootStatus, out securedOption), "Usb installation on boot rem to swup translation does not exists");

            // Set BootFromUsbEnabled.OnAlways value to BootFromUsbEnabled.NextBootOnly for persistency.
            if (securedOption == BootFromUsbEnabled.OnAlways)
            {
                // Trace: stored on decodes to OnAlways, the resource is rewritten to onFirst and
                // the cache gets NextBootOnly, so a persisted on is downgraded each time this
                // persistor is constructed.
                mSecurityResource.SetIntAttribute(INT32_SWUP_USB_SECURED_BOOT, (int)Ixvera.ctlrsvc.Persist.Types.RemUsbInstallationOnBootEnum.onFirst);
                securedOption = BootFromUsbEnabled.NextBootOnly;
            }

            // Read as is, with no translation table.
            var hansiConfirm = mSecurityResource.GetBooleanAttribute(BOOL_SWUP_CONFIRM_HANSI_PLAST);
           
            // mOuter must be assigned before SynchronizeRemState, which reads the cache through
            // it.
            mOuter = mAO.CreateOuter(
                new UpgradePreferencesData(mAO, securedOption, hansiConfirm));
            // Passes the possibly rewritten boot option to SecureOSPersistor so the OS side
            // matches the stored value at start-up.
            SynchronizeRemState();
        }

        /// <summary>
        /// Un-inits this instance.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Sets boot from USB value to persistor.
        /// </summary>
        /// <param name="value">The value that should be stored.</param>
        public void SetUsbInstallationOnBootDisabled(BootFromUsbEnabled value)
        {
            Dus.Trace2("Disable boot from USB installation value:" + value);
            // Compare, write and notify all run under one lock so concurrent setters cannot
            // interleave between the comparison and the cache update.
            using (Ixvera.IFace.AO.IActiveLock L = mAO.Lock())
            {
                var d = mOuter.Get(L);
                // An equal value is a no-op: nothing is written, SecureBoot is not called and no
                // event fires. OnAlways passed here is stored as on without the constructor's
                // rewrite.
                if (d.mSecuredOption != value)
                {
                    Ixvera.ctlrsvc.Persist.Types.RemUsbInstallationOnBootEnum remUsbInstOnBootStatus;
                    Dus.Assert(mUsbInstallationOnBootSwup2Rem.TryGetValue(value, out remUsbInstOnBootStatus), "BootFromUsbEnabled swup to rem translation does not exists");
                    mSecurityResource.SetIntAttribute(INT32_SWUP_USB_SECURED_BOOT, (int)remUsbInstOnBootStatus);

                    // Secure boot
                    mOsPersistor.SecureBoot(value);

                    // The cache is updated before Fire so scheduled handlers that query the
                    // getters see the new value.
                    d.mSecuredOption = value;
                    d.Fire();
                }
            }
        }

        /// <summary>
        /// Gets the stored value for the boot from USB setting.
        /// </summary>
        /// <returns>
        /// The stored boot from USB option.
        /// </returns>
        public BootFromUsbEnabled GetUsbInstallationOnBootDisabled()
        {
            using (Ixvera.IFace.AO.IActiveLock L = mAO.Lock())
            {
                // Answers from the cache, so after construction it reflects the
                // OnAlways-to-NextBootOnly rewrite rather than any raw value.
                var d = mOuter.Get(L);
                return d.mSecuredOption;
            }
        }

        /// <summary>
        /// Sets the hansi plast confirmation.
        /// </summary>
        /// <param name="value">The value.</param>
        public void EnableHansiPlastConfirmation(bool value)
        {
            Dus.Trace2("Enable hansiplast plast confirmation value:" + value);
            using (Ixvera.IFace.AO.IActiveLock L = mAO.Lock())
            {
                var d = mOuter.Get(L);
                // As with the boot option, an unchanged value writes nothing and fires no event.
                if (d.mHansiConfirm != value)
                {
                    mSecurityResource.SetBooleanAttribute(BOOL_SWUP_CONFIRM_HANSI_PLAST, value);
                    d.mHansiConfirm = value;
                    d.Fire();
                }
            }
        }

        /// <summary>
        /// Gets the state of the hansi plast confirmation.
        /// </summary>
        /// <returns>True if the hansiplast confirmation is activated, otherwise false.</returns>
        public bool IsHansiPlastConfirmationEnabled()
        {
            using (Ixvera.IFace.AO.IActiveLock L = mAO.Lock())
            {
                var d = mOuter.Get(L);
                return d.mHansiConfirm;
            }
        }

        /// <summary>
        /// Sets the hansiplast status.
        /// </summary>
        public void SetHansiPlastStatus(HansiPlastStatus status)
        {
            Dus.Trace2("Set Hansiplast status:" + status);
            Ixvera.ctlrsvc.Persist.Types.RemHansiplastStatusEnum remHansiStatus;
            // Unlike the other setters this takes no lock, keeps no cache, skips the equality
            // check and fires no event; it only translates and writes the resource.
            Dus.Assert(mHansiStatusSwup2Rem.TryGetValue(status, out remHansiStatus), "Hansi swup to rem translation does not exists");
            mSecurityResource.SetIntAttribute(INT32_SWUP_CANDIDATE_STATUS, (int)remHansiStatus);
        }

        /// <summary>
        /// Gets the hansiplast status
        /// </summary>
        /// <returns>Hansiplast status.</returns>
        public HansiPlastStatus GetHansiPlastStatus()
        {
            Dus.Trace2("Get hansiplast status");
            HansiPlastStatus status;
            // Read fresh from the resource on every call, so it reflects writes from
            // SetHansiPlastStatus immediately.
            var remHansiStatus = (Ixvera.ctlrsvc.Persist.Types.RemHansiplastStatusEnum)mSecurityResource.GetIntAttribute(INT32_SWUP_CANDIDATE_STATUS);
            Dus.Assert(mHansiStatusRem2Swup.TryGetValue(remHansiStatus, out status), "Hansi rem to swup translation does not exists");
            return status;
        }

        /// <summary>
        /// Called when a security value is changed.
        /// </summary>
        public event OnSecurityValueChanged OnValueChangedHandler
        {
            add
            {
                // The handler list lives in the cached data, so add and remove take the same lock
                // as the setters that call Fire.
                using (Ixvera.IFace.AO.IActiveLock L = mAO.Lock())
                {
                    var d = mOuter.Get(L);
                    d.mOnValueChangedEventHandler += value;
                }
            }
            remove
            {
                using (Ixvera.IFace.AO.IActiveLock L = mAO.Lock())
                {
                    var d = mOuter.Get(L);
                    d.mOnValueChangedEventHandler -= value;
                }
            }
        }

        #region Helpers
        /// <summary>
        /// Synchronizes the cache with the definition from rem.
        /// </summary>
        private void SynchronizeRemState()
        {
            Dus.Trace2("Synchronize from rem definition");
            // Reads the cache under the lock like every other access, even though it runs only
            // from the constructor.
            using (Ixvera.IFace.AO.IActiveLock L = mAO.Lock())
            {
                var d = mOuter.Get(L);
                // Secure boot
                mOsPersistor.SecureBoot(d.mSecuredOption);
            }
        }
        #endregion
    }
}
