/*
 * Lists packet error kinds; Ignore is zero and so the default value.
 */
namespace TalvoVia {
	public enum PacketErrorType {
		Ignore,
		Message,
		Retry,
		Title,
		SessionExpired,
		Confirm,
		Maintenance,
		Quit,
	}
}
