using Newtonsoft.Json;
using UnityEngine;

namespace TalvoVia
{
    /// <summary>
    /// Hero definition. The display names below are cut out of the localized text looked up by id.
    /// </summary>
    public class HeroData : UnitData
    {
        public bool hasDecoy;

        /// <summary>
        /// 성별 유형
        /// </summary>
        public eGenderType gender;

        /// <summary>
        /// 영웅 미니언 기본 유닛
        /// </summary>
        public string minionId;

        /// <summary>
        /// 영웅 미니온 갯수 보정
        /// </summary>
        public string minionCountId;

        /// <summary>
        /// 영웅 등급
        /// </summary>
        public eHeroGrade grade;

        /// <summary>
        /// 영웅 역할 (유형)
        /// </summary>
        public eHeroRole role;

        public HeroData decoyData;

        /// <summary>
        /// 영웅 명칭 (이름)
        /// </summary>
        [JsonIgnore]
        public string fullName
        {
            get
            {
                return Localization.GetText(id);
            }
        }

        /// <summary>
        /// 영웅 직업 명칭
        /// </summary>
        [JsonIgnore]
        public string jobName
        {
            get
            {
                string _fullName = fullName;
                if (_fullName.StartsWith("'"))
                {
                    int _LastPos = _fullName.LastIndexOf("'");
                    if (_LastPos > 0) return _fullName.Substring(0, _LastPos + 1);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// 영웅 이름
        /// </summary>
        [JsonIgnore]
        public string shortName
        {
            get
            {
                string _fullName = fullName;
                int _LastPos = _fullName.LastIndexOf("'");
                if (_LastPos > 0)
                {
                    string _FindText = _fullName.Substring(_LastPos + 1);
                    if (_FindText.Length > 0 && _FindText[0] == ' ')
                    {
                        return _FindText.Substring(1);
                    }
                    else
                    {
                        return _FindText;
                    }
                }
                else
                {
                    return _fullName;
                }
            }
        }

        /// <summary>
        /// Exp and Medal heroes count as material only.
        /// </summary>
        public bool IsMaterialOnly()
        {
            return role == eHeroRole.Exp || role == eHeroRole.Medal;
        }

        /// <summary>
        /// 일반 공격력 강화 비율
        /// </summary>
        public int gainValue;

        /// <summary>
        /// 체력 보정 비율
        /// </summary>
        public float enduranceRate;

        /// <summary>
        /// 발사형 사용 유무
        /// </summary>
        public bool shot;

        /// <summary>
        /// 탄환 이동 속도
        /// </summary>
        public float shotSpeed;

        /// <summary>
        /// 공격 타입 (싱글, 범위, 도트)
        /// </summary>
        public eAttackType attackType;

        /// <summary>
        /// 지상 기본 공격 스킬 아이디
        /// </summary>
        public string groundAttackSkillId;

        /// <summary>
        /// 공격 범위 사용 여부
        /// </summary>
        public bool isArea;

        /// <summary>
        /// 공격 범위 x축 크기
        /// </summary>
        public float areaX;

        /// <summary>
        /// 공격 범위 y축 크기
        /// </summary>
        public float areaY;

        /// <summary>
        /// 기본 스킬, 타겟 대상
        /// </summary>
        public eSkillTarget target;

        /// <summary>
        /// 기본 스킬, 타겟 대상 필터
        /// </summary>
        public eSkillTargetFilter targetFilter;

        /// <summary>
        /// 기본 스킬, 타겟 대상 정렬순서
        /// </summary>
        public eSkillTargetOrder targetOrder;
    }
}
