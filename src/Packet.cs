using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TalvoVia
{
    /// <summary>
    /// 네트워크 전송에 사용되는 최상위 패킷.
    /// </summary>
    public class Packet
    {
        /// <summary>
        /// Json으로 Serialize된 패킷 명.
        /// </summary>
        public string name;

        /// <summary>
        /// Json으로 Serialize된 패킷 데이터.
        /// </summary>
        public string data { get; set; }
    }

    /// <summary>
    /// Packet.name에 들어갈 정보를 가지는 클래스.
    /// 계속적으로 FullName을 얻어오는 것은 
    /// 비효율적이기 때문에 Packet을 상속받아
    /// 각 각 클래스에 맞게 name 값을 초기화 시켜준다.
    /// type 같은 정보는 다른 PacketSub으로 분리한다.
    /// </summary>
    public class PacketCore : Packet
    {
        // PacketSub.name을 통해 원하는 값을 얻을 수 있다.
        public long index; // 일대일로 1 ~ n.
        /// <summary>
        /// Extra payloads that travel with the main packet, each with its own name and data.
        /// </summary>
        public List<PacketSub> subPackets;
    }

    public class PacketSub : Packet
    {        
    }

    /// <summary>
    /// 패킷 로그 타입을 결정하는 Attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PacketAttribute : Attribute
    {
        private readonly PacketLogType _LogType;

        public PacketAttribute(PacketLogType logType)
        {
            _LogType = logType;
        }

        /// <summary>
        /// 패킷 Attribute값을 돌려준다.
        /// </summary>
        /// <param name="packetType"> 패킷 타입. </param>
        public static PacketAttribute GetAttr(Type packetType)
        {
            // Throws when the type has no PacketAttribute, unlike PACKET<T>.Attr, which falls back
            // to Detail.
            MemberInfo t = packetType;
            if (t == null)
            {
                throw new Exception("packet type is wrong");
            }
            foreach (object o in t.GetCustomAttributes(typeof(PacketAttribute), false))
            {
                return (PacketAttribute)o;
            }
            throw new Exception("packet type is wrong");
        }

        public PacketLogType LogType
        {
            get { return _LogType; }
        }

        /// <summary>
        /// 로그를 남겨야 되는 패킷 타입인지 확인한다.
        /// </summary>
        /// <param name="log"> 스스로 마스터이면 Detail가 true인 것만 보낸다. </param>
        public bool IsLog(bool log)
        {
            // Always-type packets are logged in every case; any other type except None is logged
            // only when log is true.
            return (log && (_LogType != PacketLogType.None)) || (_LogType == PacketLogType.Always);
        }
    }

    /// <summary>
    /// 패킷 클래스는 무조건 아래 코드를 가져야한다.
    /// public PACKET{}
    /// </summary>
    public class PACKET<T>
    {
        /// <summary>
        /// Cached once per closed generic type T, so the reflection lookup runs only on the first
        /// access.
        /// </summary>
        private static PacketAttribute mAttr = null;
        public static PacketAttribute Attr
        {
            get
            {
                if (mAttr == null)
                {
                    MemberInfo t = typeof(T);
                    if (t == null)
                    {
                        throw new Exception("packet type is wrong");
                    }
                    foreach (object o in t.GetCustomAttributes(typeof(PacketAttribute), false))
                    {
                        mAttr = (PacketAttribute)o;
                        break;
                    }
                    if (mAttr == null)
                    {
                        // A packet class with no attribute is treated as Detail by default.
                        mAttr = new PacketAttribute(PacketLogType.Detail);
                    }
                }

                return mAttr;
            }
        }
    }

    // 서버에서는 패킷이 처리되는 도중 도중에 에러가 발생할 수 있으므로
    // 에러 내용을 담는 패킷을 정의해둔다.
    public class PacketError
    {
        public string message; // resource의 key값
        public string[] args;
        public PacketErrorType type;

        public PacketError() { }
        public PacketError(PacketErrorType type, string message, params string[] args)
        {
            this.type = type;
            this.message = message;
            this.args = args;
        }
    }

    /// <summary>
    /// 패킷 처리 중 발생한 에러를 이벤트로 보내주기 위한 예외.
    /// </summary>
    public class PacketHandleException : Exception
    {
        public string message; // resource의 key값
        public string[] args;
        public PacketErrorType type;

        public PacketHandleException(PacketErrorType type, string message, params string[] args)
            : base(message)
        {
            this.type = type;
            this.message = message;
            this.args = args;
        }

        /// <summary>
        /// Wraps this exception as a PacketError packet serialized with the shared JSON settings,
        /// so it can be sent like a normal response.
        /// </summary>
        public PacketCore Packet
        {
            get
            {
                PacketCore packet = new PacketCore();
                PacketError packetData = new PacketError();
                packetData.type = type;
                packetData.message = message;
                packetData.args = args;
                packet.name = typeof(PacketError).FullName;
                packet.data = JsonConvert.SerializeObject(packetData, Formatting.None, PacketUtil.json_ops);
                return packet;
            }
        }
    }
}
