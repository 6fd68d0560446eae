/*
 * Collects string constants for registry subkey paths and value names. The path parts end with a
 * backslash so they join by plain concatenation; for example REGISTRY_SOFTWARE +
 * REGISTRY_WOW6432NODE gives SOFTWARE\Wow6432Node\, with a product subkey appended after it. The
 * value-name constants carry no backslash and name values read under such a key.
 */
namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// PELVOVAN CareのRegistryパスを集約する
    /// </summary>
    public class VCRegistryPath
    {
        public const string REGISTRY_SOFTWARE               = @"SOFTWARE\";                                                        //!< Softwareレジストリパス
        public const string REGISTRY_WOW6432NODE            = @"Wow6432Node\";                                                     //!< Wow6432Nodeレジストリパス
        public const string REGISTRY_PELVOVAN_CONTROL_CENTER    = @"Sony Corporation\PELVOVAN Control Center\";				                 //!< VCC実行ファイル情報登録パス
        public const string REGISTRY_VCC_NSTALLED_VALUE     = "INSTALLEDPATH";							                             //!< VCC情報レジストリ
        public const string REGISTRY_PELVOVAN_EASY_CONNECT      = @"Sony Corporation\PELVOVAN Easy Connect\";				                 //!< VEC実行ファイル情報登録パス
        public const string REGISTRY_VEC_NSTALLED_VALUE     = "InstallPath";							                             //!< VEC情報レジストリ
        public const string REGISTRYVALUE_LASTADVISORSCHECK = "LastCheckForSonyAdvisorsUpdate";	                                //!< LastCheckForSonyAdvisorsUpdate 最終チェック日時
    }
}
