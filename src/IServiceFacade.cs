/*
 * Declares the COM-visible operations, under a fixed Guid, that KNmSIIF2 exposes beside the AS_*
 * provider calls. Array arguments are typed object so COM clients can pass variants; KNmSIIF2
 * casts them to the object[] parameters of the WCF contract and forwards each call.
 */
using System;
using System.Runtime.InteropServices;
namespace KNmSIIF2BD
{
    [Guid("98C58BFB-1921-46FB-8440-4F486D1A25D0")]
    [ComVisible(true)]
    public interface IServiceFacade
    {
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Returns 1 when the service rejects the login or the connection fails.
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
