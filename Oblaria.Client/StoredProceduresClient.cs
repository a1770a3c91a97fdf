using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;

[GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[DebuggerStepThroughAttribute()]
public class StoredProceduresClient : ClientBase<IStoredProcedures>, IStoredProcedures
{
    
    public StoredProceduresClient()
    {
    }
    
    public StoredProceduresClient(string endpointConfigurationName) : 
            base(endpointConfigurationName)
    {
    }
    
    public StoredProceduresClient(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress)
    {
    }
    
    public StoredProceduresClient(string endpointConfigurationName, EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress)
    {
    }
    
    public StoredProceduresClient(Binding binding, EndpointAddress remoteAddress) : 
            base(binding, remoteAddress)
    {
    }

    public void Nop(string s)
    {
        Channel.Nop(s);
    }
    
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    CreateMessageResponse IStoredProcedures.CreateMessage(CreateMessageRequest request)
    {
        return Channel.CreateMessage(request);
    }

    public void CreateMessage(string ReportedFrom, string Message, string SourceUri, string SourceAction, string System, string Entity, string AuthMethod, string Uid, global::System.DateTime Date, string DirectorAction, object ServiceExecutionTime)
    {
        CreateMessageRequest inValue = new CreateMessageRequest();
        inValue.Body = new CreateMessageRequestBody();
        inValue.Body.ReportedFrom = ReportedFrom;
        inValue.Body.Message = Message;
        inValue.Body.SourceUri = SourceUri;
        inValue.Body.SourceAction = SourceAction;
        inValue.Body.System = System;
        inValue.Body.Entity = Entity;
        inValue.Body.AuthMethod = AuthMethod;
        inValue.Body.Uid = Uid;
        inValue.Body.Date = Date;
        inValue.Body.DirectorAction = DirectorAction;
        inValue.Body.ServiceExecutionTime = ServiceExecutionTime;
        CreateMessageResponse retVal = ((IStoredProcedures)(this)).CreateMessage(inValue);
    }

    public Oblaria.DataReaderContainer GetAllRoutes()
    {
        return Channel.GetAllRoutes();
    }

    public Oblaria.DataReaderContainer GetGroupsForMessage(string Sistema, string SoapActionUri, string SoapToFile)
    {
        return Channel.GetGroupsForMessage(Sistema, SoapActionUri, SoapToFile);
    }

    public Oblaria.DataReaderContainer GetRouteForMessage(string SoapActionUri, string SoapToFile)
    {
        return Channel.GetRouteForMessage(SoapActionUri, SoapToFile);
    }

    public void sp_alterdiagram(string diagramname, int owner_id, int version, byte[] definition)
    {
        Channel.sp_alterdiagram(diagramname, owner_id, version, definition);
    }

    public void sp_creatediagram(string diagramname, int owner_id, int version, byte[] definition)
    {
        Channel.sp_creatediagram(diagramname, owner_id, version, definition);
    }

    public void sp_dropdiagram(string diagramname, int owner_id)
    {
        Channel.sp_dropdiagram(diagramname, owner_id);
    }

    public void sp_helpdiagramdefinition(string diagramname, int owner_id)
    {
        Channel.sp_helpdiagramdefinition(diagramname, owner_id);
    }

    public void sp_helpdiagrams(string diagramname, int owner_id)
    {
        Channel.sp_helpdiagrams(diagramname, owner_id);
    }

    public void sp_renamediagram(string diagramname, int owner_id, string new_diagramname)
    {
        Channel.sp_renamediagram(diagramname, owner_id, new_diagramname);
    }

    public void sp_upgraddiagrams()
    {
        Channel.sp_upgraddiagrams();
    }

    public void TraeParam(System.DateTime UltActualizacion, System.DateTime FActualizacion, int TiempoActualización)
    {
        Channel.TraeParam(UltActualizacion, FActualizacion, TiempoActualización);
    }
}
