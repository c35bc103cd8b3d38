/*
 * Asks for one mail page by number and gets an update flag, PM_Mail entries and a separate list of
 * mail ids.
 */
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    public class MailListRequest
    {
        public int pageNum;
    }

    public class MailListResponse
    {
        public bool update;
        public List<PM_Mail> mails;

        public List<string> delMailIds;  // 전체 목록 삭제요청을 위한 식별자
    }
}
