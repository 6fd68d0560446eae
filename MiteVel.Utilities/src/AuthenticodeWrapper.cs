namespace MiteVel.Utilities
{
    /// <summary>
    /// Chooses which allocator releases unmanaged memory; that memory must be freed with the
    /// matching allocator.
    /// </summary>
    public enum AllocMethod
    {
        HGlobal,
        CoTaskMem
    };

    public enum RevocationCheckFlags
    {
        None = 0x00000000,
        WholeChain = 0x00000001
    };

    /// <summary>
    /// Values for the state action field of WinVerifyTrust data: Verify opens the verification
    /// state and Close releases it, so each Verify call should be followed by a Close call.
    /// </summary>
    public enum StateAction
    {
        Ignore = 0x00000000,
        Verify = 0x00000001,
        Close = 0x00000002,
        AutoCache = 0x00000003,
        AutoCacheFlush = 0x00000004,
    };

    /// <summary>
    /// Bit flags meant to be combined with OR; the revocation check bits choose how much of the
    /// chain is checked.
    /// </summary>
    public enum TrustProviderFlags
    {
        UseIE4Trust = 0x00000001,
        NoIE4Chain = 0x00000002,
        NoPolicyUsage = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RecovationCheckChainExcludeRoot = 0x00000080,
        Safer = 0x00000100,
        HashOnly = 0x00000200,
        UseDefaultOSVerCheck = 0x00000400,
        LifetimeSigning = 0x00000800
    }

    public enum UIContext
    {
        Execute = 0,
        Install = 1
    };

    public enum UiChoice
    {
        All = 1,
        NoUI = 2,
        NoBad = 3,
        NoGood = 4
    };

    /// <summary>
    /// Chooses which kind of subject the WinVerifyTrust data describes; File is 1, and the members
    /// after it count up from there.
    /// </summary>
    public enum UnionChoice
    {
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert,
    };

    /// <summary>
    /// HRESULT codes returned by WinVerifyTrust; anything other than Success means the file is not
    /// trusted. The type is uint because the codes have the high bit set.
    /// </summary>
    internal enum WinVerifyTrustResult : uint
    {
        Success = 0,
        ProviderUnknown = 0x800B0001,           // Trust provider is not recognized on this system
        ActionUnknown = 0x800B0002,             // Trust provider does not support the specified action
        SubjectFormUnknown = 0x800B0003,        // Trust provider does not support the form specified for the subject
        SubjectNotTrusted = 0x800B0004,         // Subject failed the specified verification action
        FileNotSigned = 0x800B0100,             // TRUST_E_NOSIGNATURE - File was not signed
        SubjectExplicitlyDistrusted = 0x800B0111,   // Signer's certificate is in the Untrusted Publishers store
        SignatureOrFileCorrupt = 0x80096010,    // TRUST_E_BAD_DIGEST - file was probably corrupt
        SubjectCertExpired = 0x800B0101,        // CERT_E_EXPIRED - Signer's certificate was expired
        SubjectCertificateRevoked = 0x800B010C, // CERT_E_REVOKED Subject's certificate was revoked
        UntrustedRoot = 0x800B0109              // CERT_E_UNTRUSTEDROOT - A certification chain processed correctly, but one of the CA certificates is not trusted by the policy provider.
    }
}
