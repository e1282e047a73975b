using System;
using System.Runtime.InteropServices;

namespace AppServerBridge
{
    /// <summary>
    /// Interface exposed to COM clients for the login, server-date, company and SQL calls. The
    /// provider calls come through IAppServer instead.
    /// </summary>
    [ComVisible(true)]
    [Guid("C9E51511-6A68-4A3F-88D3-C098FD2B103C")]

    public interface IAppServerClient
    {
        /// <summary>
        /// Must be called before any other member, since it creates the channel every call uses.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Its input is saved for logging in again after a reconnect. It returns 1 with the error
        /// text, not an exception, when the server cannot be reached.
        /// </summary>
        Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        Int32 Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        Int32 GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        Int32 EjecutarSQL(object pDataIN, out Object pDataOUT, out string pStError);
    }
}
