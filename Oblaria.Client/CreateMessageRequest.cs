using System;
using System.CodeDom.Compiler;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;

[MessageContract(IsWrapped=false)]
[GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[DebuggerStepThroughAttribute()]
public class CreateMessageRequest
{
    [MessageBodyMember(Namespace="urn:oblaria:wcf2sql", Order=0, Name="CreateMessage")]
    public CreateMessageRequestBody Body;

    public CreateMessageRequest()
    {
    }

    public CreateMessageRequest(CreateMessageRequestBody Body)
    {
        this.Body = Body;
    }
}

[DataContractAttribute(Namespace="urn:oblaria:wcf2sql")]
[GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[DebuggerStepThroughAttribute()]
public class CreateMessageRequestBody
{
    [DataMemberAttribute(Order=0)]
    public string ReportedFrom;

    [DataMemberAttribute(Order=1)]
    public string Message;

    [DataMemberAttribute(Order=2)]
    public string SourceUri;

    [DataMemberAttribute(Order=3)]
    public string SourceAction;

    [DataMemberAttribute(Order=4)]
    public string System;

    [DataMemberAttribute(Order=5)]
    public string Entity;

    [DataMemberAttribute(Order=6)]
    public string AuthMethod;

    [DataMemberAttribute(Order=7)]
    public string Uid;

    [DataMemberAttribute(Order=8)]
    public DateTime Date;

    [DataMemberAttribute(Order=9)]
    public string DirectorAction;

    [DataMemberAttribute(Order=10, EmitDefaultValue=false)]
    public object ServiceExecutionTime;

    public CreateMessageRequestBody()
    {
    }

    public CreateMessageRequestBody(string ReportedFrom, string Message, string SourceUri, string SourceAction, string System, string Entity, string AuthMethod, string Uid, DateTime Date, string DirectorAction, object ServiceExecutionTime)
    {
        this.ReportedFrom = ReportedFrom;
        this.Message = Message;
        this.SourceUri = SourceUri;
        this.SourceAction = SourceAction;
        this.System = System;
        this.Entity = Entity;
        this.AuthMethod = AuthMethod;
        this.Uid = Uid;
        this.Date = Date;
        this.DirectorAction = DirectorAction;
        this.ServiceExecutionTime = ServiceExecutionTime;
    }
}
