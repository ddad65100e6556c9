using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public partial class ServiceManagerInfoXml {
    
    private string modelNameField;
    
    private WatchServices[] watchServicesField;
    
    private WatchProcess[] watchProcessField;

    /// <remarks/>
    public string ModelName {
        get {
            return this.modelNameField;
        }
        set {
            this.modelNameField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("WatchServices")]
    public WatchServices[] WatchServices {
        get {
            return this.watchServicesField;
        }
        set {
            this.watchServicesField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("WatchProcess")]
    public WatchProcess[] WatchProcess {
        get {
            return this.watchProcessField;
        }
        set {
            this.watchProcessField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public partial class WatchServices {
    
    private string serviceNameField;
    
    private string serviceDisplayNameField;
    
    private string serviceFileNameField;

    private uint waitTimeField;

    private bool showServiceNameToUserField;

    private string setupExePathField;
    
    /// <remarks/>
    public string ServiceName {
        get {
            return this.serviceNameField;
        }
        set {
            this.serviceNameField = value;
        }
    }
    
    /// <remarks/>
    public string ServiceDisplayName {
        get {
            return this.serviceDisplayNameField;
        }
        set {
            this.serviceDisplayNameField = value;
        }
    }
    
    /// <remarks/>
    public string ServiceFileName {
        get {
            return this.serviceFileNameField;
        }
        set {
            this.serviceFileNameField = value;
        }
    }

    /// <remarks/>
    public uint WaitTime {
        get {
            return this.waitTimeField;
        }
        set {
            this.waitTimeField = value;
        }
    }

    /// <remarks/>
    public bool ShowServiceNameToUser {
        get {
            return this.showServiceNameToUserField;
        }
        set {
            this.showServiceNameToUserField = value;
        }
    }

    /// <remarks/>
    public string SetupExePath {
        get {
            return this.setupExePathField;
        }
        set {
            this.setupExePathField = value;
        }
    }
}


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public partial class WatchProcess {
    
    private string filePathField;
    
    private string displayFileNameField;
    
    private bool isAlwaysExecuteField;

    private bool showServiceNameToUserField;
    
    /// <remarks/>
    public string FilePath {
        get {
            return this.filePathField;
        }
        set {
            this.filePathField = value;
        }
    }
    
    /// <remarks/>
    public string DisplayFileName {
        get {
            return this.displayFileNameField;
        }
        set {
            this.displayFileNameField = value;
        }
    }
    
    /// <remarks/>
    public bool IsAlwaysExecute {
        get {
            return this.isAlwaysExecuteField;
        }
        set {
            this.isAlwaysExecuteField = value;
        }
    }

    /// <remarks/>
    public bool ShowServiceNameToUser {
        get {
            return this.showServiceNameToUserField;
        }
        set {
            this.showServiceNameToUserField = value;
        }
    }
}
