using System;

namespace TalvoVia
{
	/// <summary>
	/// A Guid written as 22 URL-safe base64 characters, used as a short unique id.
	/// </summary>
	public struct ShortGuid
	{
		public readonly string value;

		public ShortGuid(Guid guid)
		{
			value = Convert.ToBase64String(guid.ToByteArray()).Replace('/', '_').Replace('+', '-').Substring(0, 22);
		}

		public static ShortGuid NewGuid()
		{
			return new ShortGuid(Guid.NewGuid());
		}

		public override string ToString()
		{
			return value;
		}

		public static implicit operator string(ShortGuid shortGuid)
		{
			return shortGuid.value;
		}
	}
}
