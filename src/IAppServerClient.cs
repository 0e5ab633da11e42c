/*
 * COM-visible contract for the members of AppServerClient beyond Midas.IAppServer. Variants arrive
 * as object and are cast by the implementation to the object arrays the WCF contract uses.
 * Set_Appserver must be called before the rest.
 */
using System;
using System.Runtime.InteropServices;

namespace AppServerBridge
{
    [ComVisible(true)]
    [Guid( "4304CF30-DC53-4512-B1B4-F5BEF9700465" )]
    public interface IAppServerClient
    {
        void Set_Appserver(string valueA, string valueB);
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
