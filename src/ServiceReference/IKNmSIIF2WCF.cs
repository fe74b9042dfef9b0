using System;
using System.ServiceModel;

namespace KNmSIIF2BD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmSIIF2WCF", SessionMode = SessionMode.Required)]
    public interface IKNmSIIF2WCF
    {
        [OperationContract(Action = "http://kactus/IKNmSIIF2WCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmSIIF2WCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmSIIF2WCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmSIIF2WCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmSIIF2WCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmSIIF2WCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmSIIF2WCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmSIIF2WCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmSIIF2WCF/AS_GetParams", ReplyAction = "http://kactus/IKNmSIIF2WCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmSIIF2WCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmSIIF2WCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmSIIF2WCF/AS_Execute", ReplyAction = "http://kactus/IKNmSIIF2WCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmSIIF2WCF/ProgramLogin", ReplyAction = "http://kactus/IKNmSIIF2WCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmSIIF2WCF/Generic", ReplyAction = "http://kactus/IKNmSIIF2WCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmSIIF2WCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmSIIF2WCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmSIIF2WCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmSIIF2WCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmSIIF2WCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmSIIF2WCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmSIIF2WCF/GenerarRMT", ReplyAction = "http://kactus/IKNmSIIF2WCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmSIIF2WCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmSIIF2WCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmSIIF2WCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmSIIF2WCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

    }
}
