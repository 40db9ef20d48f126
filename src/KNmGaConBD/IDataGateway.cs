/*
 * Declares the COM-visible contract, under a fixed GUID, for a gateway that is pointed at an
 * application server, logs in, and then forwards generic requests, SQL execution, program-path
 * lookups and company selection, passing data as untyped object values.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmGaConBD
{
    [ComVisible(true)]
    [Guid("7D11A44E-CF74-4332-9043-5ECDEF243410")]
    public interface IDataGateway
    {
        void Set_Appserver(string pStServidor, string pStPuerto);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);

        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN); //Generación de RMT 

        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        
    }
}
