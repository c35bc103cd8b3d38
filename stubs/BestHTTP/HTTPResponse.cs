// Replacement of BestHTTP's HTTPResponse on System.Net.Http: the status and body of a finished request.
using System.Text;

namespace BestHTTP
{
    /// <summary>
    /// Keeps no headers, unlike BestHTTP's response, which has them.
    /// </summary>
    public class HTTPResponse
    {
        string text;

        public HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data;
        }

        public int StatusCode { get; private set; }
        public byte[] Data { get; private set; }
        public bool IsSuccess { get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; } }

        public string DataAsText
        {
            get
            {
                if (text == null && Data != null)
                    text = Encoding.UTF8.GetString(Data);
                return text;
            }
        }
    }
}
