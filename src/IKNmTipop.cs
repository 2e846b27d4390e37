/*
 * Declares the COM-visible interface, fixed by its GUID, that COM clients call. KNmTipop
 * implements each member by forwarding it to the matching WCF operation, casting object arguments
 * to object arrays where the contract needs them.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmTipopBD
{
    [Guid("77CDDA42-9F47-47D3-AE6B-722453A7D6DB")]
    [ComVisible(true)]
	public interface IKNmTipop
	{
		void Set_Appserver(string valueA, string valueB);
		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
		int Generic(object pDataIN, out object pDataOUT);
		System.DateTime BuscarFechaServidor();
		void ActualizarSalidas(string pStCodProg);
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
		int GenerarRMT(object pDataIN);
		void AsignaEmpresa(object pDataIN);
		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
	}
}
