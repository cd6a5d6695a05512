namespace KEd3rcopBD.ServiceReference {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKEd3rcopWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKEd3rcopWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3rcopWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKEd3rcopWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3rcopWCF/AS_GetRecords", ReplyAction="http://kactus/IKEd3rcopWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3rcopWCF/AS_DataRequest", ReplyAction="http://kactus/IKEd3rcopWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3rcopWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKEd3rcopWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3rcopWCF/AS_GetParams", ReplyAction="http://kactus/IKEd3rcopWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3rcopWCF/AS_RowRequest", ReplyAction="http://kactus/IKEd3rcopWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3rcopWCF/AS_Execute", ReplyAction="http://kactus/IKEd3rcopWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3rcopWCF/ProgramLogin", ReplyAction="http://kactus/IKEd3rcopWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3rcopWCF/Generic", ReplyAction="http://kactus/IKEd3rcopWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3rcopWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKEd3rcopWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3rcopWCF/ActualizarSalidas", ReplyAction="http://kactus/IKEd3rcopWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3rcopWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKEd3rcopWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3rcopWCF/GenerarRMT", ReplyAction="http://kactus/IKEd3rcopWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3rcopWCF/AsignaEmpresa", ReplyAction="http://kactus/IKEd3rcopWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3rcopWCF/EjecutarSQL", ReplyAction="http://kactus/IKEd3rcopWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
