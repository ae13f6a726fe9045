/*
 * Declares the COM contract, with a fixed interface GUID, through which COM clients set the
 * application server endpoint, log in, and call the generic, SQL, server-date, program-path and
 * company operations that KNmMpfie forwards to a WCF service.
 */
using System;
using System.Runtime.InteropServices;
 
namespace KNmMpfieBD
{
    [ComVisible(true)]
    [Guid("CB71F24E-D3F2-4BF3-B7E7-396110CD25A8")]
    public interface IKNmMpfie
    {
        void Set_Appserver(string server, string service);
 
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
