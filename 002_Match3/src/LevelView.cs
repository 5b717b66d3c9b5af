/*
 * Fills one entry of the level list with labelled rows for a server level and shows that level's
 * preview image. Previews are cached in a static dictionary keyed by server id and shared by every
 * entry, so only entries that find no cached texture ask the server. When an answer arrives, its
 * base64 data is decoded into a texture and cached. The texture is then applied if this entry
 * still exists and still shows that id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelView : MonoBehaviour
{
	/// <summary>
	/// Static, so cached textures outlive any single view and scene. Nothing shown removes entries.
	/// </summary>
	public static Dictionary<int, Texture2D> levelsPreviewData = new Dictionary<int, Texture2D>();
	/// <summary>
	/// Must be assigned before Start runs, as SelectLevelPanel does right after instantiating the
	/// prefab.
	/// </summary>
	public ServerLevelInfo serverLevelInfo;
	public GameObject levelParameterPrefab;

	void Start()
	{
		AddParameter("ID", serverLevelInfo.level_id);
		AddParameter("Автор", serverLevelInfo.author);
		AddParameter("Редакт.", serverLevelInfo.editor);
		AddParameter("Версия", serverLevelInfo.level_version);
        AddParameter("Тестов", serverLevelInfo.count_results);

		if (levelsPreviewData.ContainsKey(serverLevelInfo.id))
		{
			transform.FindChild("PreviewPivot/Preview").GetComponent<RawImage>().texture = levelsPreviewData[serverLevelInfo.id];
		}
		else
		{
			// Captured for the callback, because Unity's overloaded null check makes parentView
			// compare equal to null once this entry has been destroyed, for example by a list
			// refresh.
			LevelView parentView = this;
			StartCoroutine(ServerDataAPI.GetPreview(serverLevelInfo.id,
				delegate(Hashtable answer)
				{
					// A failed request or an error answer leaves the preview as it is.
					if (answer == null || !answer.ContainsKey("response"))
						return;
					string previewData = answer.GetHashtable("response").GetString("data");
					if (!string.IsNullOrEmpty(previewData))
					{
						int id = answer.GetHashtable("response").GetInt("id");
						// The 2x2 size is only a placeholder, since LoadImage resizes the texture
						// to the decoded image.
						Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        byte[] decoded = Convert.FromBase64String(previewData);
						texture.LoadImage(decoded);
						// Dropping the CPU-side copy saves memory, but the pixels can no longer be
						// read back from script.
						texture.Apply(updateMipmaps: false, makeNoLongerReadable: true);
						texture.wrapMode = TextureWrapMode.Clamp;
						texture.filterMode = FilterMode.Trilinear;
						texture.anisoLevel = 9;
						// Cached under the id from the answer rather than the requested one, and
						// the check below applies it only when it matches this view.
						levelsPreviewData[id] = texture;
						if (parentView != null && parentView.serverLevelInfo.id == id)
						{
							parentView.transform.FindChild("PreviewPivot/Preview").GetComponent<RawImage>().texture = levelsPreviewData[id];
						}
					}
				}));
		}
	}

	void AddParameter(string parameterName, object value)
	{
		GameObject parameter = Instantiate<GameObject>(levelParameterPrefab);
		parameter.transform.FindChild("Text").GetComponent<Text>().text = parameterName + ":";
		// Concatenating with an empty string turns any value into text, and a null value shows as
		// empty.
		parameter.transform.FindChild("Value").GetComponent<Text>().text = value + "";
		// Passing false keeps the prefab's local layout under the new parent instead of preserving
		// its world position.
		parameter.transform.SetParent(transform, false);
	}
}
