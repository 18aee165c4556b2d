/*
 * Exposes the controller's software-upgrade persistence as a module, backed by one session on a
 * persist server. Init registers the module with the Connector, opens the session and builds the
 * preferences persistor; Disconnect closes the session and Terminate removes the registration.
 * Every other public method reads or writes resources through that shared session, so it works
 * only between Init and Disconnect. Those methods cover the BST modification list and its enabled
 * flags, system-config flags and reset state, the MAC address and the OS version.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ixvera.IFace.Persisti;
using Ixvera.IFace.Swup;
using Ixvera.Proglibs.Dus;
using Ixvera.ctlrsvc.Persist.Types;
using Ixvera.Stushd.InstallService;
using Ixvera.Stushd.Swup;


namespace Ixvera.Ctlrsvc.Swup
{
    
    public class SwupPersist : Ixvera.IFace.Pri2.Module, ISwupPersist
  {
    private IPersist mPersistServer;
    /// <summary>
    /// Shared by every lookup below; it is set in Init and nulled in Disconnect, so a call outside
    /// that window dereferences null.
    /// </summary>
    private IServerSession mPersistServerSession;
    /// <summary>
    /// Built once in Init and handed out by getSoftwareUpgradePersistor.
    /// </summary>
    private SoftwareUpgradePreferencesPersistor mSoftwareUpgradePreferencesPersist;

    public SwupPersist()
	{
	  Dus.Trace2 ("Constructor SwupPersist");
    }

    /// <summary>
    /// The module registers itself with the Connector before the session exists. It then opens the
    /// session under the client name "Swup2" and takes the preferences resource as child 102 of the
    /// root's child 160. ConfirmInit is reached only after the persistor is built.
    /// </summary>
    protected override void Init()
	{
	  Dus.Trace2("Init Persist");
	  Connector.GetInstance().SetISwupPersist(this);

	  mPersistServer = PersistConnector.Connect();
	  mPersistServerSession = mPersistServer.RegisterClient("Swup2");


	  IResource resSoftwareUpgradePreferences = mPersistServerSession.GetRoot().GetChildResource( 160 ).GetChildResource( 102 );
      mSoftwareUpgradePreferencesPersist = new SoftwareUpgradePreferencesPersistor( resSoftwareUpgradePreferences );
      ConfirmInit();
    }

    /// <summary>
    /// The persistor is cleared first, so getSoftwareUpgradePersistor fails its assertion after
    /// this call. The session is unregistered before its reference is dropped.
    /// </summary>
    protected override void Disconnect()
    {
        mSoftwareUpgradePreferencesPersist = null;
        mPersistServerSession.UnregisterClient();
        mPersistServerSession = null;
        mPersistServer = null;

        ConfirmDisconnect();
    }

    protected override void Terminate()
	{
      // Undoes the SetISwupPersist registration made in Init.
      Connector.GetInstance().ClearISwupPersist();
      ConfirmTerminate();
    }

    /// <summary>
    /// Returns the single persistor instance created in Init rather than a new one.
    /// </summary>
    public ISwupSoftwareUpgradePersistor  getSoftwareUpgradePersistor()
    {
      Dus.Assert( mSoftwareUpgradePreferencesPersist != null, "Software upgrade preferences is not initialized" );
      return mSoftwareUpgradePreferencesPersist;
    }

    /// <summary>
    /// Walks every child of the BST modification list, using bTmp as the loop flag that
    /// GetFirstChildResource and GetNextChildResource update. For example, children with id 3
    /// disabled and id 5 enabled give a list of both and an out value of 5. The out value stays -1
    /// when no child is enabled.
    /// </summary>
    public List<BstModification> GetAvailableBstModifications(out int idEnabledModification)
    {
        Dus.Trace2("GetAvailableBstModifications");
        idEnabledModification = -1;
        // bTmp first reports whether the path was found, then whether another child exists.
        bool bTmp, bEnabledModificationFound = false;
        List<BstModification> list = new List<BstModification>();

        IResource resBstModifications = mPersistServerSession.GetResourceByPath("RES_CTLRSVC_SETTINGS/RES_LIST_BST_MODIFICATIONS", out bTmp );
        Dus.Assert(bTmp, "BST_MODIFICATIONS not found");
        IResource resBstModification = resBstModifications.GetFirstChildResource(ref bTmp);
        while (bTmp)
        {
            BstModification bm = new BstModification();
            bm.Id = resBstModification.GetIntAttribute(0x4c);
            bm.Name = resBstModification.GetStringAttribute(0x3e);
            bm.Description = resBstModification.GetStringAttribute(0x14d);
            bm.Enabled = resBstModification.GetBooleanAttribute(0x5c);

            Dus.Trace2("BstModification found: " + bm.Id + " : " + bm.Name + " : " + bm.Description + " : " + bm.Enabled);
            list.Add(bm);
            if (bm.Enabled)
            {
                idEnabledModification = bm.Id;
                // A second enabled entry in the same scan trips this assertion.
                Dus.Assert(!bEnabledModificationFound, "Only one BST modification can be enabled at the same time");
                bEnabledModificationFound = bm.Enabled;
            }

            resBstModification = resBstModifications.GetNextChildResource(resBstModification, ref bTmp);
        }

        return list;
    }

    /// <summary>
    /// Runs the full list scan and discards the list, keeping only the enabled id, or -1 when none
    /// is enabled.
    /// </summary>
    public int GetEnabledBstModification()
    {
        int enabledBstModification;
        GetAvailableBstModifications(out enabledBstModification);
        return enabledBstModification;
    }

    public BstModification GetBstModification(int id)
    {
        BstModification bstModification = new BstModification();

        IResource resBstModifications = mPersistServerSession.GetResourceByPath("RES_CTLRSVC_SETTINGS/RES_LIST_BST_MODIFICATIONS", out bool bTmp );
        Dus.Assert(bTmp, "BST_MODIFICATIONS not found");
        // Matches on attribute 0x4c compared as a decimal string, so id 7 looks for "7".
        IResource resBstModification = resBstModifications.GetChildResourceByAttributeValue(0x4c, id.ToString(), ref bTmp);
        Dus.Assert(bTmp, "Bst modification with id " + id + " not found on REM");
        bstModification.Id = resBstModification.GetIntAttribute(0x4c);
        bstModification.Name = resBstModification.GetStringAttribute(0x3e);
        bstModification.Description = resBstModification.GetStringAttribute(0x14d);
        bstModification.Enabled = resBstModification.GetBooleanAttribute(0x5c);

        Dus.Trace2("GetBstModification: " + bstModification.Id + " : " + bstModification.Name + " : " + bstModification.Description + " : " + bstModification.Enabled);

        return bstModification;
    }

    public void EnableBstModification(int id)
    {
        Dus.Trace2("EnableBstModification: " + id);
        SetEnabledOrDisabledBstModification(id, true);
    }

    public void DisableBstModification(int id)
    {
        Dus.Trace2("DisableBstModification id : " + id);
        SetEnabledOrDisabledBstModification(id, false);
    }

    /// <summary>
    /// Writes the flag on the matching entry only; other entries keep their flags. Enabling a
    /// second entry therefore leaves two enabled, which the assertion in
    /// GetAvailableBstModifications then reports.
    /// </summary>
    private void SetEnabledOrDisabledBstModification(int id, bool enableStatus)
    {
        Dus.Trace2("SetEnabledOrDisabledBstModification id : " + id + " sts : " + enableStatus);
        IResource resBstModifications = mPersistServerSession.GetResourceByPath("RES_CTLRSVC_SETTINGS/RES_LIST_BST_MODIFICATIONS", out bool bTmp);
        Dus.Assert(bTmp, "BST_MODIFICATIONS not found");
        IResource resBstModification = resBstModifications.GetChildResourceByAttributeValue(0x4c, id.ToString(), ref bTmp);
        Dus.Assert(bTmp, "Bst modification with id " + id + " not found on REM");
        resBstModification.SetBooleanAttribute(0x5c, enableStatus);
    }


    /// <summary>
    /// Reads boolean attribute 687 from the system-config resource on every call; nothing is
    /// cached.
    /// </summary>
    public bool IsHansiplastEnabled()
    {
        Dus.Trace2("IsHansiplastEnabled ");

        IResource resSystemConfig= mPersistServerSession.GetResourceByPath( "RES_CTLRSVC_SETTINGS/RES_SYSTEMCONFIG", out bool bTmp );
        Dus.Assert( bTmp, "RES_SYSTEMCONFIG not found" );
		bool bIsHansiplastEnabled = resSystemConfig.GetBooleanAttribute( 687 );
        Dus.Trace2( "IsHansiplastEnabled: " + bIsHansiplastEnabled );

        return bIsHansiplastEnabled;
    }

  public bool IsRestoreHansiBackupAllowed()
  {
     // The initial true is always overwritten by the attribute read below.
     bool bRestoreHansiBackupAllowed = true;
     Dus.Trace2( "IsRestoreHansiBackupAllowed " );

     IResource resSystemConfig = mPersistServerSession.GetResourceByPath( "RES_CTLRSVC_SETTINGS/RES_SYSTEMCONFIG", out bool bTmp );
     Dus.Assert( bTmp, "RES_SYSTEMCONFIG not found" );
		 bRestoreHansiBackupAllowed = resSystemConfig.GetBooleanAttribute( 1174 );
     Dus.Trace2( "IsRestoreHansiBackupAllowed: " + bRestoreHansiBackupAllowed );

     return bRestoreHansiBackupAllowed;
  }

  /// <summary>
  /// This check and the two after it each compare the single reset-state value with one enum
  /// member.
  /// </summary>
  public bool CheckResetHansiPlastInStartState()
  {
     return GetHansiResetState() == RemPriStateEnum.PRI_STATE_START;
  }

  public bool CheckResetHansiPlastInRegisterState()
  {
     return GetHansiResetState() == RemPriStateEnum.PRI_STATE_REGISTER;
  }

  public bool CheckResetHansiPlastInInfraRegisterState()
  {
     return GetHansiResetState() == RemPriStateEnum.PRI_STATE_INFRA_REGISTER;
  }

  /// <summary>
  /// Returns string attribute 219 of the services-settings resource unchanged.
  /// </summary>
  public string GetMacAddressFromRem()
  {
      IResource resServicesSettings = mPersistServerSession.GetResourceByPath("RES_SERVICES_SETTINGS", out bool bTmp);
      Dus.Assert(bTmp, "RES_SERVICES_SETTINGS not found");

      return resServicesSettings.GetStringAttribute(219);
  }

  public Version GetOsVersionFromRem()
  {
      IResource resOsVersion = mPersistServerSession.GetResourceByPath("RES_SERVICES_SETTINGS/RES_OS_SOFTWARE_VERSION", out bool bTmp);
      Dus.Assert(bTmp, "RES_OS_SOFTWARE_VERSION not found");
      // The attribute ids do not follow the Version field order: 448 fills Build and 120 fills
      // Revision.
      int major = resOsVersion.GetIntAttribute(119);
      int minor = resOsVersion.GetIntAttribute(121);
      int service_pack = resOsVersion.GetIntAttribute(448);
      int update = resOsVersion.GetIntAttribute(120);
    
      Version v = new Version(major, minor, service_pack, update);
      Dus.Trace2(string.Format("GetOsVersionFromRem: {0}", v));
      return v;
  }

  public string GetOsVersionStringFromRem()
  {
      var version = GetOsVersionFromRem();
      StringBuilder sb = new StringBuilder();
      sb.Append(version.Major);
      sb.Append(".");
      sb.Append(version.Minor);
      sb.Append(".");
      sb.Append(version.Build);
      sb.Append(".");
      sb.Append(version.Revision);
      sb.Append(".");

      IResource resServicesSettings = mPersistServerSession.GetResourceByPath("RES_SERVICES_SETTINGS", out bool bTmp);
      Dus.Assert(bTmp, "RES_SERVICES_SETTINGS not found");
      string localized_version = resServicesSettings.GetStringAttribute(140);
      sb.Append(localized_version);
      return sb.ToString();
  }

  /// <summary>
  /// The initial START value is always replaced by the read below.
  /// </summary>
  private RemPriStateEnum GetHansiResetState()
  {
		RemPriStateEnum resetState =   RemPriStateEnum.PRI_STATE_START;

     Dus.Trace2( "GetHansiResetState ");

     IResource resSystemConfig = mPersistServerSession.GetResourceByPath( "RES_CTLRSVC_SETTINGS/RES_SYSTEMCONFIG", out bool bTmp );
     Dus.Assert( bTmp, "RES_SYSTEMCONFIG not found" );
     // The raw integer is cast to the enum without a range check, so an unlisted value yields an
     // unnamed enum value that matches none of the three checks.
     resetState = (RemPriStateEnum) resSystemConfig.GetIntAttribute( 1175 );
     Dus.Trace2( "GetHansiResetState: " + resetState );
	  return resetState;
  }
    }

}
