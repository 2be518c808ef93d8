/*
 * Declares the COM-visible contract, with a fixed interface GUID, that KNmBeltefen implements.
 * Each member forwards to the WCF operation of the same name, and Set_Appserver has to be called
 * before any other member so that a channel exists.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

namespace KNmBeltefenBD
{
  [Guid("2E25764B-5D63-4E8B-AE74-557AC5A44188"), ComVisible(true)]
    public interface IKNmBeltefen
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
