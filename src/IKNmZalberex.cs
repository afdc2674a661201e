/*
 * Declares the COM-visible contract, under a fixed GUID, that KNmZalberex implements. Its
 * parameters and results are mostly plain object values, which the class casts to object arrays
 * before forwarding them to the WCF service.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KNmZalberexBD
{
    [ComVisible(true)]
    [Guid("1FF91500-A53C-47CF-B608-029C452B3F6C")]
    public interface IKNmZalberex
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
