namespace TalvoVia.C2L
{
    ////////////////////////////////////////////////////////////////////////////
    // Data Class
    ////////////////////////////////////////////////////////////////////////////
    public class GameCenterAuth
    {
        /// <summary>
        /// Fields of a Game Center identity verification; signature, salt, timestamp and
        /// publicKeyUrl are used together to check the player.
        /// </summary>
        public string playerId;         // playerId
        public string bundleId;         // bundleId
        public string name;             // Game Center Player Alias
        public string publicKeyUrl;     // publicKeyUrl
        public string signature;        // signature
        public string salt;             // salt
        public long timestamp;        // Timestamp
    }
}
