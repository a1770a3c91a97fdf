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
public class CreateMessageResponse
{
    [MessageBodyMember(Namespace="urn:oblaria:wcf2sql", Order=0, Name="CreateMessageResponse")]
    public CreateMessageResponseBody Body;

    public CreateMessageResponse()
    {
    }

    public CreateMessageResponse(CreateMessageResponseBody Body)
    {
        this.Body = Body;
    }
}

[DataContractAttribute()]
[GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[DebuggerStepThroughAttribute()]
public class CreateMessageResponseBody
{
    public CreateMessageResponseBody()
    {
    }
}
