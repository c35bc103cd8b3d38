/*
 * Draws an entity's HP and AP on one HUD progress bar and marks death. Init subscribes to the
 * entity's change events and draws the current values at once, and OnDisable unsubscribes from the
 * entity last passed to Init. Both handlers write the same progress bar and swap its foreground
 * sprite, so the bar shows whichever value changed last. At zero HP it can switch the target
 * textures to a grayscale shader and show the dead marker.
 */
using UnityEngine;

/**
 * @brief	    개체 HUD HP바
 */

namespace TalvoVia
{
    public class UIEntityHP : MonoBehaviour
    {
        public UIProgressBar progressBar;
        public UISprite hpSprite;
        public UISprite apSprite;
        public GameObject heroDeadObj;
        public UILabel heroHpLabel;

        public UITexture[] targetTextures;

        /// <summary>
        /// Kept so that OnDisable can unsubscribe from the entity given to Init.
        /// </summary>
        protected Entity mEntity;
        /// <summary>
        /// Tracks which shader is on the textures so that Shader.Find runs only when the entity
        /// crosses between alive and dead.
        /// </summary>
        protected bool isAppliedGrayScaleShader;

        protected void OnDisable()
        {
            if (mEntity != null)
            {
                mEntity.onHPChanged -= OnHPChanged;
                mEntity.onAPChanged -= OnAPChanged;
            }
        }

        public void Init(Entity entity)
        {
            // The dead marker is hidden first, and OnHPChanged shows it again when HP is 0.
            if (heroDeadObj)
            {
                heroDeadObj.SetActive(false);
            }
            mEntity = entity;

            if (entity != null)
            {
                // Each event is subscribed only if its sprite is assigned. The immediate call
                // draws the current value before any event fires.
                if (hpSprite)
                {
                    entity.onHPChanged += OnHPChanged;
                    OnHPChanged(entity.hp, entity.hpMax);
                }
                if (apSprite)
                {
                    entity.onAPChanged += OnAPChanged;
                    OnAPChanged(entity.ap, entity.apMax);
                }
            }
        }

        public void OnHPChanged(int current, int max)
        {
            // The one bar is shared, so it shows whichever of HP or AP changed last.
            progressBar.foregroundWidget = hpSprite;
            // A max of 0 or less gives an empty bar.
            float value = max > 0 ? (float)current / (float)max : 0f;
            progressBar.value = value;
            if (heroHpLabel)
            {
                // Shows the raw numbers, for example 35/120.
                heroHpLabel.text = current + "/" + max;
            }
            if(targetTextures != null && targetTextures.Length > 0)
            {
                Shader shader = null;

                // Because the flag starts false, a living entity's textures keep their shader
                // until its HP first drops to 0.
                if (current > 0)
                {
                    if (isAppliedGrayScaleShader)
                    {
                        shader = Shader.Find("Unlit/Transparent Colored");
                        isAppliedGrayScaleShader = false;
                    }
                }
                else
                {
                    if (isAppliedGrayScaleShader == false)
                    {
                        shader = Shader.Find("Unlit/Transparent Colored (GrayScale)");
                        isAppliedGrayScaleShader = true;
                    }
                }

                if (shader)
                {
                    for (int a = 0; a < targetTextures.Length; ++a)
                    {
                        targetTextures[a].shader = shader;
                    }
                }
            }

            if (heroDeadObj)
            {
                // This also triggers when max is 0 or less, since value is then 0.
                heroDeadObj.SetActive(value == 0f);
            }
        }

        public void OnAPChanged(int current, int max)
        {
            progressBar.foregroundWidget = apSprite;
            // A max of 1 or less shows empty.
            float value = max > 1 ? (float)current / (float)max : 0f;
            progressBar.value = value;
        }
    }
}
