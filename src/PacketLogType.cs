/*
 * Lists packet logging levels; None is zero and so the default value.
 */
namespace TalvoVia
{
	public enum PacketLogType {
		None,
		Detail,
		Always,
	}
}
