/*
 * Collects static helpers used across the game. They find objects by slash-separated paths, tint
 * renderers through property blocks and shift material render queues. They also resolve a writable
 * file path per platform, encrypt strings to Base64 and back, and map platforms and identity
 * providers to names. The rest control and shake the town RTS camera and supply small maths and
 * timing helpers, with a shared Random as the only state kept between calls.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using DG.Tweening;

namespace TalvoVia
{
	public class Util : MonoBehaviour
    {
		#region Enhanced Asset Bundles

		public const string AssetBundlesOutputPath = "AssetBundles";

		#endregion

		#region Game Object

		/// <summary>
		/// One shared generator, so callers draw from a single sequence instead of reseeding.
		/// </summary>
		public static System.Random Random = new System.Random();

		public static GameObject GetObject(string path)
		{
			GameObject obj = null;

			// The first segment is found by a scene-wide name search and every later one as a
			// child of the previous object: UI Root/Panel/Button finds UI Root, then its child
			// Panel, then Panel's child Button.
			string[] names = path.Split('/');
			
			for(int i=0; i<names.Length; ++i)
			{
				if(i == 0)
				{
					obj = GameObject.Find(names[i]).gameObject;
				}
				else
				{
					obj = GetObject(obj, names[i]);
				}

				if(i == names.Length-1)
					break;
			}

			return obj;
		}

		public static GameObject GetObject(GameObject go, string path)
		{
			GameObject obj = go;

			// An empty path returns the starting object itself.
			if(string.Equals(path, string.Empty)) return obj;

			string[] names = path.Split('/');
			
			for(int i=0; i<names.Length; ++i)
			{
				obj = obj.transform.Find(names[i]).gameObject;

				if(i == names.Length-1)
					break;
			}
			
			return obj;
		}

		#endregion
		
		#region Color
		
		public static void SetObjectColor(GameObject go, Color color)
		{
			if(go == null) return;
			
			Util.SetObjectColor(go.GetComponent<Renderer>(), color);
		}
		
		public static void SetObjectColor(Renderer renderer, Color color)
		{
			if(renderer == null) return;
			
			// A property block sets the colour per renderer without creating material copies; a
			// fresh block replaces any block set before, so earlier overrides on that renderer are
			// dropped.
			MaterialPropertyBlock props = new MaterialPropertyBlock();
			props.SetColor(Shader.PropertyToID("_Color"), color);
			renderer.SetPropertyBlock(props);
		}
		
		public static void SetObjectColor(GameObject go, string propertyName, Color color)
		{
			if(go == null) return;
			
			Util.SetObjectColor(go.GetComponent<Renderer>(), propertyName, color);
		}
		
		public static void SetObjectColor(Renderer renderer, string propertyName, Color color)
		{
			if(renderer == null) return;
			
			MaterialPropertyBlock props = new MaterialPropertyBlock();
			props.SetColor(Shader.PropertyToID(propertyName), color);
			renderer.SetPropertyBlock(props);
		}
		
		#endregion
		
		#region Render Queue
		
		public static void SetRenderQueueOffset(GameObject go, int offset)
		{
			Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renderers.Length; ++i)
			{
				Renderer renderer = renderers[i];
				for(int j=0; j<renderer.materials.Length; ++j)
				{
					// Reading materials gives this renderer its own material instances, and the
					// offset adds to the current queue, so repeated calls accumulate: a queue of
					// 2000 with offset 10 applied twice ends at 2020.
					renderer.materials[j].renderQueue += offset;
				}
			}
		}
		
		#endregion

		#region Directory

		public static string pathForDocumentsFile(string filename)
		{
			// iOS uses the persistent data path, and Android uses that path's parent folder. Other
			// platforms use the parent of the data folder, which in the editor is the project
			// folder because dataPath ends in Assets.
			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{   
				return Path.Combine(Application.persistentDataPath, filename);
			}   
			else if(Application.platform == RuntimePlatform.Android)
			{   
				string path = Application.persistentDataPath;
				path = path.Substring(0, path.LastIndexOf('/'));
				return Path.Combine(path, filename);
			}   
			else
			{   
				string path = Application.dataPath;
				path = path.Substring(0, path.LastIndexOf('/'));
				return Path.Combine(path, filename);
			} 
		}

		#endregion

		#region Security

		public static string Encrypt(string toEncrypt)
	    {
	        // Encrypt and Decrypt share the same key bytes, mode and padding so that each reverses
	        // the other; PKCS7 padding allows any input length, and the ciphertext is returned as
	        // Base64.
	        byte[] keyArray = UTF8Encoding.UTF8.GetBytes("12345678901234567890123456789012");
	        byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);
	   
	        RijndaelManaged rDel = new RijndaelManaged();
	        rDel.Key = keyArray;
	        rDel.Mode = CipherMode.ECB;
	        rDel.Padding = PaddingMode.PKCS7;
	   
	        ICryptoTransform cTransform = rDel.CreateEncryptor();
	        byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
	        return Convert.ToBase64String(resultArray, 0, resultArray.Length);
	    }
	
	    public static string Decrypt(string toDecrypt)
	    {
	        byte[] keyArray = UTF8Encoding.UTF8.GetBytes("12345678901234567890123456789012");
	        // Input must be Base64 produced by Encrypt; bad Base64 or bad padding throws instead
	        // of returning.
	        byte[] toEncryptArray = Convert.FromBase64String(toDecrypt);
	   
	        RijndaelManaged rDel = new RijndaelManaged();
	        rDel.Key = keyArray;
	        rDel.Mode = CipherMode.ECB;
	        rDel.Padding = PaddingMode.PKCS7;
	   
	        ICryptoTransform cTransform = rDel.CreateDecryptor();
	        byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
	        return UTF8Encoding.UTF8.GetString(resultArray);
	    }

		#endregion
		#region Platform

	    public static string GetPlatformName()
	    {
	        return GetPlatformForAssetBundles(Application.platform);
	    }

		private static string GetPlatformForAssetBundles(RuntimePlatform platform)
		{
	        // Returns the folder name used for this platform's asset bundles; the Windows editor
	        // shares Windows, and any unlisted platform gives null.
	        switch (platform)
	        {
	        case RuntimePlatform.Android:
	            return "Android";
	        case RuntimePlatform.IPhonePlayer:
	            return "iOS";
	        case RuntimePlatform.WebGLPlayer:
	                return "WebGL";
	        case RuntimePlatform.WindowsPlayer:
	        case RuntimePlatform.WindowsEditor:
	            return "Windows";
	        case RuntimePlatform.OSXPlayer:
	            return "OSX";
	        default:
	            return null;
	        }
		}

		public static string GetAuthProviderName(eIdentityProvider identityProvider)
		{
			// Maps each listed provider to its issuer name; unlisted providers give an empty
			// string.
			switch(identityProvider)
			{
			case eIdentityProvider.Google: return "accounts.google.com";
			case eIdentityProvider.GameCenter: return "GameCenter";
			case eIdentityProvider.Facebook: return "graph.facebook.com";
			}

			return string.Empty;
		}

		#endregion
		#region Camera

		public static void SetBlurTownCamera(bool blur)
		{
		}

		#region RtsCamera

		public static void ShowTownCamera(bool show)
		{
			// These camera helpers do nothing when no RtsCamera exists.
			if(RtsCamera.Exists)
			{
				RtsCamera.Instance.gameObject.SetActive(show);
			}
		}

		public static void SetTownRtsCamera(bool value)
		{
			if(RtsCamera.Exists)
			{
				RtsCameraInputController controller = RtsCamera.Instance.GetComponent<RtsCameraInputController>();
				if(controller)
				{
					controller.enabled = value;
				}
			}
		}

		public static void ShakeCamera(float duration, float strength)
		{
			if(RtsCamera.Exists)
			{
				Vector3 shake = Vector3.zero;

				// DOTween shakes a local vector through the getter and setter, and each step
				// copies the offset into RtsCamera.Shake, so the camera reads a new offset on
				// every update for the given duration.
				DOTween.Shake(() => shake, input => 
				{
					shake = input;
					RtsCamera.Instance.Shake = shake;
				}, duration, strength);
			}
		}

		#endregion

		#endregion Camera

		#region Math

		public static UnityEngine.Vector3 GetBezierCurvePoint(Vector3 point1, Vector3 point2, float length = 1f, bool clockwise = true)
		{
			// Returns a point on the XZ plane, offset from the midpoint at right angles to the
			// segment by length, with y always 0. From (0,0,0) to (2,0,0) the angle is 0 and
			// clockwise gives pi/2, so the result is (1,0,1); counter-clockwise gives (1,0,-1).
			float angle = Mathf.Atan2(point2.z - point1.z, point2.x - point1.x);

			int temp = clockwise ? 1 : -1;

			float piAngle = angle + temp * Mathf.PI * 0.5f;

			Vector3 midPoint = Vector3.Lerp(point1, point2, 0.5f);

			return new Vector3(midPoint.x + Mathf.Cos(piAngle) * length, 
			                   0f, 
			                   midPoint.z + Mathf.Sin(piAngle) * length);
		}

		public static IEnumerator WaitForFixedUpdateTime(float time)
		{
			// Rounds up to whole fixed steps: 0.05 seconds with a 0.02 step gives 3 waits, and
			// zero or negative time waits none.
			int count = Mathf.CeilToInt(time / GameTime.fixedDeltaTime);
			
			for(int i = 0; i < count; ++i)
			{
				yield return Const.WAIT_FOR_FIXED_UPDATE;
			}
		}

		#endregion

		public static float RoundTwoDigits(float src)
		{
			// Adds a half and floors, rounding to the nearest hundredth with halves going up:
			// 3.14159 gives 3.14 and -2.346 gives -2.35.
			return Mathf.Floor( src * 100 + 0.5f) / 100;
		}

		#region preloader

		public static void ShowPreloader()
		{
		}

		public static void HidePreloader()
		{
		}

		#endregion
    }
}
