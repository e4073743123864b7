using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public enum resourceType {
    
    CPU,
    
    MEMORY,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public enum serviceStatusType {
    
    STOPPED,
    
    STARTPENDING,
    
    STOPPENDING,
    
    RUNNING,
    
    CONTINUEPENDING,
    
    PAUSEPENDING,
    
    PAUSED,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public enum processStatusType {
    
    STOPPED,
    
    STARTPENDING,
    
    STOPPENDING,
    
    RUNNING,
    
    CONTINUEPENDING,
    
    PAUSEPENDING,
    
    PAUSED,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public enum unitOfMeasure {
    
    PERCENT,
    
    USED,
    
    FREE,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public enum monitoredResourceType {
    
    CPU,
    
    MEMORY,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public enum diskInstanceDesignation {
    
    ANY_VOLUME,
    
    ALL_VOLUMES,
    
    SINGLE_VOLUME,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public enum verifyAccountAndProfileUidsResult {
    
    VALID,
    
    ACCOUNT_INVALID,
    
    ACCOUNT_SUSPENDED,
    
    ACCOUNT_EXPIRED,
    
    ACCOUNT_CLOSED,
    
    PROFILE_INVALID,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public enum deltaType {
    
    ADD,
    
    DELETE,
    
    CHANGE,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public enum softwareActionType {
    
    INSTALLED,
    
    UNINSTALLED,
    
    VERSION_CHANGED,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public enum patchPolicy {
    
    AutomaticallyInstall,
    
    DownloadOnly,
    
    NotifyMeOnly,
    
    TurnOffUpdate,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public enum fileSystemObjectCondition {
    
    ABOVE_THRESHOLD,
    
    BELOW_THRESHOLD,
    
    REMOVED,
    
    CREATED,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public enum serviceStatus {
    
    Stopped,
    
    StartPending,
    
    StopPending,
    
    Running,
    
    ContinuePending,
    
    PausePending,
    
    Paused,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public enum fileSystemObjectType {
    
    FILE,
    
    DIRECTORY,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public enum secCenterAlertType {
    
    DISABLED,
    
    NOT_UPTODATE,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public enum msExchangeResourceType {
    
    RPC_OPERATIONS_PER_SECOND,
    
    RPC_REQUESTS,
    
    FOLDER_OPENS_PER_SECOND,
    
    LOCAL_DELIVERY_RATE,
    
    MESSAGE_OPENS_PER_SECOND,
    
    MESSAGE_DELIVERIES_PER_SECOND,
    
    LOCAL_QUEUE_LENGTH,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public enum deviceOsType {
    
    Unknown,
    
    Windows,
    
    Mac,
    
    Linux,
    
    iOS,
    
    Android,
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public partial class deviceDto {
    
    public long id;
    
    public string hostname;
    
    public string description;
    
    public string lastUser;
    
    public string sessionId;
    
    public bool privacyOn;
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public partial class profileDto {
    
    public string name;
    
    public string uid;
    
    public deviceDto[] favourites;
    
    public deviceDto[] devices;
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public partial class searchResultDto {
    
    public profileDto[] profiles;
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public partial class variableDto {
    
    public string name;
    
    public string value;
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public partial class jobVariableDto {
    
    public string name;
    
    public string value;
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public partial class componentDto {
    
    public string uid;
    
    public string name;
    
    public string description;
    
    public byte[] iconImage;
    
    public componentVariableDto[] inputVariables;
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public partial class componentVariableDto {
    
    public string name;
    
    public string description;
    
    public string type;
    
    public string defaultVal;
    
    public bool direction;
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public partial class monitorAlertDto {
    
    public string uid;
    
    public long deviceId;
    
    public string monitorDescription;
    
    public string profileName;
    
    public string deviceName;
    
    public string deviceDescription;
    
    public string operationSystem;
    
    public string model;
    
    public string lastUser;
    
    public bool responded;
    
    public DateTime triggered;
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public partial class globalSetting {
    
    public string name;
    
    public string value;
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public partial class tunnelRequestDto {
    
    public Guid deviceSessionId;
    
    public string protocolHeader;
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.cs.alvenix.com/")]
[GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[SerializableAttribute()]
public partial class tunnelResponseDto {
    
    public string secureTunnelAddress;
    
    public string sessionId;
}
