namespace TalvoVia.C2S
{
    // 수호 던전 입장 여부 체크
    public class DefenceEnterableRequest
    {
    }

    public class DefenceEnterableResponse
    {
        public bool isEnter;
    }
}
