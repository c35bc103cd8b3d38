/*
 * Polls the effect's visible particle systems every 0.2 seconds after each enable, then
 * deactivates or destroys the object once all have finished.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class EffectAutoDestruct : MonoBehaviour
{
    protected ParticleSystem[] cachedParticles; 

    public bool OnlyDeactivate = true;

    public EffectAutoDestruct() { }

    private void Awake()
    {
        // Only systems with an enabled Renderer are watched; if none qualify, All is true and the
        // effect ends at the first check.
        cachedParticles = GetComponentsInChildren<ParticleSystem>().Where(p => p.GetComponent<Renderer>().enabled).ToArray();
    }

    private void OnEnable()
    {
        StartCoroutine(CheckIfAlive());
    }

    private IEnumerator CheckIfAlive()
    {
        var wait = new WaitForSeconds(0.2f);

        while (true)
        {
            yield return wait;
            
            // IsAlive(false) skips children because each child system is already in the array.
            if (cachedParticles.All(p => !p.IsAlive(false)))
            {
                if (OnlyDeactivate)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    Destroy(gameObject);
                }
                break;
            }
        }
    }
}
