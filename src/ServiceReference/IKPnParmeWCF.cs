namespace KPnParmeBD.ServiceReference {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKPnParmeWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKPnParmeWCF {

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPnParmeWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKPnParmeWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPnParmeWCF/AS_GetRecords", ReplyAction="http://kactus/IKPnParmeWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPnParmeWCF/AS_DataRequest", ReplyAction="http://kactus/IKPnParmeWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPnParmeWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKPnParmeWCF/AS_GetProviderNamesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetProviderNames();

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPnParmeWCF/AS_GetParams", ReplyAction="http://kactus/IKPnParmeWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPnParmeWCF/AS_RowRequest", ReplyAction="http://kactus/IKPnParmeWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPnParmeWCF/AS_Execute", ReplyAction="http://kactus/IKPnParmeWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPnParmeWCF/ProgramLogin", ReplyAction="http://kactus/IKPnParmeWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPnParmeWCF/Generic", ReplyAction="http://kactus/IKPnParmeWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPnParmeWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKPnParmeWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPnParmeWCF/ActualizarSalidas", ReplyAction="http://kactus/IKPnParmeWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPnParmeWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKPnParmeWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPnParmeWCF/GenerarRMT", ReplyAction="http://kactus/IKPnParmeWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPnParmeWCF/AsignaEmpresa", ReplyAction="http://kactus/IKPnParmeWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPnParmeWCF/EjecutarSQL", ReplyAction="http://kactus/IKPnParmeWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
