/*
 * Sends the inspector's character rim color and power to global shader properties, in edit mode
 * too, and only in frames where a value differs from the copy last sent; each property ID is
 * looked up once, on first use.
 */
using UnityEngine;

namespace TalvoVia
{
    [ExecuteInEditMode]
    public class GraphicManager : Singleton<GraphicManager>
    {
        #region editor properties

        public Color characterRimColor;
        public float characterRimPower;

        /// <summary>
        /// These copies start at zero values, so a field left at zero is never sent.
        /// </summary>
        private Color mCharacterRimColor;
        private float mCharacterRimPower;
        private int? mCharacterRimColorID;
        private int? mCharacterRimPowerID;

        #endregion

        private void Update()
        {
            if (characterRimColor != mCharacterRimColor)
            {
                mCharacterRimColorID = mCharacterRimColorID ?? Shader.PropertyToID("_RimColor");
                mCharacterRimColor = characterRimColor;
                Shader.SetGlobalColor(mCharacterRimColorID.Value, mCharacterRimColor);
            }

            if (characterRimPower != mCharacterRimPower)
            {
                mCharacterRimPowerID = mCharacterRimPowerID ?? Shader.PropertyToID("_RimPower");
                mCharacterRimPower = characterRimPower;
                Shader.SetGlobalFloat(mCharacterRimPowerID.Value, mCharacterRimPower);
            }
        }
    }
}
