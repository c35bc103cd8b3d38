/*
 * Declares the reasons a logout can carry: server maintenance or an illegal user.
 */
namespace TalvoVia.G2M {
	public enum eLogoutReason {
		ServerMaintenance,
		IllegalUser,
	}
}
