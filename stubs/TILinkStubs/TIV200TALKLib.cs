// Stand-in for the link software's TIV200TALKLib COM library: only the stream types the wrapper uses.
namespace TIV200TALKLib
{
	public enum ti_stream_types
	{
		FFTYPE_SERPST,
		FFTYPE_BLKPST,
		FFTYPE_USBPST
	}
}
