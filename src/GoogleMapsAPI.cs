/*
 * Fetches a static map image for the player's location, shows it on a plane and spawns bonus
 * portal cards based on elapsed real time. Location events from the LocationManager call LoadData.
 * LoadData builds a static-map request only after a large enough move and starts the OnRenderMap
 * coroutine. Once the download finishes, the coroutine applies the texture and reads a UTC tick
 * timestamp from PlayerPrefs. It then spawns one card per whole hour since the last spawn, up to
 * five.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using GoMap;
using TalvoVia;

public class GoogleMapsAPI : MonoBehaviour
{
	[SerializeField]
	public Transform m_kPortalRoot;
	[SerializeField]
	public GameObject m_kPortal;
    [SerializeField]
    public GameObject m_kPortal_Hidden;

    [SerializeField]
	MeshRenderer kMapPlaneMeshRenderer;
	[SerializeField]
	LocationManager kLocationManager;

	/// <summary>
	/// Center of the last accepted query. It is null until the first location event, so that first
	/// event always triggers a load.
	/// </summary>
	private Coordinates lastQueryCenter;

	public string strBaseURL = "https://maps.googleapis.com/maps/api/staticmap?center=";	
	public int iMapWidth = 640;//640 max with api settings
	public int iMapHeight = 640;//640 max with api settings
	public string strPath ="weight:3%7Ccolor:blue%7Cenc:{coaHnetiVjM??_SkM??~R&";

	public string strGoogleAPIKey = "YOUR_GOOGLE_API_KEY";//this is used with the Google Maps 1 - needed if you plan to upload ~100 places (youll need to upgrade your account)
	public float queryRadius = 3000f; //Acceptable values per API are 1 to 50000 meters.

	/// <summary>
	/// With 100-nanosecond ticks, 10,000,000 per second times 3,600 seconds gives 36,000,000,000
	/// per hour.
	/// </summary>
	protected const long mcTicksPerHour = 36000000000;
	protected const long mcTicksPerSecond = 10000000;
	bool bAbleReward = false;
	/// <summary>
	/// PlayerPrefs key holding, as a decimal string, the UTC tick count at which cards were last
	/// spawned.
	/// </summary>
	protected const string STR_KEY_TICK = "KEY_LAST_REWORD_UTC_TICKS";

    #region UnityEvents

    void Awake()
	{
		// Setting the origin and later moves both go through the same distance check in LoadData.
		kLocationManager.onOriginSet += LoadData;
		kLocationManager.onLocationChanged += LoadData;

		if (strGoogleAPIKey.Length == 0)
		{
			Debug.LogWarning("GOPlaces - GOOGLE API KEY IS REQUIRED, GET iT HERE: https://developers.google.com/places/web-service/intro");
		}
    }

    #endregion

    #region Map Methods

    void LoadData(Coordinates currentLocation)
	{
		// only request data if meaningfully far away from the last query
		if (lastQueryCenter == null || lastQueryCenter.DistanceFromPoint(currentLocation) >= queryRadius / 1.5f)
		{
			// Reached only when there was no prior query or the move is at least queryRadius /
			// 1.5, which is 2000 with the default 3000. Storing the center here makes later,
			// nearer updates skip the request.
			lastQueryCenter = currentLocation;
			string strGoogleAPICall = strBaseURL + currentLocation.latitude + "," + currentLocation.longitude + "&zoom=16" + "&size=" + iMapWidth + "x" + iMapHeight
				+ "&path=" + strPath
				+ "&scale=2"
				+ strGoogleAPIKey; //add your Google Maps API key
			StartCoroutine(OnRenderMap(strGoogleAPICall));
		}
	}

	IEnumerator OnRenderMap(string strURL)
	{
		Debug.Log("URL: " + strURL);
		WWW www = new WWW(strURL);
		// Waits for the download to finish before the texture and the card timer are handled.
		yield return www;        
        
        if (kMapPlaneMeshRenderer != null)
        {
            kMapPlaneMeshRenderer.material.mainTexture = www.texture;
        }

        long lCurrentTicks = DateTime.UtcNow.Ticks;
        string sLastTicks = PlayerPrefs.GetString(STR_KEY_TICK);

        if(sLastTicks.CompareTo(string.Empty) == 0)
        {
            // On the first run the stored time is seeded 180,000,000,000 ticks (five hours) back,
            // so the first render spawns the full five cards.
            sLastTicks = string.Copy((lCurrentTicks - 180000000000).ToString());
            PlayerPrefs.SetString(STR_KEY_TICK, sLastTicks);
            PlayerPrefs.Save();
        }

        long lLastTicks = Convert.ToInt64(sLastTicks);


        long lElapsedTicks = lCurrentTicks - lLastTicks;

        
        // Counts whole hours since the last spawn, rounded down. Negative elapsed time, as after a
        // clock moved backwards, becomes 0. For example, 2.5 hours elapsed gives 2 cards.
        ulong lCardLength = Convert.ToUInt64(Math.Max(0L, lElapsedTicks / mcTicksPerHour));
        // Caps the count at five cards however long the player was away.
        lCardLength = Math.Min(lCardLength, 5);

        if(lCardLength > 0)
        {
            // The timestamp moves only when cards spawn, so while none spawn the elapsed time
            // keeps accumulating. When cards do spawn, any fraction of an hour and any hours
            // beyond five are dropped.
            PlayerPrefs.SetString(STR_KEY_TICK, lCurrentTicks.ToString());
            PlayerPrefs.Save();

            Vector3[] v3Pos = new Vector3[lCardLength];

            for(int i=0; i < v3Pos.Length; i++)
            {
                // Each card gets a random local position under the root: x in -91..-10, z in
                // -41..50, at height 8.
                v3Pos[i].x = UnityEngine.Random.Range(-91f, -10f);
                v3Pos[i].z = UnityEngine.Random.Range(-41f, 50f);
                v3Pos[i].y = 8;


                // The integer Range excludes its maximum, so 0 comes up with one chance in ten and
                // picks the hidden portal prefab.
                if(UnityEngine.Random.Range(0,10) == 0)
                {
                    GameObject kPotal = Instantiate(m_kPortal_Hidden);
                    kPotal.transform.parent = m_kPortalRoot.transform;
                    kPotal.transform.localPosition = new Vector3(v3Pos[i].x, v3Pos[i].y, v3Pos[i].z);
                }
                else
                {
                    GameObject kPotal = Instantiate(m_kPortal);
                    kPotal.transform.parent = m_kPortalRoot.transform;
                    kPotal.transform.localPosition = new Vector3(v3Pos[i].x, v3Pos[i].y, v3Pos[i].z);
                }
            }
        }
        else
        {
            string msg = "이 지역에 아직 생성된 보너스카드가 없습니다.";

            // The Korean message is kept only on Korean systems; all others get the English text.
            if(Application.systemLanguage != SystemLanguage.Korean)
            {
                msg = "No bonus cards have yet been created in this region.";
            }

            SystemMessageUI.Show(msg);
        }
    }

    #endregion
}
