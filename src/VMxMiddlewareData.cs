using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.vmx-middleware.example/VMxMiddleware.xsd")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.vmx-middleware.example/VMxMiddleware.xsd", IsNullable=false)]
public class ActiveProcess {
    
    private int pidField;
    
    private string moduleNameField;
    
    private string fileNameField;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int Pid {
        get {
            return this.pidField;
        }
        set {
            this.pidField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ModuleName {
        get {
            return this.moduleNameField;
        }
        set {
            this.moduleNameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string FileName {
        get {
            return this.fileNameField;
        }
        set {
            this.fileNameField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.vmx-middleware.example/VMxMiddleware.xsd")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.vmx-middleware.example/VMxMiddleware.xsd", IsNullable=false)]
public class StartMode {
    
    private bool blackboxField;
    
    private int mWPidField;
    
    private string appNameField;
    
    private int appPidField;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Blackbox {
        get {
            return this.blackboxField;
        }
        set {
            this.blackboxField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int MWPid {
        get {
            return this.mWPidField;
        }
        set {
            this.mWPidField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string AppName {
        get {
            return this.appNameField;
        }
        set {
            this.appNameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int AppPid {
        get {
            return this.appPidField;
        }
        set {
            this.appPidField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.vmx-middleware.example/VMxMiddleware.xsd")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.vmx-middleware.example/VMxMiddleware.xsd", IsNullable=false)]
public class ActiveProcesses {
    
    private ActiveProcess[] activeProcessField;

    [System.Xml.Serialization.XmlElementAttribute("ActiveProcess")]
    public ActiveProcess[] ActiveProcess {
        get {
            return this.activeProcessField;
        }
        set {
            this.activeProcessField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.vmx-middleware.example/VMxMiddleware.xsd")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.vmx-middleware.example/VMxMiddleware.xsd", IsNullable=false)]
public class VMxMiddlewareData {
    
    private ActiveProcess[] activeProcessesField;
    
    private StartMode startModeField;

    [System.Xml.Serialization.XmlArrayItemAttribute("ActiveProcess", IsNullable=false)]
    public ActiveProcess[] ActiveProcesses {
        get {
            return this.activeProcessesField;
        }
        set {
            this.activeProcessesField = value;
        }
    }
    
    public StartMode StartMode {
        get {
            return this.startModeField;
        }
        set {
            this.startModeField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.vmx-middleware.example/VMxMiddleware.xsd")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.vmx-middleware.example/VMxMiddleware.xsd", IsNullable=false)]
public class Siemens840evovc {
    
    private VMxMiddlewareData vMxMiddlewareDataField;

    public VMxMiddlewareData VMxMiddlewareData {
        get {
            return this.vMxMiddlewareDataField;
        }
        set {
            this.vMxMiddlewareDataField = value;
        }
    }
}
