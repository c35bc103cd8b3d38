namespace TalvoVia.C2A
{
    public class PlayerResetRequest
    {
        /// <summary>
        /// Blob bucket uid of the account to reset.
        /// </summary>
        public string uid; // 계정의 blob 버킷 uid
    }

    public class PlayerResetResponse
    {
        public eAdminResult result;
    }

    /// <summary>
    /// Same shape as the reset request, reused for removing players with an empty town.
    /// </summary>
    public class EmptyTownPlayerRemoveRequest : PlayerResetRequest { } // 아바타info 일수형 해당
    public class EmptyTownPlayerRemoveResponse : PlayerResetResponse { }
}
