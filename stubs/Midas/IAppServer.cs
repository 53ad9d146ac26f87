// Stand-in for the interop assembly of the MIDAS type library (Midas.IAppServer) that the Delphi
// client registers; holds only the members that KSoResstBD.KSoResst implements.
using System;

namespace Midas
{
    public interface IAppServer
    {
        Object AS_ApplyUpdates(String ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData);
        Object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref Object Params, ref Object OwnerData);
        Object AS_DataRequest(String ProviderName, object Data);
        Object AS_GetProviderNames();
        Object AS_GetParams(String ProviderName, ref Object OwnerData);
        Object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref Object OwnerData);
        void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData);
    }
}
