namespace TalvoVia.C2S
{
    /// <summary>
    /// The thumbnail is the hero's dataId.
    /// </summary>
    public class ProfileThumbnailRequest
    {
        public PM_Hero ThumbnailHero;
    }

    public class ProfileThumbnailResponse
    {
        public bool result;
    }
}
