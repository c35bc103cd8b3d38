/*
 * Plain data holder that pairs an upload time with a description, an uploader id and a class name,
 * and has no behavior.
 */
namespace TalvoVia
{
    // =======================================================================================================
    // FileDataModel
    // 
    // =======================================================================================================
    public class FileDataModel
    {
        public System.DateTime uploadDate;
        public string fileDescription;
        public string uploaderId;

        public string className;
    }
}
