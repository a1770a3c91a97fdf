using System;
using System.CodeDom.Compiler;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.ServiceModel;

[ServiceContract(ConfigurationName="IStoredProcedures", Namespace="urn:oblaria:wcf2sql")]
[GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
public interface IStoredProcedures
{
	[OperationContractAttribute(Action="urn:oblaria:wcf2sql/IStoredProcedures/Nop", ReplyAction="urn:oblaria:wcf2sql/IStoredProcedures/NopResponse")]
	void Nop(string s);

	[OperationContractAttribute(Action="urn:oblaria:wcf2sql/IStoredProcedures/CreateMessage", ReplyAction="urn:oblaria:wcf2sql/IStoredProcedures/CreateMessageResponse")]
    CreateMessageResponse CreateMessage(CreateMessageRequest request);

	[OperationContractAttribute(Action="urn:oblaria:wcf2sql/IStoredProcedures/GetAllRoutes", ReplyAction="urn:oblaria:wcf2sql/IStoredProcedures/GetAllRoutesResponse")]
    Oblaria.DataReaderContainer GetAllRoutes();

    [OperationContractAttribute(Action="urn:oblaria:wcf2sql/IStoredProcedures/GetGroupsForMessage", ReplyAction="urn:oblaria:wcf2sql/IStoredProcedures/GetGroupsForMessageResponse")]
    Oblaria.DataReaderContainer GetGroupsForMessage(string Sistema, string SoapActionUri, string SoapToFile);

    [OperationContractAttribute(Action="urn:oblaria:wcf2sql/IStoredProcedures/GetRouteForMessage", ReplyAction="urn:oblaria:wcf2sql/IStoredProcedures/GetRouteForMessageResponse")]
    Oblaria.DataReaderContainer GetRouteForMessage(string SoapActionUri, string SoapToFile);

	[OperationContractAttribute(Action="urn:oblaria:wcf2sql/IStoredProcedures/sp_alterdiagram", ReplyAction="urn:oblaria:wcf2sql/IStoredProcedures/sp_alterdiagramResponse")]
	void sp_alterdiagram(string diagramname, int owner_id, int version, byte[] definition);

	[OperationContractAttribute(Action="urn:oblaria:wcf2sql/IStoredProcedures/sp_creatediagram", ReplyAction="urn:oblaria:wcf2sql/IStoredProcedures/sp_creatediagramResponse")]
    void sp_creatediagram(string diagramname, int owner_id, int version, byte[] definition);

	[OperationContractAttribute(Action="urn:oblaria:wcf2sql/IStoredProcedures/sp_dropdiagram", ReplyAction="urn:oblaria:wcf2sql/IStoredProcedures/sp_dropdiagramResponse")]
	void sp_dropdiagram(string diagramname, int owner_id);

	[OperationContractAttribute(Action="urn:oblaria:wcf2sql/IStoredProcedures/sp_helpdiagramdefinition", ReplyAction="urn:oblaria:wcf2sql/IStoredProcedures/sp_helpdiagramdefinitionResponse")]
    void sp_helpdiagramdefinition(string diagramname, int owner_id);

	[OperationContractAttribute(Action="urn:oblaria:wcf2sql/IStoredProcedures/sp_helpdiagrams", ReplyAction="urn:oblaria:wcf2sql/IStoredProcedures/sp_helpdiagramsResponse")]
    void sp_helpdiagrams(string diagramname, int owner_id);

	[OperationContractAttribute(Action="urn:oblaria:wcf2sql/IStoredProcedures/sp_renamediagram", ReplyAction="urn:oblaria:wcf2sql/IStoredProcedures/sp_renamediagramResponse")]
	void sp_renamediagram(string diagramname, int owner_id, string new_diagramname);

	[OperationContractAttribute(Action="urn:oblaria:wcf2sql/IStoredProcedures/sp_upgraddiagrams", ReplyAction="urn:oblaria:wcf2sql/IStoredProcedures/sp_upgraddiagramsResponse")]
	void sp_upgraddiagrams();

	[OperationContractAttribute(Action="urn:oblaria:wcf2sql/IStoredProcedures/TraeParam", ReplyAction="urn:oblaria:wcf2sql/IStoredProcedures/TraeParamResponse")]
    void TraeParam(System.DateTime UltActualizacion, System.DateTime FActualizacion, int TiempoActualización);
}
