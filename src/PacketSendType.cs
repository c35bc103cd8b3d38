/*
 * Lists packet send modes; Default is zero, so an unset value means Default.
 */
namespace TalvoVia
{
	public enum PacketSendType {
		Default,
		Silent,
	}
}
