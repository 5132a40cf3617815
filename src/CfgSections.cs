/*
 * Section types with no accessors of their own; each exists so that a typed Get or Set in
 * IOptionManager ties one class to one profile path, and callers edit the content through the XML
 * directly.
 */
namespace OptionManagement
{
    // 固有のメンバを持たない設定セクション。値はXMLのまま扱う
    public class CfgFdFolderDesign : CfgElementBase { }
    public class CfgWfGeneral : CfgElementBase { }
    public class CfgWfDownload : CfgElementBase { }
    public class CfgWfImport : CfgElementBase { }
    public class CfgWfRouting : CfgElementBase { }
    public class CfgWfAuthor : CfgElementBase { }
    public class CfgWfWorktype : CfgElementBase { }
    public class CfgWfDirectRecording : CfgElementBase { }
    public class CfgWfVoiceRecognition : CfgElementBase { }
    public class CfgWfReceive : CfgElementBase { }
    public class CfgWfAutoCollection : CfgElementBase { }
    public class CfgWfLogging : CfgElementBase { }
    public class CfgWfNotification : CfgElementBase { }
    public class CfgWfTransctiption : CfgElementBase { }
    /// <summary>
    /// The Mf types map to MailFtp/Email, SendReceive and Proxy under the user section.
    /// </summary>
    public class CfgMfEmail : CfgElementBase { }
    public class CfgMfSendReceive : CfgElementBase { }
    public class CfgMfProxy : CfgElementBase { }
    public class CfgUdDictationModule : CfgElementBase { }
    public class CfgUdTranscriptionModule : CfgElementBase { }
    public class CfgUdDeviceFirmware : CfgElementBase { }
    /// <summary>
    /// The Mn types map to Management/Permission, Logging, SoftwareUpdate, FirmwareUpdate and
    /// DeviceDetector.
    /// </summary>
    public class CfgMnPermission : CfgElementBase { }
    public class CfgMnLogging : CfgElementBase { }
    public class CfgMnSoftwareUpdate : CfgElementBase { }
    public class CfgMnFirmwareUpdate : CfgElementBase { }
    public class CfgMnDeviceDetector : CfgElementBase { }
    /// <summary>
    /// IOptionManager offers only a setter for this section, so callers fill its XML themselves
    /// before passing it in.
    /// </summary>
    public class CfgApplicationStatus : CfgElementBase { }
    public class UsrWcMainWindow : CfgElementBase { }
    public class UsrWcTranscribeBar : CfgElementBase { }
    public class UsrWcPlaybackControlWindow : CfgElementBase { }
    public class UsrWcDirectrecordingWindow : CfgElementBase { }
    public class UsrOtherSettings : CfgElementBase { }
}
