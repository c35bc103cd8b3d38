using System;
using System.Reflection;

namespace TalvoVia
{
    /// <summary>
    /// Procedure 가변인수를 사용할 때 troughPacket에서 사용할 속성을 정의.
    /// keyName값에 ProcedureContents.Request.Parameters또는 ProcedureParameters에 valueName값을 key로 하는 데이터 타입이 List의 값이 들어간다.
    /// Request의 경우 Value값은 keyName동일. 
    /// Procedure의 경우 Value값은 valueName
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ProcedureParamListAttribute : Attribute
    {
        /// <summary>
        /// Set only when invalidKey is a value type; for reference keys such as string, it stays
        /// null.
        /// </summary>
        public string valueName { get; private set; }
        public string keyName { get; private set; }
        public int startIndex { get; private set; } // paramList 시작 인덱스
        public int count { get; private set; } // paramList 갯수 (-1 일 경우 파라미터 수에 맞춰서 전부 읽음)
        public object invalidKey { get; private set; } // 무시할 키. {int-0, string-null}

        public ProcedureParamListAttribute(int startIndex, int count, string keyName, object invalidKey)
        {
            this.keyName = keyName;
            this.startIndex = startIndex;
            this.count = count;
            this.invalidKey = invalidKey;

            // The kind of key decides the naming: value-type keys reuse keyName as the value name.
            if (invalidKey != null && invalidKey.GetType().IsClass == false)
            {
                this.valueName = keyName;
            }
        }
    }

    public class AttributeGetter<T> where T : Attribute
    {
        /// <summary>
        /// Returns the first matching attribute on the field, or null when there is none.
        /// </summary>
        public static T GetAttribute(FieldInfo info)
        {
            foreach (object o in info.GetCustomAttributes(typeof(T), false))
            {
                return (T)o;
            }
            return default(T);
        }
    }
}
