// Stand-in for the interop types of the signature-pad ActiveX control (PrilaLix), which cannot be
// had here: only the members that AxPrilaLix.AxDravezaTS calls. On Windows the interop assembly
// generated from the registered control takes its place.
namespace PrilaLix
{
    public interface _DDravezaTS
    {
        short DravezaGetSignBMP(string strCardNo, string strTrInfo, string strFileName);

        short DravezaCancel();

        short DravezaElecSign(string strCardNo, string strTrInfo);

        void AboutBox();
    }

    public interface _DDravezaTSEvents
    {
        void OnTsEnd();

        void OnTsError();
    }
}
