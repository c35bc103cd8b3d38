// Stand-in for the UniClipboard plugin: the clipboard is a string kept in memory.
public static class UniClipboard
{
	static string sText = string.Empty;

	public static void SetText (string text) { sText = text ?? string.Empty; }
	public static string GetText () { return sText; }
}
