/*
 * Declares the COM-visible contract of the service client. COM callers bind to these members
 * through the fixed interface GUID, and KPnParme implements each one.
 */
using System;
using System.Runtime.InteropServices;

namespace KPnParmeBD
{
    [Guid("6275FF4E-F3DA-4000-BE4C-22FEAC0C0ED1")]
    [ComVisible(true)]
    public interface IKPnParme
    {
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns the service's result code; InicializaServer treats 1 as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
