/*
 * Declares the COM-visible contract that the client class exposes under a fixed interface GUID.
 * Set_Appserver selects the service host and port. ProgramLogin is the login call the client
 * replays after a reconnect. The other methods pass variant data as object to the remote
 * operations.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

namespace KGnPermaBD
{
    [Guid("B28FF3E5-98D3-4777-A279-8E574185B8ED")]
    [ComVisible(true)]
    public interface IKGnPerma
    {

        void Set_Appserver(string valueA, string valueB);
        Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        Int32 Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        Int32 Ejecutar(object pDataIn, out object pDataOut, out string pStError);
    }

}
