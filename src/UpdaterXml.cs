using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Forms;

namespace XmlLib
{

[Serializable()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
public class UpdaterInfoXml
{
    private string updateURLField;
    private string pathFileInfoNameField;
    private string displayAppNameField;

    public string UpdateURL
    {
        get
        {
            return this.updateURLField;
        }
        set
        {
            this.updateURLField = value;
        }
    }

    public string PathFileInfoName
    {
        get
        {
            return this.pathFileInfoNameField;
        }
        set
        {
            this.pathFileInfoNameField = value;
        }
    }

    public string DisplayAppName
    {
        get
        {
            return this.displayAppNameField;
        }
        set
        {
            this.displayAppNameField = value;
        }
    }
}

[Serializable()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class UpdaterStatusInfoXml
{

    private string[] checkedModelNameField;

    [System.Xml.Serialization.XmlElementAttribute("CheckedModelName")]
    public string[] CheckedModelName
    {
        get
        {
            return this.checkedModelNameField;
        }
        set
        {
            this.checkedModelNameField = value;
        }
    }
}
}
