/*
 * Declares the COM interface for the connection, login and custom operations of
 * AppServerComClient. The AS_ data methods are not listed here and reach COM callers through the
 * class's AutoDual class interface.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using AppServerBridge.ServiceReference;
using Midas;

namespace AppServerBridge
{
    [ComVisible(true)]
    [Guid("C62EBC2F-632C-4545-BDD4-0BDC38197F36")]
    public interface IAppServerComClient
    {
        /// <summary>
        /// Must be called before any other member, since it creates the channel.
        /// </summary>
        void Set_Appserver(String valueA, String valueB);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
